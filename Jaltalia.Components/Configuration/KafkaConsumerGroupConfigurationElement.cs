/*
 * Defines a named consumer-group entry with a worker count that defaults to 1, plus a collection
 * of such entries keyed by name.
 */
using System.Configuration;

namespace Jaltalia.Configuration
{
    public sealed class KafkaConsumerGroupConfigurationElement : JaltaliaConfigurationElementBase
    {
        private const string sWorkerCount = "workerCount";

        [ConfigurationProperty(sWorkerCount, DefaultValue = 1)]
        public int WorkerCount => (int)this[sWorkerCount];
    }

    public sealed class KafkaConsumerGroupConfigurationElementCollection : JaltaliaConfigurationElementCollection<KafkaConsumerGroupConfigurationElement> { }
}
