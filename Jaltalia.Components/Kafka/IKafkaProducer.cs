/*
 * Produces Kafka messages: callers enqueue one or many, or one asynchronously, and
 * MessageDelivered reports deliveries through KafkaMessageEventArgs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jaltalia.Kafka
{
    public interface IKafkaProducer
    {
        event EventHandler<KafkaMessageEventArgs> MessageDelivered;

        void Enqueue(IEnumerable<IKafkaMessage> kafkaMessages);

        void Enqueue(IKafkaMessage kafkaMessage);
        
        Task EnqueueAsync(IKafkaMessage kafkaMessage);
    }
}
