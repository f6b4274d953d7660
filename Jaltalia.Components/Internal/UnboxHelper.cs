/*
 * Each closed TValue picks, once, an info object that decides how an object is unboxed and reports
 * the type's code, nullability and enum-ness. Nullable value types get a generic info closed over
 * their underlying type, and every other type gets DefaultInfo. Unbox rejects null for
 * non-nullable types, then lets the info convert the value before the final cast.
 */
using System;

namespace Jaltalia.Internal
{
    public static class UnboxHelper<TValue>
    {
        /// <summary>
        /// Built by the static initializer, so each TValue has one cached instance.
        /// </summary>
        private static readonly ITypeInfo typeInfo = CreateTypeInfo();

        private static ITypeInfo CreateTypeInfo()
        {
            var type = Nullable.GetUnderlyingType(typeof(TValue));
            // For int? the underlying type is int; for string or int it is null, which selects
            // DefaultInfo.
            if (type != null)
                return (ITypeInfo)Activator.CreateInstance(
                    typeof(NullableInfo<>).MakeGenericType(type));
            return new DefaultInfo();
        }

        public static TValue Unbox(object value)
        {
            // Checked first so a null aimed at a non-nullable value type fails with a descriptive
            // InvalidCastException.
            if (value == null && !typeInfo.IsNullable)
                throw new InvalidCastException(JaltaliaErrors.CanNotConvertValue.FormatWith(null, typeof(TValue)));
            return (TValue)typeInfo.Unbox(value);
        }

        public static TypeCode TypeCode => typeInfo.TypeCode;

        public static Type Type => typeInfo.Type;

        public static bool IsNullable => typeInfo.IsNullable;

        public static bool IsEnum => typeInfo.IsEnum;

        private sealed class DefaultInfo : ITypeInfo
        {
            object ITypeInfo.Unbox(object value) => value;

            TypeCode ITypeInfo.TypeCode => Type.GetTypeCode(typeof(TValue));

            Type ITypeInfo.Type => typeof(TValue);

            /// <summary>
            /// Reference types accept null here.
            /// </summary>
            bool ITypeInfo.IsNullable => !typeof(TValue).IsValueType;

            bool ITypeInfo.IsEnum => typeof(TValue).IsEnum;
        }
    }
}
