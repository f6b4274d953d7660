/*
 * Maps each UI culture to its own AssembliesForAssembly, created on first request, so satellite
 * lists are cached per culture.
 */
#nullable enable

namespace Jaltalia.Reflection.Internal;

using Collections.Concurrent;
using System.Globalization;

internal sealed class AssembliesForCulture : CacheDictionary<CultureInfo, AssembliesForAssembly>
{
    internal AssembliesForAssembly GetAssemblies(CultureInfo culture)
    {
        return GetValue(culture, newCulture => new AssembliesForAssembly(newCulture));
    }
}
