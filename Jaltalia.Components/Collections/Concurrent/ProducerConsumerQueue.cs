using System;

using Jaltalia.Collections.Concurrent.Internal;
using Jaltalia.Internal;

namespace Jaltalia.Collections.Concurrent
{
    #pragma warning disable SA1649
    /// <summary>
    /// Represents a producer/consumer queue that enables asynchronous processing of a queued tasks.<para/>Every <typeparamref name="T"/> added using <see cref="Enqueue"/> will be processed on a separate thread.
    /// </summary>
    /// <typeparam name="T">Type of task.</typeparam>
    public sealed class ProducerConsumerQueue<T> : ProducerConsumerQueueBase<T>
    {
        /// <summary>
        /// A failed task pauses the worker for up to this long before the next task is taken.
        /// </summary>
        private static readonly TimeSpan FailureInterval = TimeSpan.FromMinutes(1);

        /// <summary>
        /// The worker task action.
        /// </summary>
        private readonly Action<T> doWork;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProducerConsumerQueue{T}"/> class.
        /// </summary>
        /// <param name="doWork">The core work function for processing a task.</param>
        /// <param name="maximumQueueSize">The maximum number of awaiting tasks in the queue. If the limit is reached, <see cref="Enqueue(T)"/> will block until the insert could be proceeded.</param>
        public ProducerConsumerQueue(Action<T> doWork, int maximumQueueSize = int.MaxValue)
            : base(maximumQueueSize, PoolBoy.MinInterval)
        {
            this.doWork = doWork ?? throw new ArgumentNullException(nameof(doWork));
            // The worker starts only after doWork is assigned, because the worker calls it.
            this.StartWorker();
        }

        /// <inheritdoc/>
        public override void Enqueue(T task)
        {
            base.Enqueue(task);
            // The signal comes after the task is queued, so the worker that wakes up finds it.
            this.WaitHandle.Set();
        }

        /// <summary>
        /// Processes all pending tasks.
        /// </summary>
        protected override void WorkCore()
        {
            while (true)
            {
                // The queue is drained until it is empty. The worker then returns and waits for
                // the next signal.
                if (!this.Tasks.TryDequeue(out var task))
                {
                    break;
                }

                try
                {
                    this.doWork(task);
                }
                catch (Exception ex)
                {
                    // A failed task is logged and dropped; it is not queued again.
                    this.Logger.Error(JaltaliaErrors.ProcessingQueuedTaskFailed.FormatWith(task), ex);

                    // When the action throws an exception the queue is going to sleep for a while.
#pragma warning disable VSTHRD002
#pragma warning disable CA2000
                    _ = this.FailureHandle.WaitOne(FailureInterval);
#pragma warning restore CA2000
#pragma warning restore VSTHRD002
                }
            }
        }
    }
    #pragma warning restore SA1649
}
