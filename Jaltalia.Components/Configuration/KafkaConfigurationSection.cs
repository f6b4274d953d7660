/*
 * Declares Kafka client settings, read from the "kafka" section by the base class naming rule:
 * broker list, client id, message timeout and size limit, a debug string and a log4net switch. The
 * two numeric limits are typed int? and declare no default. As with every section here, several
 * files providing it are merged into Settings.
 */
using System.Configuration;

namespace Jaltalia.Configuration
{
    public sealed class KafkaConfigurationSection : JaltaliaConfigurationSectionBase<KafkaConfigurationSection>
    {
        private const string sBrokers = "brokers";
        private const string sClientId = "clientId";
        private const string sMessageTimeout = "messageTimeout";
        private const string sMessageMaxBytes = "messageMaxBytes";
        private const string sDebug = "debug";
        private const string sLog4Net = "log4net";

        [ConfigurationProperty(sBrokers)]
        public string Brokers => (string)this[sBrokers];

        [ConfigurationProperty(sClientId)]
        public string ClientId => (string)this[sClientId];

        [ConfigurationProperty(sMessageTimeout)]
        public int? MessageTimeout => (int?)this[sMessageTimeout];

        [ConfigurationProperty(sMessageMaxBytes)]
        public int? MessageMaxBytes => (int?)this[sMessageMaxBytes];

        [ConfigurationProperty(sDebug)]
        public string Debug => (string)this[sDebug];

        [ConfigurationProperty(sLog4Net)]
        public bool Log4Net => (bool)this[sLog4Net];
    }
}
