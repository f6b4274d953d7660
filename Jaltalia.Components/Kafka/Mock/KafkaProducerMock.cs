/*
 * In-memory producer that registers itself as KafkaContract's producer when it is constructed, and
 * Dispose removes that registration. Every enqueued message is added to Messages and given a
 * partition and the next offset. One entry is then taken from Errors, if any, to mark the message
 * failed with that text; otherwise it is marked Submitted. Preloading N errors therefore makes the
 * next N sends fail in order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jaltalia.Kafka.Mock
{
    public sealed class KafkaProducerMock : IDisposable, IKafkaProducer
    {
        /// <summary>
        /// One counter for all messages, starting at 0 and counting up regardless of partition.
        /// </summary>
        private int partitionOffset;

        public event EventHandler<KafkaMessageEventArgs> MessageDelivered;

        public ConcurrentQueue<IKafkaMessage> Messages { get; } = new ConcurrentQueue<IKafkaMessage>();

        public ConcurrentQueue<string> Errors { get; } = new ConcurrentQueue<string>();

        public KafkaProducerMock()
        {
            KafkaContract.Initialize(() => this);
        }

        public void Dispose()
        {
            KafkaContract.Cleanup();
        }

        public void Enqueue(IEnumerable<IKafkaMessage> kafkaMessages)
        {
            if (kafkaMessages == null) throw new ArgumentNullException(nameof(kafkaMessages));

            foreach (var kafkaMessage in kafkaMessages)
            {
                Enqueue(kafkaMessage);
            }
        }

        public void Enqueue(IKafkaMessage kafkaMessage)
        {
            EnqueueCore(kafkaMessage);

            // Each message takes at most one queued error, in FIFO order.
            if (Errors.TryDequeue(out var errorMessage))
            {
                kafkaMessage.State = KafkaMessageState.ProducingFailed;
                kafkaMessage.ErrorMessage = errorMessage;
            }
            else
            {
                kafkaMessage.State = KafkaMessageState.Submitted;
            }
            // Raised for failed and submitted messages alike.
            MessageDelivered?.Invoke(this, new KafkaMessageEventArgs(kafkaMessage));
        }

        public Task EnqueueAsync(IKafkaMessage kafkaMessage)
        {
            EnqueueCore(kafkaMessage);
            if (Errors.TryDequeue(out var errorMessage))
            {
                kafkaMessage.State = KafkaMessageState.ProducingFailed;
                kafkaMessage.ErrorMessage = errorMessage;
                // Thrown directly from the call rather than as a faulted task, and
                // MessageDelivered is not raised here.
                throw new InvalidOperationException(errorMessage);
            }
            kafkaMessage.State = KafkaMessageState.Submitted;
            return Task.CompletedTask;
        }

        private void EnqueueCore(IKafkaMessage kafkaMessage)
        {
            if (kafkaMessage == null) throw new ArgumentNullException(nameof(kafkaMessage));

            this.Messages.Enqueue(kafkaMessage);
            // The result can be -1, 0 or 1 because the hash may be negative; string hashes can
            // differ between process runs.
            kafkaMessage.PartitionId = kafkaMessage.PartitionKey.GetHashCode(StringComparison.Ordinal) % 2;
            kafkaMessage.PartitionOffset = partitionOffset++;
        }
    }
}
