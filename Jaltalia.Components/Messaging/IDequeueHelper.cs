using System;
using System.Collections.Generic;
using System.Threading;

namespace Jaltalia.Messaging
{
    public interface IDequeueHelper
    {
        /// <summary>
        /// Must be called before the other members; it supplies the configuration and the callbacks
        /// for error mail and waiting.
        /// </summary>
        void Initialize(IQueueGroupConfiguration configuration, IRetryExceptionTypeCollection retryExceptionTypes, Action<Exception, string, string> sendErrorMail, Action<TimeSpan, WaitHandle> wait);

        IEnumerable<IRequestEntry> GetNew();

        /// <summary>
        /// This method is called from the dequeuing framework to enqueue a new thread for request
        /// </summary>
        /// <param name="requestEntry">
        /// a valid (non timeout, not busy) requests entry
        /// </param>
        void Execute(IRequestEntry requestEntry);

        /// <summary>
        /// Lets a request that was taken from the queue be reset so it can be processed again.
        /// </summary>
        void ResetRequest(IRequestEntry request);

        /// <summary>
        /// Called at the end of an polling cycle
        /// </summary>
        void StopPolling();
    }
}
