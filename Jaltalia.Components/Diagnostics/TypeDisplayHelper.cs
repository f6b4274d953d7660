namespace Jaltalia.Diagnostics
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using static System.StringComparison;

    /// <summary>
    /// Provides methods for displaying generic type names.
    /// </summary>
    public static class TypeDisplayHelper
    {
        /// <summary>
        /// Gets the full type name by replacing the backquote and type argument count with a customizable list of generic arguments.
        /// </summary>
        /// <param name="type">The type to get the name of.</param>
        /// <param name="options">Type display options.</param>
        public static string GetTypeName(Type type, TypeDisplayOptions options)
        {
            if (type == null) return string.Empty;

            if (type.IsCompilerGenerated()) return "{" + type.GetProperties().ToString(prop => prop.Name, ", ") + "}";

            if (!options.HasFlag(TypeDisplayOptions.AddGenericParameters))
            {
                // Try Nullable<T>
                Type nullableType = Nullable.GetUnderlyingType(type);
                if (nullableType != null) return GetTypeName(nullableType, options) + "?";
            }

            var stringBuilder = new StringBuilder(100);

            if (options.HasFlag(TypeDisplayOptions.AddNamespace))
            {
                stringBuilder.Append(type.Namespace)
                             .Append(Type.Delimiter);
            }

            var name = type.Name;
            var genericParamIndex = name.IndexOf('`', Ordinal);
            var addedGenericParam = genericParamIndex > 0;
            if (addedGenericParam)
            {
                stringBuilder.Append(name, 0, genericParamIndex);
            }
            else
            {
                stringBuilder.Append(name);
            }

            if (options.HasFlag(TypeDisplayOptions.AddGenericParameters))
            {
                Type targetType = type.IsArray ? type.GetElementType() : type;
                if (targetType.IsGenericType)
                {
                    stringBuilder.Append('<');

                    if (targetType.IsGenericTypeDefinition)
                    {
                        stringBuilder.Append(',', targetType.GetGenericArguments().Length - 1);
                    }
                    else
                    {
                        var newOptions = TypeDisplayOptions.None;
                        if (options.HasFlag(TypeDisplayOptions.AddGenericParameters))
                            newOptions |= TypeDisplayOptions.AddGenericParameters;
                        if (options.HasFlag(TypeDisplayOptions.AddNamespaceForGenericParameters))
                            newOptions |= TypeDisplayOptions.AddNamespace | TypeDisplayOptions.AddNamespaceForGenericParameters;

                        var first = false;
                        foreach (Type genericType in targetType.GetGenericArguments())
                        {
                            if (first)
                                stringBuilder.Append(',');
                            else
                                first = true;
                            stringBuilder.Append(GetTypeName(genericType, newOptions));
                        }
                    }

                    stringBuilder.Append('>');
                }
            }

            if (addedGenericParam && type.IsArray) stringBuilder.Append("[]");

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Gets the full type name by replacing the backquote and type argument count with a generic type arguments.
        /// </summary>
        /// <param name="type">The type to get the name of.</param>
        /// <param name="addNamespace">Indicates whether to add the namespace to the type name.</param>
        /// <param name="addGenericParameters">Indicates whether to add the names of generic parameters to the type name.</param>
        public static string GetTypeName(this Type type, bool addNamespace, bool addGenericParameters)
        {
            var options = TypeDisplayOptions.None;
            if (addNamespace) options |= TypeDisplayOptions.AddNamespace;
            if (addGenericParameters) options |= TypeDisplayOptions.AddGenericParameters;
            return GetTypeName(type, options);
        }

        /// <summary>
        /// Gets the type name.
        /// </summary>
        /// <param name="type">The type to get the name of.</param>
        public static string GetShortTypeName(this Type type) => GetTypeName(type, TypeDisplayOptions.None);

        /// <summary>
        /// Gets the type name with generic parameters.
        /// </summary>
        /// <param name="type">The type to get the name of.</param>
        public static string GetShortTypeNameWithParameters(this Type type) => GetTypeName(type, TypeDisplayOptions.AddGenericParameters);

        /// <summary>
        /// Gets the full type name with namespace information.
        /// </summary>
        /// <param name="type">The type to get the name of.</param>
        public static string GetQualifiedTypeName(this Type type) => GetTypeName(type, TypeDisplayOptions.AddNamespace);

        /// <summary>
        /// Returns a value indicating whether a type is a compiler-generated type, such as an anonymous type.
        /// </summary>
        /// <param name="type">The type to check.</param>
        private static bool IsCompilerGenerated(this Type type) =>
            type.GetCustomAttributesData()
                .Any(attribute => attribute.Constructor.DeclaringType == typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute));
    }
}
