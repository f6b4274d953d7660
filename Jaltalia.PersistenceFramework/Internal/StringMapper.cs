/*
 * Maps a string member onto a string field unchanged, through two shared instances that differ
 * only in how they handle case for member ordering and entity keys. Field comparison is ordinal in
 * both, and EqualsField picks its comparer from its argument rather than from the instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal sealed class StringMapper : IDataMapper<string, string>
    {
        internal static StringMapper Default { get; } = new StringMapper(false);

        internal static StringMapper DefaultIgnoreCase { get; } = new StringMapper(true);

        private static readonly StringComparer defaultComparer = StringComparer.Ordinal;

        private static readonly StringComparer ignoreCaseComparer = StringComparer.OrdinalIgnoreCase;

        private readonly bool defaultIgnoreCase;
        private readonly StringComparer memberComparer;

        private StringMapper(bool ignoreCase)
        {
            this.defaultIgnoreCase = ignoreCase;
            this.memberComparer = ignoreCase ? ignoreCaseComparer : defaultComparer;
        }

        string IDataMapper<string, string>.Null
        {
            get
            {
                return null;
            }
        }

        IComparer<string> IDataMapper<string, string>.FieldComparer
        {
            // Case-sensitive ordinal even in the ignore-case instance, so IsDefault and the null
            // check compare exactly.
            get { return defaultComparer; }
        }

        IComparer<string> IDataMapper<string, string>.MemberComparer
        {
            get { return this.memberComparer; }
        }

        bool IDataMapper<string, string>.IsMemberNullable
        {
            // Strings may be null, and every string, null included, passes IsValidField and
            // IsValidMember.
            get { return true; }
        }

        EntityKey IDataMapper<string, string>.AddKey(EntityKey key, string field)
        {
            // Null, empty or whitespace fields yield no key at all: null is returned, not the key
            // passed in.
            if (field.IsNullOrWhiteSpace())
            {
                return null;
            }

            // The instance's case setting is handed to the key.
            return EntityKey.CreateOrAdd(key, field, this.defaultIgnoreCase);
        }

        bool IDataMapper<string, string>.EqualsField(string first, string second, bool ignoreCase)
        {
            return (ignoreCase ? ignoreCaseComparer : defaultComparer).Equals(first, second);
        }

        bool IDataMapper<string, string>.IsValidField(string field)
        {
            return true;
        }

        bool IDataMapper<string, string>.IsValidMember(string member)
        {
            return true;
        }

        string IDataMapper<string, string>.ToField(string member, bool throwExceptionOnError)
        {
            return member;
        }

        string IDataMapper<string, string>.ToMember(string field)
        {
            return field;
        }
    }
}
