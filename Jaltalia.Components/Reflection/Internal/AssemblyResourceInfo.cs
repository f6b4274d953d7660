/*
 * Indexes one assembly's manifest resource names under a normalized key and resolves requested
 * names to opened resource streams, by exact key, by dotted prefix and, optionally, by a tenant
 * fallback.
 */
#nullable enable

namespace Jaltalia.Reflection.Internal;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

internal sealed class AssemblyResourceInfo
{
    private static readonly Regex startsWithUnderscoredNumber = new("^_[0-9].*$", RegexOptions.Compiled);

    private readonly Assembly assembly;
    private readonly ILookup<string, string> allResourceNames;

    internal AssemblyResourceInfo(Assembly assembly)
    {
        this.assembly = assembly;
        // Several original names can share one normalized key; the lookup keeps all of them.
        allResourceNames = assembly.GetManifestResourceNames().ToLookup(RemoveUnderscoreFromNumbers);
    }

    internal IEnumerable<ResourceStream> CreateStreamsForResource(IEnumerable<string> resourceNames, bool assumeTenant)
    {
        return resourceNames.SelectMany(name => GetResourceNames(name, assumeTenant)).Distinct()
            .Select(resource => new ResourceStream(assembly.GetManifestResourceStream(resource), resource));
    }

    /// <summary>
    /// Drops the underscore from any dot-separated part that starts with _ and a digit, e.g.
    /// Res._10.Items.xml becomes Res.10.Items.xml.
    /// </summary>
    private static string RemoveUnderscoreFromNumbers(string name)
    {
        var fileNameParts = name.Split(ResourceHelper.Dot);
        for (var i = 0; i < fileNameParts.Length; ++i)
        {
            if (startsWithUnderscoredNumber.IsMatch(fileNameParts[i]))
                fileNameParts[i] = fileNameParts[i].Substring(1);
        }

        return fileNameParts.ToString(ResourceHelper.Dot);
    }

    private IEnumerable<string> GetResourceNames(string resourceName, bool assumeTenant)
    {
        // Matches the exact key plus any key that starts with the name and a dot, so Res.Items
        // finds Res.Items.xml.
        var exactResourceNames = allResourceNames[resourceName].Union(GetResourceNamesLike(allResourceNames, resourceName));
        if (!assumeTenant || exactResourceNames.Any())
            return exactResourceNames;

        var dotIndex = resourceName.LastIndexOf(ResourceHelper.Dot, StringComparison.Ordinal);
        if (dotIndex <= 0)
            return exactResourceNames;

        // Falls back only when the text after the last dot parses as a long: Res.Items.42 with no
        // match is searched as the prefix Res.Items.
        var nameLeft = resourceName.Right(resourceName.Length - dotIndex - 1);
        if (!long.TryParse(nameLeft, out _))
            return exactResourceNames;

        var nameRight = resourceName.Left(dotIndex);
        return GetResourceNamesLike(allResourceNames, nameRight);
    }

    private static IEnumerable<string> GetResourceNamesLike(ILookup<string, string> resourceNames, string resourceName)
    {
        resourceName += ".";
        return resourceNames.Where(resource => resource.Key.StartsWith(resourceName, StringComparison.Ordinal))
            .SelectMany(group => group);
    }

    internal bool HasResource(string resourceName)
    {
        // Checks the exact normalized key only, with no prefix or tenant matching.
        return allResourceNames[resourceName].Any();
    }
}
