/*
 * Looks up an archive element by exact, case-sensitive name, scanning the collection once per name
 * and answering later calls from a per-instance cache.
 */
namespace Jaltalia.Configuration.DataAccessServer
{
    using System.Linq;

    using Jaltalia.Collections.Concurrent;

    public sealed class ArchiveConfigurationElementCollection : JaltaliaConfigurationElementCollection<ArchiveConfigurationElement>
    {
        private readonly ICacheDictionary<string, ArchiveConfigurationElement> archives = new CacheDictionary<string, ArchiveConfigurationElement>();

        public ArchiveConfigurationElement GetArchiveConfig(string archiveName)
        {
            return this.archives.GetValue(archiveName, name => this.FirstOrDefault(archive => archive.Name == name));
        }
    }
}
