/*
 * Class attribute that carries a Kafka consumer group name; a class can have only one.
 */
using System;

namespace Jaltalia.Kafka
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class KafkaConsumerGroupAttribute : Attribute
    {
        public KafkaConsumerGroupAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
