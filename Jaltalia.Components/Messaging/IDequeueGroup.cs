using System;

namespace Jaltalia.Messaging
{
    /// <summary>
    /// a <see cref="IDequeueGroup"/> dequeues the request queue
    /// </summary>
    public interface IDequeueGroup : IDisposable
    {
        /// <summary>
        /// number of request entries in local queue
        /// </summary>
        int LocalQueueCount { get; }

        /// <summary>
        /// number of requests currently being executed
        /// </summary>
        int ExecutingCount { get; }

        /// <summary>
        /// start enqueuing and executing threads
        /// </summary>
        void Start();

        /// <summary>
        /// stop enqueuing from request queue
        /// </summary>
        /// <remarks>this call should return quickly</remarks>
        void StopEnqueue();

        /// <summary>
        /// wait until enqueue thread is terminated
        /// </summary>
        void WaitForStopService();

        /// <summary>
        /// stop worker threads when current execution is terminated
        /// </summary>
        /// <remarks>this call should return quickly</remarks>
        void StopWorkers();

        /// <summary>
        /// wait until the worker threads are terminated
        /// </summary>
        void WaitForWorkersFinished();
    }
}
