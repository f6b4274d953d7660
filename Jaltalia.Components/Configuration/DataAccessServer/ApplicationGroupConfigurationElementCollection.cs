/*
 * Answers which groups an application belongs to, drawing on the application groups of every
 * server configuration section. The first query builds a lookup from application name to group
 * names and keeps it for the life of the process, so configuration changes after that are not
 * seen. GetApplicationAndGroupNames additionally caches, per application, a set of its groups plus
 * its own name.
 */
namespace Jaltalia.Configuration.DataAccessServer
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using Jaltalia.Collections.Concurrent;

    public sealed class ApplicationGroupConfigurationElementCollection : JaltaliaConfigurationElementCollection<ApplicationGroupConfigurationElement>
    {
        private static readonly ICacheDictionary<string, ICollection<string>> applicationAndGroupNames = new CacheDictionary<string, ICollection<string>>();

        private static ILookup<string, string> groupsForApplications;

        /// <summary>
        /// EnsureInitialized may run the factory more than once under a race, but only one lookup
        /// is ever published.
        /// </summary>
        private static ILookup<string, string> GroupsForApplications => LazyInitializer.EnsureInitialized(ref groupsForApplications, CreateGroupsForApplications);

        public static IEnumerable<string> GetGroups(string applicationName)
        {
            // An unknown application yields an empty sequence rather than an error.
            return GroupsForApplications[applicationName].OrderBy(name => name);
        }

        public static ICollection<string> GetApplicationAndGroupNames(string applicationName)
        {
            return applicationAndGroupNames.GetValue(applicationName, GetApplicationAndGroupNamesCore);
        }

        private static ICollection<string> GetApplicationAndGroupNamesCore(string applicationName)
        {
            // For application "A" in groups "G1" and "G2", this gives {"G1", "G2", "A"}; the set
            // drops a duplicate if a group shares the application's name.
            return new HashSet<string>(GroupsForApplications[applicationName].Concat(applicationName));
        }

        private static ILookup<string, string> CreateGroupsForApplications()
        {
            // Each application listed in a group becomes one name-to-group pair, so an application
            // in several groups maps to all of them.
            return JaltaliaServerConfigurationSection.AllSettings
                .SelectMany(settings => settings.ApplicationGroups, (settings, applicationGroup) => new { settings, applicationGroup })
                .SelectMany(a => a.applicationGroup.Applications, (a, application) => new { application.Name, Group = a.applicationGroup.Name })
                .ToLookup(item => item.Name, item => item.Group);
        }
    }
}
