/*
 * Caches, per assembly, a ResourceManager for the first embedded resource whose name ends with the
 * given suffix, or null when there is none, so the manifest is normally scanned once per assembly.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace Jaltalia.Globalization
{
    public sealed class ResourceManagerCache
    {
        private readonly string resourceName;
        private readonly ConcurrentDictionary<Assembly, ResourceManager> cache = new ConcurrentDictionary<Assembly, ResourceManager>();

        public ResourceManagerCache(string resourceName)
        {
            if (resourceName.IsNullOrWhiteSpace())
            {
                throw new ArgumentNullException(nameof(resourceName));
            }

            this.resourceName = resourceName;
        }

        public ResourceManager this[Assembly assembly]
        {
            get
            {
                if (assembly == null)
                {
                    throw new ArgumentNullException(nameof(assembly));
                }

                if (cache.TryGetValue(assembly, out var resourceManager))
                {
                    return resourceManager;
                }

                var fullResourceName = assembly.GetManifestResourceNames().FirstOrDefault(name => name.EndsWith(resourceName, StringComparison.Ordinal));
                // Every ".resources" occurrence is removed to form the base name ResourceManager
                // expects, e.g. "A.B.DisplayNames.resources" becomes "A.B.DisplayNames".
                resourceManager = fullResourceName.IsNullOrEmpty() ? null : new ResourceManager(fullResourceName.Replace(".resources", string.Empty, StringComparison.Ordinal), assembly);
                // Null is cached too; when two threads race, GetOrAdd keeps the first value and
                // both return it.
                resourceManager = cache.GetOrAdd(assembly, resourceManager);
                return resourceManager;
            }
        }
    }
}
