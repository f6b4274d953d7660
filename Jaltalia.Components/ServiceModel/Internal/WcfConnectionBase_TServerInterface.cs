/*
 * Base for client connection classes that run a callback against a WCF service through a
 * WcfManager, with endpoint failover and retry. All Invoke variants funnel into InvokeCore. For
 * each attempt, InvokeCore borrows a pooled request operation, runs the callback without a
 * synchronization context, logs the outcome, and lets the operation decide whether a failure may
 * be retried. Final failures pass through ReviseException so subclasses can replace them.
 */
using Jaltalia.Diagnostics;
using Jaltalia.Gui;
using Jaltalia.Messaging;
using Jaltalia.Messaging.Internal;
using TypeInfo = Jaltalia.Serialization.Internal.TypeInfo;

namespace Jaltalia.ServiceModel.Internal;

/// Provides properties and methods to establish connections to WCF services, and execute calls to it. To be used as base
/// class for your connection classes.
/// <typeparam name="TServerInterface">Interface of the service that this method communicates with. Is required for the implementation of this class.</typeparam>
#pragma warning disable CA1063, CA2213 // Address CA1063 and CA2213: WCF manager will be disposed by WCF manager factory
public abstract partial class WcfConnectionBase<TServerInterface> : WcfConnectionBase
    where TServerInterface : class
{
    internal WcfManager<TServerInterface> Manager { get; }
    
    /// Initializes a new instance.
    internal WcfConnectionBase(WcfManager<TServerInterface>? manager = null)
    {
        // Without an explicit manager, all connections for the same interface share the default
        // instance's factory and pool.
        Manager = manager ?? WcfManager<TServerInterface>.DefaultInstance;
    }

    /// <summary>
    /// Retries are allowed unless SkipAutoRetryAttribute.CanRetry rejects the request; a missing
    /// executionInfo passes a null request.
    /// </summary>
    internal virtual TResult Invoke<TResult>(Func<TServerInterface, RequestExecutionInfo?, TResult> callback, IMethodLogger methodLogger, WcfSessionToken? sessionToken = null, RequestExecutionInfo? executionInfo = null)
        => InvokeCore(
            callback: callback,
            methodLogger: methodLogger,
            logResult: true,
            throwOnFirstException: !SkipAutoRetryAttribute.CanRetry(executionInfo?.Request),
            sessionToken: sessionToken,
            executionInfo: executionInfo
            );

    private TResult InvokeCore<TResult>(Func<TServerInterface, RequestExecutionInfo?, TResult> callback, IMethodLogger methodLogger, bool logResult, bool throwOnFirstException, WcfSessionToken? sessionToken, RequestExecutionInfo? executionInfo)
    {
        // A missing token becomes Neutral, and a missing logger becomes the no-op FallbackLogger.
        sessionToken ??= WcfSessionToken.Neutral;
        methodLogger ??= FallbackLogger;

        try
        {
            EnsureAtLeastOneEndpoint();

            Exception? lastException = null;
            // One attempt when throwing on the first exception, otherwise two passes over the
            // endpoints; for example, 3 endpoints allow up to 6 attempts.
            var maximumIterations = throwOnFirstException ? 1 : Manager.EndpointCount * 2;
            using (WaitCursorOperation.Create(null))
            {
                for (var i = 0; i < maximumIterations; i++)
                {
                    // Each attempt takes a new operation, and disposing it at the end of the
                    // iteration releases its pool slot.
                    using var wrapper = Manager.CreateWrapper(sessionToken);

                    try
                    {
                        methodLogger.EndpointAddress = wrapper.Client.EndpointAddress;

                        SimulateNetworkLatency();
                        // Mono completes an HTTP call through the caller's SynchronizationContext, which a UI
                        // thread that waits for the call never runs, so the call runs without it.
                        var synchronizationContext = SynchronizationContext.Current;
                        SynchronizationContext.SetSynchronizationContext(null);
                        TResult result;
                        try
                        {
                            result = callback(wrapper.ServerInterface, executionInfo);
                        }
                        finally
                        {
                            // The caller's context is restored even when the callback throws.
                            SynchronizationContext.SetSynchronizationContext(synchronizationContext);
                        }

                        if (logResult)
                        {
                            methodLogger.LogResult(result);
                        }

                        // A result that contains a stream keeps the client open so the caller can
                        // still read it after the operation is disposed; the pool slot is released
                        // as usual.
                        if (TypeInfo.Get(typeof(TResult)).ContainsStream)
                        {
                            wrapper.SuppressDisposeWcfClient();
                        }

                        return result;
                    }
                    catch (Exception exception)
                    {
                        // Every failed attempt is logged as a warning and remembered.
                        // HandleException decides whether to retry, and false rethrows
                        // immediately.
                        methodLogger.LogWarning(exception);
                        lastException = exception;

                        // Do not retry, throw exception
                        if (!wrapper.HandleException(exception, sessionToken))
                        {
                            throw;
                        }
                        // else: Retry, hence do not break loop
                    }
                }
            }

            // Reached only after every attempt failed and asked for a retry; the last failure is
            // thrown wrapped.
            throw lastException.WrapWithClone();
        }
        catch (Exception exception)
        {
            // Catches the immediate rethrows, the exhausted-retry exception and any failure of
            // EnsureAtLeastOneEndpoint. An unchanged exception is rethrown with its stack trace
            // intact; a replacement is thrown in its place.
            methodLogger.LogError(exception);

            var revisedException = ReviseException(exception);
            if (ReferenceEquals(revisedException, exception))
            {
                throw;
            }

            throw revisedException;
        }
    }

    /// <summary>
    /// By default every exception is returned unchanged.
    /// </summary>
    protected virtual Exception ReviseException(Exception exception) => exception;

    internal string EndpointIp
    {
        get
        {
            // Reading this property takes a pool slot and creates a client, so it can wait for a
            // free slot like any call.
            using var wrapper = Manager.CreateWrapper();
            return wrapper.Client.EndpointIp;
        }
    }

    internal string EndpointAddressCore
    {
        get
        {
            using var wrapper = Manager.CreateWrapper();
            return wrapper.Client.EndpointAddress;
        }
    }

    /// <summary>
    /// The action is wrapped in a callback that returns 0. Its result is not logged, and retries
    /// are always allowed.
    /// </summary>
    internal virtual void Invoke(Action<TServerInterface> callback, IMethodLogger methodLogger, WcfSessionToken? sessionToken = null)
        => InvokeCore(
            callback: (wrapper, _) =>
            {
                callback(wrapper);
                return 0;
            },
            methodLogger: methodLogger,
            logResult: false,
            throwOnFirstException: false,
            sessionToken: sessionToken,
            executionInfo: null
            );

    /// <summary>
    /// Exactly one attempt, whatever the request's retry attributes.
    /// </summary>
    internal virtual TResult InvokeOnce<TResult>(Func<TServerInterface, TResult> callback, IMethodLogger methodLogger, WcfSessionToken? sessionToken)
        => InvokeCore(
            callback: (wrapper, _) => callback(wrapper),
            methodLogger: methodLogger,
            logResult: true,
            throwOnFirstException: true,
            sessionToken: sessionToken,
            executionInfo: null
        );

    internal static IMethodLogger FallbackLogger { get; } = new FallbackMethodLogger();

    /// <summary>
    /// Discards every log call; FilterException and LogResult return their input unchanged.
    /// </summary>
    private sealed class FallbackMethodLogger : IMethodLogger
    {
        #region IMethodLogger members

        public TimeSpan MaxExecutionDuration { get => default; set { } }
        public string? EndpointAddress { get => null; set { } }

        public void LogWarning(string message)
        {
        }
        public void LogWarning(Exception exception)
        {
        }

        public void LogError(Exception exception)
        {
        }
        public void LogError(Exception exception, string executionStep)
        {
        }
        public void LogError(Exception exception, string executionStep, params object?[] locals)
        {
        }

        public Exception? FilterException(Exception? exception) => exception;

        public TResult LogResult<TResult>(TResult result) => result;

        #endregion

        public void Dispose()
        {
        }
    }
}
