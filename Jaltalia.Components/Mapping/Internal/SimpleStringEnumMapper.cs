/*
 * Builds a case-insensitive string map for one enum type from the EnumMember attributes on its
 * public static fields, which are its members. It passes these pairs to the base class, which
 * serves lookups in both directions. Each closed type keeps one shared instance in Default.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.Serialization;
using Jaltalia.Diagnostics;
using Jaltalia.Reflection;
using static Jaltalia.Diagnostics.TypeDisplayHelper;

namespace Jaltalia.Mapping.Internal
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class SimpleStringEnumMapper<TEnum> : DictionaryDataMapperBase<string, TEnum> where TEnum : struct, Enum
    {
        /// <summary>
        /// OrdinalIgnoreCase is used for both equality and ordering, so "Active" and "ACTIVE" are
        /// the same key.
        /// </summary>
        protected static StringComparer FieldComparer { get; } = StringComparer.OrdinalIgnoreCase;


        /// <summary>
        /// Checks that a Type is an Enum.
        /// </summary>
        /// <param name="type">The type to check.</param>
        private static void EnsureIsEnum(Type type)
        {
            if (!type.IsEnum)
            {
                throw new InvalidCastException(JaltaliaErrors.InvalidCast.FormatWith(type.GetShortTypeName(),
                    typeof(Enum).GetShortTypeName()));
            }
        }

        protected SimpleStringEnumMapper()
            : base(
                FieldComparer,
                FieldComparer
                )
        {
            EnsureIsEnum(typeof(TEnum));

            var fields = typeof(TEnum).GetFields(BindingFlags.Public | BindingFlags.Static);
            foreach (var field in fields)
            {
                var enumMembers = field.GetCustomAttributes<EnumMemberAttribute>(false);
                foreach (var enumMember in enumMembers)
                {
                    // Only members that carry EnumMember are mapped, and a null Value falls back
                    // to the member name. The base AddMapping skips a string already present,
                    // compared without case. When two strings name one member, the first added
                    // becomes the one ToField returns.
                    AddMapping(enumMember.Value ?? field.Name, (TEnum)field.GetValue(null));
                }
            }
        }

        internal static SimpleStringEnumMapper<TEnum> Default { get; } = new SimpleStringEnumMapper<TEnum>();
    }
}
