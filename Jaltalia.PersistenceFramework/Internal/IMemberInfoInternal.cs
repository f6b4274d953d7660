/*
 * Exposes tuples of an assembly and two strings that the member supplies for localization.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal interface IMemberInfoInternal : IMemberInfo
    {
        IEnumerable<(Assembly assembly, string, string)> NamesForLocalization { get; }
    }
}
