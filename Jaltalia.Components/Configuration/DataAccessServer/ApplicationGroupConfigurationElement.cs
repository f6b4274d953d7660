/*
 * Describes an application group: its name comes from the base element, and its nested collection
 * lists the member applications, which the group collection flattens into an application-to-groups
 * lookup.
 */
namespace Jaltalia.Configuration.DataAccessServer
{
    using System.Configuration;

    public sealed class ApplicationGroupConfigurationElement : JaltaliaConfigurationElementBase
    {
        private const string sApplications = "applications";

        [ConfigurationProperty(sApplications)]
        public ApplicationForApplicationGroupConfigurationElementCollection Applications => (ApplicationForApplicationGroupConfigurationElementCollection)this[sApplications];
    }
}
