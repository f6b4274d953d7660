/*
 * Configuration with empty brokers and credentials, null optional settings and no log4net.
 * Consumer exceptions are discarded, and the shared Instance serves every caller.
 */
using System;
using Jaltalia.Configuration;

namespace Jaltalia.Kafka.Mock
{
    public sealed class KafkaConfigurationMock : IKafkaConfiguration
    {
        public static KafkaConfigurationMock Instance { get; } = new KafkaConfigurationMock();

        public string Brokers => string.Empty;

        public string ClientId => null;

        public int? MessageTimeout => null;

        public int? MessageMaxBytes => null;

        public string DebugContexts => null;

        public bool UseLog4Net => false;


        public string GetPassword()
        {
            return string.Empty;
        }

        public string GetUserName()
        {
            return string.Empty;
        }

        /// <summary>
        /// Does nothing, so no consumer exception is stored.
        /// </summary>
        public void PersistConsumerException(IKafkaMessage message, Exception exception, string groupName)
        {
        }
    }
}
