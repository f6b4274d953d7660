/*
 * Event data that carries one Kafka message, as raised by MessageDelivered.
 */
using System;

namespace Jaltalia.Kafka
{
    public sealed class KafkaMessageEventArgs : EventArgs
    {
        public KafkaMessageEventArgs(IKafkaMessage kafkaMessage)
        {
            KafkaMessage = kafkaMessage;
        }

        public IKafkaMessage KafkaMessage {  get; }
    }
}
