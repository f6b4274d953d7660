using Jaltalia.Configuration;
using Jaltalia.Diagnostics;
using Jaltalia.Threading;

namespace Jaltalia.ServiceModel.Internal;

/// <summary>Combines <see cref="Client" /> and <see cref="Semaphore" />.</summary>
#pragma warning disable CA1063
internal sealed class WcfRequestOperation<TServerInterface> : IDisposable
    where TServerInterface : class
{
    /// The semaphore that limits the number of concurrent WCF consumers. The semaphore must be released outside of
    /// this class when the request has been completed.
    internal JaltaliaSemaphore Semaphore { get; }
    
    private static readonly JaltaliaLog logger = JaltaliaLog<WcfRequestOperation<TServerInterface>>.Log;
    private static readonly TimeSpan maxWaitTimeWhenPoolSizeExceededWarning = JaltaliaClientConfigurationSection.MaximumConnectionPoolSizeWaitTimeWarningTimeSpan;
    private static readonly TimeSpan maxWaitTimeWhenPoolSizeExceededError = JaltaliaClientConfigurationSection.MaximumConnectionPoolSizeWaitTimeErrorTimeSpan;

    private readonly DateTime requestStarted;
    private bool shouldDisposeWcfClient = true;

    internal IWcfClient<TServerInterface> Client { get; }

    /// <summary>Gets an instance of the underlying channel for the current WCF proxy.</summary>
    internal TServerInterface ServerInterface => Client.ServerInterface;

    /// <summary>Instructs the wrapper that an exception occurred</summary>
    internal bool HandleException(Exception exception, WcfSessionToken sessionToken)
        => Client.HandleException(exception, requestStarted, sessionToken);

    internal void SuppressDisposeWcfClient() => shouldDisposeWcfClient = false;

    /// <summary>
    /// The pool slot is released on every dispose; the client is disposed only when no stream
    /// result still needs it.
    /// </summary>
    public void Dispose()
    {
        Semaphore.Release();

        if (shouldDisposeWcfClient)
        {
            Client.Dispose();
        }
    }
}
