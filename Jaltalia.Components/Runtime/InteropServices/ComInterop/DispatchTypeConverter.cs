/*
 * Converts values in both directions across an IDispatch boundary. ConvertTo coerces an incoming
 * value to a requested .NET type, parsing enums from their text and using invariant culture.
 * ConvertForIDispatch passes strings, byte arrays and primitives through, turns enums into their
 * names and wraps every other non-null object in a JaltaliaDispatchWrapper.
 */
using System;
using System.Globalization;
using Jaltalia.Reflection;
using Jaltalia.Serialization.Internal;

namespace Jaltalia.Runtime.InteropServices.ComInterop
{
    internal static class DispatchTypeConverter
    {
        internal static object ConvertTo(object value, Type targetType)
        {
            if (value == null)
            {
                return null;
            }

            // For a nullable target, the value is converted to the underlying type first and then
            // wrapped in the nullable type.
            if (TypeInfo.Get(targetType).IsNullable)
            {
                Type valueType = Nullable.GetUnderlyingType(targetType);
                object valueValue = ChangeType(value, valueType);
                return Activator.CreateInstance(targetType, new object[] { valueValue });
            }
            return ChangeType(value, targetType);
        }

        private static object ChangeType(object value, Type targetType)
        {
            if (targetType.IsEnum)
            {
                // Parsing the text form accepts both a member name and a numeric string such as
                // "2".
                return Enum.Parse(targetType, value.ToString());
            }

            // Invariant culture makes "1.5" convert to 1.5 whatever the thread culture is.
            return Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
        }

        internal static object ConvertForIDispatch(object value)
        {
            if (value == null)
            {
                return null;
            }

            if (MustWrapForCom(value))
            {
                return new JaltaliaDispatchWrapper(value);
            }
            else
            {
                if (TypeInfo.Get(value.GetType()).IsNullable)
                {
                    value = value.GetPropertyValue<object>("Value");
                }

                if (value.GetType().IsEnum)
                {
                    return value.ToString();
                }

                return value;
            }
        }

        /// <summary>
        /// Enums, strings, byte arrays and primitives pass as plain values; anything else is
        /// wrapped, including decimal and DateTime, which are not primitive.
        /// </summary>
        private static bool MustWrapForCom(object instance)
        {
            return instance != null &&
                !(instance is string) &&
                !(instance is byte[]) &&
                !instance.GetType().IsEnum &&
                !instance.GetType().IsPrimitive;
        }
    }
}
