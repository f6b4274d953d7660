/*
 * Holds shared values for the copy helpers: the MethodInfo of ICollection<PropertyInfo>.Contains,
 * which compiled exclusion checks call, and a shared empty, fixed-size exclusion collection.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    internal static class HelperConstants
    {
        internal static MethodInfo CollectionContains
        {
            get;
        } = typeof(ICollection<PropertyInfo>).GetMethod(nameof(ICollection<PropertyInfo>.Contains));

        internal static ICollection<PropertyInfo> NoExclusions
        {
            get;
        } = Array.Empty<PropertyInfo>();
    }
}
