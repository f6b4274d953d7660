/*
 * Caches, for one UI culture, the list of resource assemblies to search for each assembly and
 * answers resource queries against it. The list is built on demand through the inherited GetValue.
 * It holds the satellite assemblies found on disk, from most to least specific culture, then the
 * assembly itself. Queries walk the list in that order.
 */
#nullable enable

namespace Jaltalia.Reflection.Internal;

using Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

internal sealed class AssembliesForAssembly : CacheDictionary<Assembly, IList<AssemblyResourceInfo>>
{
    private readonly CultureInfo culture;

    internal AssembliesForAssembly(CultureInfo culture)
    {
        this.culture = culture;
    }

    private IList<AssemblyResourceInfo> GetAssemblies(Assembly assembly)
    {
        return GetValue(assembly, GetAssembliesCore);
    }

    private IList<AssemblyResourceInfo> GetAssembliesCore(Assembly assembly)
    {
        var atlas = new List<AssemblyResourceInfo>();
        if (!assembly.Location.IsNullOrEmpty())
        {
            // Walks the culture chain without visiting the invariant culture: for de-CH it checks
            // de-CH, then de, and stops once the next culture is its own parent.
            for (CultureInfo? language = culture; language != null;)
            {
                // Probes <assembly folder>/<culture name>/<assembly name>.resources.dll, so only
                // satellites present on disk are loaded.
                var satelliteAssemblyLocation = new FileInfo(Path.Combine(Path.GetDirectoryName(assembly.Location),
                    language.Name, Path.ChangeExtension(Path.GetFileName(assembly.Location), "resources.dll")));

                if (satelliteAssemblyLocation.Exists)
                    atlas.Add(new AssemblyResourceInfo(assembly.GetSatelliteAssembly(language)));

                language = language.Parent;
                if (ReferenceEquals(language.Parent, language))
                    language = null;
            }
        }

        atlas.Add(new AssemblyResourceInfo(assembly));

        return atlas;
    }

    internal IEnumerable<ResourceStream> CreateStreamsForResource(Assembly assembly, IEnumerable<string> resourceNames, bool assumeTenant)
    {
        return GetAssemblies(assembly).SelectMany(assemblyInfo => assemblyInfo.CreateStreamsForResource(resourceNames, assumeTenant));
    }

    internal bool HasResource(Assembly assembly, string resourceName)
    {
        return GetAssemblies(assembly).Any(a => a.HasResource(resourceName));
    }
}
