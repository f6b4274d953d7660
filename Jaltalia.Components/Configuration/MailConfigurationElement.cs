/*
 * Defines a named mail-host entry whose host attribute is required, plus a collection of such
 * entries keyed by name.
 */
using System.Configuration;

namespace Jaltalia.Configuration
{
    public sealed class MailConfigurationElement : JaltaliaConfigurationElementBase
    {
        private const string sHost = "host";

        [ConfigurationProperty(sHost, IsRequired = true)]
        public string Host => (string)this[sHost];
    }

    public sealed class MailConfigurationElementCollection : JaltaliaConfigurationElementCollection<MailConfigurationElement> { }
}
