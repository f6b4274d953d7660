/*
 * Names a Kafka topic for a class; it can be repeated for several topics and is not inherited by
 * subclasses.
 */
using System;

namespace Jaltalia.Kafka
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class KafkaTopicAttribute : Attribute
    {
        public KafkaTopicAttribute(string topic)
        {
            Topic = topic;
        }

        public string Topic { get; }
    }
}
