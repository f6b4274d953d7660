/*
 * Builds XML documentation comment ids from reflection objects, as strings like "T:N.C" or
 * "M:N.C.Run(System.Int32)". GetMemberId joins a kind prefix from GetPrefixCharacter, the
 * declaring type name from GetTypeString, the member name, a generic arity and a parameter list
 * built by the recursive GetParameterTypeString. GetTypeId uses only GetTypeString. No state is
 * shared, so calls can come in any order.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Jaltalia.Xml {
    internal static class DocCommentHelper {
        internal static string GetTypeId(Type type) {
            // Follows the XML documentation id format, e.g. "T:N.Outer.Inner" for a nested type.
            return 'T' + ":" + GetTypeString(type);
        }

        private static string GetTypeString(Type type) {
            // Nested types appear in FullName with '+', e.g. "N.Outer+Inner"; replacing it gives
            // the dotted form ids use. A null FullName yields an empty name.
            var typeName = type.FullName?.Replace('+', '.') ?? string.Empty;
            if (type.IsGenericType) {
                // For a constructed generic type, this cuts off the bracketed type arguments and
                // keeps the arity suffix, e.g. "N.List`1[[...]]" becomes "N.List`1".
                int backtick = typeName.IndexOf('[', StringComparison.Ordinal);
                if (backtick >= 0)
                    typeName = typeName.Left(backtick);
            }
            return typeName;
        }

        internal static string GetMemberId(MemberInfo member) {
            var type = member.DeclaringType;

            var sig = member as MethodInfo;

            var memberId = new StringBuilder(50);

            // Constructors share 'M' with methods; an unsupported member kind throws here before
            // anything else is appended.
            memberId.Append(GetPrefixCharacter(member) + ":");

            // A member with no declaring type is prefixed by its namespace only when it is a Type
            // with a non-empty namespace.
            if (type == null) {
                if (member is Type t2 && t2.Namespace?.Length > 0)
                    memberId.Append(t2.Namespace + ".");
            } else {
                memberId.Append(GetTypeString(type) + ".");
            }

            // for SpecialName names like get_XXX or set_XXX, do not change the '_' character
            memberId.Append(member.Name.Replace(".", "#"));

            // A generic method gets its arity after two backticks, e.g. "M:N.C.Map``2".
            if (sig?.GetGenericArguments().Length > 0) {
                memberId.AppendFormat(CultureInfo.InvariantCulture, "``{0}", sig.GetGenericArguments().Length);
            }

            // Methods and constructors with parameters get the parameter type list, e.g. "M:N.C.Run(System.Int32)".
            var parameters = (member as MethodBase)?.GetParameters();
            // Parameterless members get no parentheses at all, e.g. "M:N.C.Stop" rather than
            // "M:N.C.Stop()".
            if (parameters?.Length > 0) {
                memberId.Append("(" + string.Join(",", parameters.Select(p => GetParameterTypeString(p.ParameterType))) + ")");
            }

            return memberId.ToString();
        }

        private static string GetParameterTypeString(Type type) {
            // Modifiers recurse on the element type and then append their marker, so a ref int[]
            // parameter gives "System.Int32[]@".
            if (type.IsByRef)
                return GetParameterTypeString(type.GetElementType()) + "@";
            if (type.IsPointer)
                return GetParameterTypeString(type.GetElementType()) + "*";
            if (type.IsArray) {
                int rank = type.GetArrayRank();
                // Rank 1 gives "[]"; rank 2 joins two "0:" entries into "[0:,0:]".
                return GetParameterTypeString(type.GetElementType()) +
                    (rank == 1 ? "[]" : "[" + string.Join(",", Enumerable.Repeat("0:", rank)) + "]");
            }
            if (type.IsGenericParameter)
                return (type.DeclaringMethod != null ? "``" : "`") + type.GenericParameterPosition.ToString(CultureInfo.InvariantCulture);
            if (type.IsGenericType) {
                // Generic instances drop the arity suffix and list their arguments in braces, e.g.
                // List<int> becomes "System.Collections.Generic.List{System.Int32}".
                var defName = (type.GetGenericTypeDefinition().FullName ?? string.Empty).Replace('+', '.');
                int tick = defName.IndexOf('`');
                if (tick >= 0)
                    defName = defName.Substring(0, tick);
                return defName + "{" + string.Join(",", type.GetGenericArguments().Select(GetParameterTypeString)) + "}";
            }
            // Falls back to the short Name when FullName is null.
            return (type.FullName ?? type.Name).Replace('+', '.');
        }

        private static char GetPrefixCharacter(MemberInfo member) {
            char prefixChar;
            switch (member.MemberType) {
                case MemberTypes.TypeInfo:
                case MemberTypes.NestedType:
                    prefixChar = 'T';
                    break;

                case MemberTypes.Field:
                    prefixChar = 'F';
                    break;

                case MemberTypes.Property:
                    prefixChar = 'P';
                    break;

                case MemberTypes.Method:
                    prefixChar = 'M';
                    break;

                case MemberTypes.Constructor:
                    prefixChar = 'M';
                    break;

                case MemberTypes.Event:
                    prefixChar = 'E';
                    break;

                // Member types without a documentation prefix, such as Custom or All, throw.
                default:
                    throw BasicExceptionBuilder.SwitchClauseDefaultError(member.MemberType);
            }

            return prefixChar;
        }
    }
}
