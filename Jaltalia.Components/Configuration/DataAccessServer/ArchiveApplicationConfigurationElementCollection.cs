/*
 * Finds an archive's permission entry for an application. An entry with the exact application name
 * wins; otherwise the first entry that names one of its groups is used. Results are cached per
 * application name.
 */
namespace Jaltalia.Configuration.DataAccessServer
{
    using System.Linq;

    using Jaltalia.Collections.Concurrent;

    public sealed class ArchiveApplicationConfigurationElementCollection : JaltaliaConfigurationElementCollection<ArchiveApplicationConfigurationElement>
    {
        private readonly ICacheDictionary<string, ArchiveApplicationConfigurationElement> applications = new CacheDictionary<string, ArchiveApplicationConfigurationElement>();

        public ArchiveApplicationConfigurationElement GetApplicationConfig(string applicationName)
        {
            return applications.GetValue(applicationName, name =>
                this.FirstOrDefault(app => app.Name == name) ??
                this.FirstOrDefault(app => ApplicationGroupConfigurationElementCollection.GetGroups(applicationName).Contains(app.Name)));
        }
    }
}
