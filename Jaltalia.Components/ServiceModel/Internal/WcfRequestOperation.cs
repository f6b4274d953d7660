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

    /// <summary>
    /// Takes a pool slot, warning when the pool stays exhausted for the warning time and failing
    /// after the error time, then creates the client.
    /// </summary>
    internal WcfRequestOperation(IWcfClientFactory<TServerInterface> factory, JaltaliaSemaphore semaphore, WcfSessionToken sessionToken)
    {
        Semaphore = semaphore;
        if (!semaphore.Wait(maxWaitTimeWhenPoolSizeExceededWarning))
        {
            logger.WarnFormat(ComponentErrors.MaximumConnectionPoolSizeExceededWarning, factory.MaximumPoolSize);
            var remaining = maxWaitTimeWhenPoolSizeExceededError - maxWaitTimeWhenPoolSizeExceededWarning;
            if (!semaphore.Wait(remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero))
                throw new TimeoutException(string.Format(ComponentErrors.MaximumConnectionPoolSizeExceededError, factory.MaximumPoolSize));
        }

        requestStarted = DateTime.UtcNow;
        try
        {
            Client = factory.CreateClient(sessionToken);
        }
        catch
        {
            semaphore.Release();
            throw;
        }
    }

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
