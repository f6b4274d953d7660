/*
 * Converts enum values to and from the strings given by their EnumMember attributes, using one
 * SimpleStringEnumMapper per enum type. The generic methods go straight to the closed mapper's
 * Default instance. The Type-based methods check that the type is an enum, then fetch a mapper
 * built by reflection and cached per type. A member with no mapped string reads as an empty
 * string. A string with no mapped member falls back to the mapper's default member.
 */
using System;
using System.ComponentModel;
using System.Data;
using Jaltalia.Collections.Concurrent;
using Jaltalia.Diagnostics;
using Jaltalia.Mapping.Internal;
using Jaltalia.Reflection;

namespace Jaltalia.Mapping
{
    public static class EnumMemberValueConverter
    {
        /// <summary>
        /// Keyed by RuntimeTypeHandle so that each enum type builds its mapper through reflection
        /// only once and later calls reuse it.
        /// </summary>
        private static readonly ICacheDictionary<RuntimeTypeHandle, IDictionaryDataMapper> mappers = new CacheDictionary<RuntimeTypeHandle, IDictionaryDataMapper>();

        /// <summary>
        /// Checks that a Type is an Enum.
        /// </summary>
        /// <param name="type">The type to check.</param>
        private static void EnsureIsEnum(Type type)
        {
            if (!typeof(Enum).IsAssignableFrom(type))
            {
                throw new InvalidCastException(JaltaliaErrors.InvalidCast.FormatWith(type.GetShortTypeName(),
                    typeof(Enum).GetShortTypeName()));
            }
        }

        private static IDictionaryDataMapper GetMapper(Type enumType)
        {
            EnsureIsEnum(enumType);
            // The enum check runs before the cache lookup, so a non-enum type throws
            // InvalidCastException and is never passed to MakeGenericType.
            return mappers.GetValue(enumType.TypeHandle, GetMapperCore);
        }

        private static IDictionaryDataMapper GetMapperCore(RuntimeTypeHandle enumType)
        {
            return typeof(SimpleStringEnumMapper<>).MakeGenericType(Type.GetTypeFromHandle(enumType)).GetPropertyValue<IDictionaryDataMapper>("Default");
        }

        public static string GetEnumMemberValue<TEnum>(this TEnum value) where TEnum : struct, Enum
        {
            // ToField is called with throwing turned off, so an unmapped member comes back as
            // null, which is turned into an empty string here.
            return SimpleStringEnumMapper<TEnum>.Default.ToField(value, false) ?? string.Empty;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static string GetEnumMemberValue(Type enumType, Enum value)
        {
            if (enumType == null)
            {
                throw new ArgumentNullException(nameof(enumType));
            }

            return GetMapper(enumType).ToField(value, false) as string ?? string.Empty;
        }

        public static TEnum GetEnumMember<TEnum>(string value) where TEnum : struct, Enum
        {
            // A null string gives default(TEnum). An unmapped string gives the enum's DefaultValue
            // attribute value if it has one, otherwise default(TEnum).
            return SimpleStringEnumMapper<TEnum>.Default.ToMember(value);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static Enum GetEnumMember(Type enumType, string value)
        {
            if (enumType == null)
            {
                throw new ArgumentNullException(nameof(enumType));
            }

            // The non-generic mapper returns the member boxed as object, and the as-cast exposes
            // it as Enum.
            return GetMapper(enumType).ToMember(value) as Enum;
        }
    }
}
