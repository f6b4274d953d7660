/*
 * Looks up localized display names for types and members in a DisplayNames.resources set embedded
 * in the type's assembly. Each public overload builds an ordered list of candidate keys, from most
 * qualified to shortest, and GetDisplayNameCore tries them through TryGetDisplayName; the first
 * non-empty string wins. If none is found, the last candidate, the bare type or member name, is
 * returned, except that the overload taking canFallbackToMemberName can return null instead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace Jaltalia.Globalization
{
    public static class DisplayNames
    {
        private static readonly ResourceManagerCache resourceManagers = new ResourceManagerCache("DisplayNames.resources");

        private static string GetDisplayNameCore(Type type, CultureInfo cultureInfo, bool canFallbackToShortName, IEnumerable<string> names)
        {
            // Each candidate goes in as a type name with no member, so GetLongName only turns dots
            // into underscores; already underscored keys pass through unchanged.
            var displayName = TryGetDisplayName(cultureInfo, names.Select(name => (type.Assembly, name, (string) null)));
            if (displayName == null)
            {
                if (!canFallbackToShortName)
                {
                    return null;
                }

                displayName = GetShortName(names);
            }

            return displayName;
        }

        internal static string TryGetDisplayName(CultureInfo cultureInfo, IEnumerable<(Assembly Assembly, string TypeName, string MemberName)> names)
        {
            try
            {
                // GetString looks each key up in the set for the culture and falls back through its
                // parent cultures key by key. An assembly without the resource has no manager, which gives
                // null for that key, so the search moves on.
                return names.Select(name => resourceManagers[name.Assembly]?.GetString(GetLongName(name.TypeName, name.MemberName), cultureInfo))
                            .FirstOrDefault(displayName => !displayName.IsNullOrEmpty());
            }
            catch (MissingManifestResourceException)
            {
                // The exception ends the whole search with null, including candidates not yet
                // tried.
                return null;
            }
        }

        private static string GetShortName(IEnumerable<string> names)
        {
            // With no candidates the fallback is an empty string rather than null.
            return names.LastOrDefault() ?? string.Empty;
        }

        /// <summary>
        /// E.g. type "A.B.Customer" and member "Name" give "A_B_Customer_Name"; without a type name
        /// the member name alone is the key.
        /// </summary>
        private static string GetLongName(string typeName, string memberName)
        {
            if (!typeName.IsNullOrEmpty())
            {
                if (!memberName.IsNullOrEmpty())
                {
                    return typeName.Replace('.', '_') + '_' + memberName;
                }
                else
                {
                    return typeName.Replace('.', '_');
                }
            }
            else
            {
                return memberName;
            }
        }

        private static string GetLongName(Type type, string memberName)
        {
            return GetLongName(Diagnostics.TypeDisplayHelper.GetQualifiedTypeName(type), memberName);
        }

        public static string GetDisplayName(this Type type, CultureInfo cultureInfo)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            var shortTypeName = Diagnostics.TypeDisplayHelper.GetShortTypeName(type);
            string longTypeName = Diagnostics.TypeDisplayHelper.GetQualifiedTypeName(type).Replace('.', '_');

            var names = Enumerable.Repeat(longTypeName, 1);
            // For an interface, extra keys drop the short name's first character: long
            // "A_B_ICustomer" with short "ICustomer" gives "A_B_ICustomer", "A_B_Customer",
            // "Customer", then "ICustomer", which is also the fallback. Replace changes every
            // occurrence.
            if (type.IsInterface)
            {
                names = names.Concat(longTypeName.Replace(shortTypeName, shortTypeName.Substring(1), StringComparison.Ordinal))
                             .Concat(shortTypeName.Substring(1));
            }

            names = names.Concat(shortTypeName);
            return GetDisplayNameCore(type, cultureInfo, canFallbackToShortName: true, names);
        }

        public static string GetDisplayName(this Type type, string memberName, CultureInfo cultureInfo)
        {
            return GetDisplayNameCore(type, cultureInfo, canFallbackToShortName: true, Enumerable.Repeat(GetLongName(type, memberName), 1).Concat(memberName));
        }

        public static string GetDisplayName(Type type, string memberName, CultureInfo cultureInfo, bool canFallbackToMemberName)
        {
            // With canFallbackToMemberName false, a missing entry yields null rather than the
            // member name.
            return GetDisplayNameCore(type, cultureInfo, canFallbackToMemberName, Enumerable.Repeat(GetLongName(type, memberName), 1).Concat(memberName));
        }

        public static string GetDisplayName(Type type, string alternativeTypeName, string memberName, CultureInfo cultureInfo)
        {
            return GetDisplayName(type, Enumerable.Repeat(alternativeTypeName, 1), memberName, cultureInfo);
        }

        public static string GetDisplayName(Type type, IEnumerable<string> alternativeTypeNames, string memberName, CultureInfo cultureInfo)
        {
            // After the key for the type itself, each alternative type name is joined with the
            // member in the given order, and the bare member name comes last.
            return GetDisplayNameCore(
                type,
                cultureInfo,
                canFallbackToShortName: true,
                Enumerable.Repeat(GetLongName(type, memberName), 1)
                          .Concat(alternativeTypeNames.Select(name => GetLongName(name, memberName)).Concat(memberName)));
        }

        public static string GetDisplayName(Type type)
        {
            return GetDisplayName(type, CultureInfo.CurrentUICulture);
        }

        public static string GetDisplayName(Type type, string memberName)
        {
            return GetDisplayName(type, memberName, CultureInfo.CurrentUICulture);
        }
    }
}
