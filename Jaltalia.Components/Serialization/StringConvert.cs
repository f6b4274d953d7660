/*
 * Converts values to and from strings using invariant-culture rules. The generic methods hand off
 * to StringConvertImplementation<TValue>, whose static delegates pick one conversion per type by
 * testing for string, nullable, enum, bool, TimeSpan, primitive and serializable types in a fixed
 * order. The object and Type overloads reach the same generic path by reflecting ToString<T> or
 * ToValue<T> closed over the runtime type and caching that method per type handle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Jaltalia.Collections.Concurrent;
using Jaltalia.Reflection;
using Jaltalia.Serialization.Internal;
using TypeInfo = Jaltalia.Serialization.Internal.TypeInfo;
namespace Jaltalia.Serialization
{
    public static class StringConvert
    {
        /// <summary>
        /// Each entry is the closed generic method for a type handle, resolved by the factory
        /// passed to GetValue so later calls skip the reflection lookup.
        /// </summary>
        private static readonly ICacheDictionary<RuntimeTypeHandle,MethodInfo> convertToString = new CacheDictionary<RuntimeTypeHandle,MethodInfo>();
        private static readonly ICacheDictionary<RuntimeTypeHandle,MethodInfo> convertToValue = new CacheDictionary<RuntimeTypeHandle,MethodInfo>();
        public static string ToString<TValue>(TValue value)
        {
            if (value == null)
                return null;
            // When the runtime type differs from TValue, for example TValue is object or a base
            // class, the object overload reroutes to the runtime type's converter. A non-null int?
            // boxes as int, so ToString<int?>(5) also goes this way and ends in ToString<int>.
            if (typeof(TValue) != value.GetType())
                return ToString((object)value);
            return StringConvertImplementation<TValue>.toString(value);
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static string ToString(object value)
        {
            if (value == null)
                return null;
            MethodInfo toStringMethod = convertToString.GetValue(value.GetType().TypeHandle, GetToStringMethod);
            // MethodInfo.Invoke wraps an exception thrown by the converter in a
            // TargetInvocationException.
            return (string)toStringMethod.Invoke(null, new object[] { value });
        }
        private static MethodInfo GetToStringMethod(RuntimeTypeHandle handle)
        {
            // Resolves the generic ToString&lt;TValue&gt; closed over the runtime type, so the
            // object overload ends up in the same typed path.
            return typeof(StringConvert).GetMethodInfo(nameof(StringConvert.ToString), new Type[] { Type.GetTypeFromHandle(handle) }, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        }
        public static TValue ToValue<TValue>(this string value)
        {
            // Only a null string yields default(TValue); an empty string goes to the chosen parser
            // like any other text.
            if (value == null)
                return default(TValue);
            Type valueType = typeof(TValue);
            // An IList&lt;T&gt; target cannot be created directly, so it is parsed as
            // List&lt;T&gt;, which implements it, and the result is cast back.
            if (valueType.IsInterface && valueType.IsGenericType && valueType.GetGenericTypeDefinition() == typeof(IList<>))
                return (TValue)ToValue(typeof(List<>).MakeGenericType(valueType.GetGenericArguments()), value);
            return StringConvertImplementation<TValue>.toValue(value);
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static object ToValue(Type valueType, string value)
        {
            if (valueType == null)
                throw new ArgumentNullException("valueType");
            MethodInfo toValueMethod = convertToValue.GetValue(valueType.TypeHandle, GetToValueMethod);
            // As with ToString, converter exceptions arrive wrapped in a
            // TargetInvocationException.
            return toValueMethod.Invoke(null, new object[] { value });
        }
        private static MethodInfo GetToValueMethod(RuntimeTypeHandle handle)
        {
            return typeof(StringConvert).GetMethodInfo(nameof(StringConvert.ToValue), new Type[] { Type.GetTypeFromHandle(handle) }, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        }
        /// <summary>
        /// The two delegates below are chosen once per closed TValue when the class is first used
        /// and never change afterwards.
        /// </summary>
        private static class StringConvertImplementation<TValue>
        {
            /// <summary>
            /// Extra bool spellings checked before the standard parse; they match exactly, so other
            /// casings fall through to Convert.ChangeType.
            /// </summary>
            private const string fallbackFalse1 = "N";
            private const string fallbackFalse2 = "0";
            private const string fallbackTrue1 = "J";
            private const string fallbackTrue2 = "1";
            internal static readonly Func<TValue,string> toString = CreateToString();
            internal static readonly Func<string,TValue> toValue = CreateToValue();
            private static Func<TValue,string> CreateToString()
            {
                if (typeof(TValue) == typeof(string))
                    return CastToString;
                TypeInfo typeInfo = TypeInfo.Get(typeof(TValue));
                if (typeInfo.IsNullable || typeInfo.IsPrimitiveType)
                    return ValueToString;
                // Non-primitive serializable types are written as XML by SerializationHelper;
                // CreateToValue applies the same test, so parsing expects that XML.
                if (typeInfo.IsSerializable)
                    return SerializationHelper.ToXml<TValue>;
                return ValueToString;
            }
            private static string CastToString(TValue value)
            {
                return (string)(object)value;
            }
            private static string ValueToString(TValue value)
            {
                // Invariant culture makes 1.5 render as "1.5" whatever the thread culture is.
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            private static Func<string,TValue> CreateToValue()
            {
                if (typeof(TValue) == typeof(string))
                    return CastToValue;
                TypeInfo typeInfo = TypeInfo.Get(typeof(TValue));
                // Nullable is tested first so that int?, bool? and enum? get handling based on
                // their underlying type.
                if (typeInfo.IsNullable)
                    return CreateToNullableValue();
                // Enum.Parse is case-sensitive and accepts member names, comma-separated flag
                // names or numeric text.
                if (typeof(TValue).IsEnum)
                    return StringToEnum;
                if (typeof(TValue) == typeof(bool))
                    return StringToBool;
                // TimeSpan gets its own parser because it does not implement IConvertible, which
                // Convert.ChangeType needs.
                if (typeof(TValue) == typeof(TimeSpan))
                    return StringToTimeSpan;
                if (typeInfo.IsPrimitiveType)
                    return StringToValue;
                if (typeInfo.IsSerializable)
                    return SerializationHelper.ToObject<TValue>;
                return StringToValue;
            }
            private static TValue CastToValue(string stringValue)
            {
                return (TValue)(object)stringValue;
            }
            private static TValue StringToEnum(string stringValue)
            {
                return StringToEnumCore(stringValue, typeof(TValue));
            }
            private static TValue StringToNullableEnum(string stringValue)
            {
                return StringToEnumCore(stringValue, Nullable.GetUnderlyingType(typeof(TValue)));
            }
            private static TValue StringToEnumCore(string stringValue, Type type)
            {
                return (TValue)Enum.Parse(type, stringValue);
            }
            private static TValue StringToNullableBool(string stringValue)
            {
                switch (stringValue)
                {
                    case fallbackFalse1:
                    case fallbackFalse2:
                        return (TValue)(object)false;
                    case fallbackTrue1:
                    case fallbackTrue2:
                        return (TValue)(object)true;
                    default:
                        // Converts to the underlying bool, as Convert.ChangeType cannot target
                        // Nullable&lt;bool&gt; directly.
                        return StringToNullableValue(stringValue);
                }
            }
            private static TValue StringToBool(string stringValue)
            {
                switch (stringValue)
                {
                    case fallbackFalse1:
                    case fallbackFalse2:
                        return (TValue)(object)false;
                    case fallbackTrue1:
                    case fallbackTrue2:
                        return (TValue)(object)true;
                    default:
                        // Other text goes to Convert.ChangeType, which accepts True or False in
                        // any casing and throws FormatException otherwise.
                        return StringToValue(stringValue);
                }
            }
            private static TValue StringToTimeSpan(string stringValue)
            {
                // Invariant format, so "1.02:03:04" is 1 day, 2 hours, 3 minutes and 4 seconds.
                return (TValue)(object)TimeSpan.Parse(stringValue, CultureInfo.InvariantCulture);
            }
            private static TValue StringToValue(string stringValue)
            {
                return StringToValueCore(stringValue, typeof(TValue));
            }
            private static TValue StringToNullableValue(string stringValue)
            {
                return StringToValueCore(stringValue, Nullable.GetUnderlyingType(typeof(TValue)));
            }
            private static TValue StringToValueCore(string stringValue, Type type)
            {
                // The boxed result unboxes to either T or T?, so this one method serves both plain
                // and nullable targets.
                return (TValue)Convert.ChangeType(stringValue, type, CultureInfo.InvariantCulture);
            }
            private static Func<string,TValue> CreateToNullableValue()
            {
                // Never null here, because CreateToValue calls this only after TypeInfo reports a
                // nullable type.
                Type type = Nullable.GetUnderlyingType(typeof(TValue));
                if (type.IsEnum)
                    return StringToNullableEnum;
                if (type == typeof(bool))
                    return StringToNullableBool;
                // The same method serves TimeSpan?, since a boxed TimeSpan unboxes to TimeSpan? as
                // well.
                if (type == typeof(TimeSpan))
                    return StringToTimeSpan;
                return StringToNullableValue;
            }
        }
    }
}
