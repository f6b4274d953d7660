using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Jaltalia.Reflection
{
    /// <summary>
    /// Provides method to detect nullability on reflected properties, fields and parameters.
    /// </summary>
    public static class NullableExtensions
    {
        /// <summary>
        /// Returns <see langword="true"/> if the <see cref="PropertyInfo"/> <paramref name="property"/> is nullable; otherwise <see langword="false"/>.
        /// </summary>
        public static bool IsNullable(this PropertyInfo property)
        {
            if (property is null)
                throw new ArgumentNullException(nameof(property));

            return IsNullable(property.PropertyType, property.DeclaringType, property.CustomAttributes);
        }

        /// <summary>
        /// Returns <see langword="true"/> if the <see cref="FieldInfo"/> <paramref name="field"/> is nullable; otherwise <see langword="false"/>.
        /// </summary>
        public static bool IsNullable(this FieldInfo field)
        {
            if (field is null)
                throw new ArgumentNullException(nameof(field));

            return IsNullable(field.FieldType, field.DeclaringType, field.CustomAttributes);
        }

        /// <summary>
        /// Returns <see langword="true"/> if the <see cref="ParameterInfo"/> <paramref name="parameter"/> is nullable; otherwise <see langword="false"/>.
        /// </summary>
        public static bool IsNullable(this ParameterInfo parameter)
        {
            if (parameter is null)
                throw new ArgumentNullException(nameof(parameter));

            return IsNullable(parameter.ParameterType, parameter.Member, parameter.CustomAttributes);
        }

        private static bool IsNullable(
            Type memberType,
            MemberInfo? declaringType,
            IEnumerable<CustomAttributeData> customAttributes)
        {
            // Value types are nullable only as Nullable<T>; nullable-reference metadata is not
            // consulted for them.
            if (memberType.IsValueType)
                return Nullable.GetUnderlyingType(memberType) is not null;

            // Look for a NullableAttribute on the field or propertyType
            var nullable = customAttributes.FirstOrDefault(x => x.AttributeType == typeof(System.Runtime.CompilerServices.NullableAttribute));
            if (nullable != null && nullable.ConstructorArguments.Count == 1)
            {
                var attributeArgument = nullable.ConstructorArguments[0];
                // In the byte array form, only the first byte, which describes the outermost type,
                // is used; e.g. {2, 1} for List<string>? gives true.
                if (attributeArgument.ArgumentType == typeof(byte[]))
                {
                    var args = (IList<CustomAttributeTypedArgument>)attributeArgument.Value;
                    if (args.Any())
                    {
                        if (args[0].ArgumentType == typeof(byte))
                        {
                            // The value 2 marks an annotated (nullable) reference; 1 marks
                            // not-null and 0 oblivious, both giving false.
                            return (byte)args[0].Value == 2;
                        }
                    }
                }
                else if (attributeArgument.ArgumentType == typeof(byte))
                {
                    return (byte)attributeArgument.Value == 2;
                }
            }

            // Look for a NullableContextAttribute on the enclosing type
            var currentDeclaringType = declaringType;
            // Walks outward through nested types; the nearest NullableContextAttribute decides,
            // even when it says not-null.
            while (currentDeclaringType != null)
            {
                foreach (var attr in currentDeclaringType.CustomAttributes)
                {
                    if (attr.AttributeType == typeof(System.Runtime.CompilerServices.NullableContextAttribute) &&
                        attr.ConstructorArguments.Count == 1 &&
                        attr.ConstructorArguments[0].ArgumentType == typeof(byte))
                    {
                        return (byte)attr.ConstructorArguments[0].Value == 2;
                    }
                }

                currentDeclaringType = currentDeclaringType.DeclaringType;
            }

            // Couldn't find a suitable attribute
            return false;
        }
    }
}
