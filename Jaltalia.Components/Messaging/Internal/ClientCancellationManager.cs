/*
 * Lets client WCF requests be cancelled through a CancellationToken by asking the server to cancel
 * them with a second call. WithCancellation hands out one shared, reference-counted wrapper per
 * cancelable token, or a no-op wrapper for tokens that cannot be cancelled. The wrapper tags each
 * request with its cancellation id and runs it. On cancellation, it opens a new operation to the
 * same endpoint and invokes the supplied cancel delegate. A fault carrying a cancellation with the
 * same id is turned into an OperationCanceledException. Callers must dispose the wrapper, so that
 * the map entry is dropped once the last reference goes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Jaltalia.Diagnostics;
using Jaltalia.ServiceModel;
using Jaltalia.ServiceModel.Internal;
using Jaltalia.Threading;

namespace Jaltalia.Messaging.Internal
{
    internal static class ClientCancellationManager
    {
        /// <summary>
        /// Keyed by token, so concurrent requests with the same token share one wrapper and
        /// therefore one cancellation id.
        /// </summary>
        static readonly ConcurrentDictionary<CancellationToken, CancellationWrapper> wrappers = new ConcurrentDictionary<CancellationToken, CancellationWrapper>();

        internal static IClientCancellationWrapper WithCancellation(CancellationToken cancellationToken) =>
            cancellationToken.CanBeCanceled ?
            wrappers.GetOrAdd(cancellationToken, token => new CancellationWrapper(token)).AddReference() :
            DummyCancellation.Instance;

        sealed class DummyCancellation : IClientCancellationWrapper
        {
            internal static readonly IClientCancellationWrapper Instance = new DummyCancellation();

            Task<TResult> IClientCancellationWrapper.ExecuteWithCancellation<TResult, TServerInterface>(RequestExecutionInfo executionInfo, WcfManager<TServerInterface> manager, WcfRequestOperation<TServerInterface> operation, Func<TServerInterface, RequestExecutionInfo, Task<TResult>> callback, Action<TServerInterface, RequestExecutionInfo> cancel)
            {
                // No id is attached and no cancel call is possible; the callback's task is
                // returned as is.
                return callback(operation.ServerInterface, executionInfo);
            }

            void IDisposable.Dispose() { }
        }

        sealed class CancellationWrapper : IClientCancellationWrapper
        {
            /// <summary>
            /// One id per wrapper, sent with each request so that server-side cancellation and the
            /// fault handler below can tie a cancellation to this token.
            /// </summary>
            readonly string cancellationId = EnvironmentHelper.NewGuidString(false);
            readonly CancellationToken cancellationToken;
            readonly object syncRoot = new object();
            readonly ISet<IDisposable> operationsToCancel = new HashSet<IDisposable>();
            int referenceCount;

            internal CancellationWrapper(CancellationToken cancellationToken)
            {
                this.cancellationToken = cancellationToken;
            }

            internal IClientCancellationWrapper AddReference()
            {
                // Each WithCancellation call adds one reference, matched by one Dispose.
                Interlocked.Increment(ref referenceCount);
                return this;
            }

            async Task<TResult> IClientCancellationWrapper.ExecuteWithCancellation<TResult, TServerInterface>(RequestExecutionInfo executionInfo, WcfManager<TServerInterface> manager, WcfRequestOperation<TServerInterface> operation, Func<TServerInterface, RequestExecutionInfo, Task<TResult>> callback, Action<TServerInterface, RequestExecutionInfo> cancel)
            {
                executionInfo.Metadata.CancellationId = cancellationId;

                CancellationTokenRegistration registration = default(CancellationTokenRegistration);

                try
                {
                    // The request starts before the registration; if the token is already
                    // cancelled, Register runs the callback at once, sending the cancel right
                    // after the request starts.
                    var task = callback(operation.ServerInterface, executionInfo);

                    if (cancellationToken.CanBeCanceled)
                    {
                        lock (syncRoot)
                            operationsToCancel.Add(operation);

                        registration = cancellationToken.Register(() =>
                        {
                            bool shouldCancel;

                            // Removal under the lock decides ownership: if the finally block
                            // removed the operation first, the request is over and no cancel call
                            // is made, and a repeated callback finds nothing to remove.
                            lock (syncRoot)
                                shouldCancel = operationsToCancel.Remove(operation);

                            if (shouldCancel)
                            {
                                // The cancel goes over a fresh operation pinned to the original
                                // client's endpoint id, so it reaches the endpoint running the
                                // request.
                                using (WcfRequestOperation<TServerInterface> newOperation = manager.CreateWrapper(WcfSessionToken.Create(operation.Client.EndpointId)))
                                    cancel(newOperation.ServerInterface, executionInfo);
                            }
                        });
                    }

                    return await task.ConfigureAwait(false);
                }
                catch (FaultException<FaultDetail> ex)
                {
                    var cancellationException = ExceptionConverter.GetOriginalException(ex) as JaltaliaOperationCanceledException;

                    // Only a cancellation bearing this wrapper's id becomes an
                    // OperationCanceledException carrying the token; any other fault is rethrown
                    // unchanged.
                    if (cancellationException?.CancellationId == cancellationId)
                        throw new OperationCanceledException(cancellationException.Message, cancellationException, cancellationToken);

                    throw;
                }
                finally
                {
                    lock (syncRoot)
                        operationsToCancel.Remove(operation);

                    // Disposing a default registration does nothing, which covers the case where
                    // Register was never reached.
                    registration.Dispose();
                }
            }

            void IDisposable.Dispose()
            {
                // At zero references the entry is removed; a later WithCancellation with the same
                // token creates a new wrapper with a new id.
                if (Interlocked.Decrement(ref referenceCount) == 0)
                    wrappers.TryRemove(cancellationToken, out _);
            }
        }
    }
}
