/*
 * Collects queued items in batches and hands them to a caller-supplied action, optionally split
 * into chunks of bounded size. The constructor validates its settings, passes the queue limit and
 * interval to the base, then starts the worker. WorkCore drains everything currently queued into
 * one list and calls the action on it.
 */
using System;
using System.Collections.Generic;
using Jaltalia.Collections.Concurrent.Internal;

namespace Jaltalia.Collections.Concurrent
{
    public sealed class BulkProducerConsumerQueue<T> : ProducerConsumerQueueBase<T>
    {
		private readonly Action<IEnumerable<T>> doWork;
		private readonly int maximumBulkSize;
		private readonly bool hasLimitedBulkSize;

        public BulkProducerConsumerQueue(Action<IEnumerable<T>> doWork, TimeSpan bulkInterval, int maximumQueueSize = Int32.MaxValue, int maximumBulkSize = Int32.MaxValue)
            : base(maximumQueueSize, bulkInterval)
        {
            if (maximumBulkSize <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(maximumBulkSize));
            }
			this.doWork = doWork ?? throw new ArgumentNullException(nameof(doWork));
            this.maximumBulkSize = maximumBulkSize;
            // Int32.MaxValue means no limit, so the whole batch goes to one doWork call.
            this.hasLimitedBulkSize = maximumBulkSize < Int32.MaxValue;
            // Called only after every field is assigned, since WorkCore reads doWork and the bulk
            // size settings.
            this.StartWorker();
        }

        protected override void WorkCore()
        {
            if (Tasks.IsEmpty)
            {
                return;
            }

            var flushed = new List<T>(Tasks.Count);
            // Items enqueued while draining are taken too, so the list may grow past its initial
            // capacity.
            while (Tasks.TryDequeue(out var item))
            {
                flushed.Add(item);
            }

            try
            {
                if (!hasLimitedBulkSize)
                {
                    doWork(flushed);
                }
                else
                {
                    foreach (var chunk in flushed.GetChunks(maximumBulkSize))
                    {
                        doWork(chunk);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // A throw from one call skips the remaining chunks of this batch; the error is
                // logged, not rethrown.
                Logger.Error(ex);
            }
        }
    }
}
