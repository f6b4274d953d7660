using Jaltalia.Reflection;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization;

namespace Jaltalia
{
    /// <summary>
    /// Provides a set of static (<see langword="Shared"/> in Visual Basic) methods for <see cref="ExtensionDataObject"/>.
    /// </summary>
    public static class ExtensionDataObjectExtensions
    {
        /// <summary>
        /// Gets a value of an extension property.
        /// </summary>
        /// <typeparam name="T">The type of property value.</typeparam>
        /// <param name="extensionData">An <see cref="ExtensionDataObject"/> object.</param>
        /// <param name="name">The name of property.</param>
        /// <returns>The value of property or <see langword="default"/>.</returns>
        public static T? GetPropertyOrDefault<T>(this ExtensionDataObject extensionData, string name) => MembersPropertyBase.Instance.GetPropertyOrDefault<T>(extensionData, name);

        /// <summary>
        /// Clears extension data.
        /// </summary>
        /// <param name="extensionData">An <see cref="ExtensionDataObject"/> object.</param>
        public static void Clear(this ExtensionDataObject? extensionData)
        {
            // A null extension object is treated as already empty instead of throwing.
            if (extensionData != null)
            {
                // Clears the internal Members list through reflection; a missing list is ignored.
                extensionData.GetPropertyValue<IList>("Members")?.Clear();
            }
        }

        /// <summary>
        /// Maps a raw extension value to T. Null, a bare object instance and DBNull all yield
        /// default, so missing and empty data read the same way.
        /// </summary>
        internal static T? ConvertValue<T>(object? value)
        {
            if (value == null || value.GetType() == typeof(object) || value is DBNull)
            {
                return default;
            }

            // Non-string values go through Convert.ChangeType with the invariant culture. For a
            // Nullable<T> target the underlying type is used, since ChangeType cannot target
            // Nullable<T> itself; e.g. a long 5 read as int? becomes 5.
            if (value is not string)
            {
                return (T?)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture);
            }

            // Strings are parsed by StringConvert rather than ChangeType, so text kept in
            // extension data is read by that helper's rules.
            return Serialization.StringConvert.ToValue<T?>((string)value);
        }

        private abstract class MembersPropertyBase
        {
            /// <summary>
            /// The member and node types are internal to System.Runtime.Serialization, so they are
            /// found by name and the generic subclass is built once with them. That lets the
            /// delegates below be typed instead of calling reflection on every read. If either type
            /// name is not found, creating this instance fails.
            /// </summary>
            internal static readonly MembersPropertyBase Instance = (MembersPropertyBase)Activator.CreateInstance(typeof(MembersProperty<,>).MakeGenericType(
                typeof(ExtensionDataObject).Assembly.GetType("System.Runtime.Serialization.ExtensionDataMember"),
                typeof(ExtensionDataObject).Assembly.GetType("System.Runtime.Serialization.IDataNode")));

            internal abstract T? GetPropertyOrDefault<T>(ExtensionDataObject extensionData, string name);
        }

        private sealed class MembersProperty<TExtensionDataMember, TDataNode> : MembersPropertyBase
        {
            /// <summary>
            /// Open delegate over the non-public Members getter; it is created once per closed
            /// generic type, so later calls skip reflection lookups.
            /// </summary>
            private static readonly Func<ExtensionDataObject, IList<TExtensionDataMember>> getMembers = typeof(ExtensionDataObject)
                .GetProperty("Members", BindingFlags.NonPublic | BindingFlags.Instance)!
                .GetGetMethod(true)!.CreateDelegate<Func<ExtensionDataObject, IList<TExtensionDataMember>>>();

            private static readonly Func<TExtensionDataMember, string> getName = typeof(TExtensionDataMember)
                .GetProperty("Name")!
                .GetGetMethod().CreateDelegate<Func<TExtensionDataMember, string>>();

            private static readonly Func<TExtensionDataMember, TDataNode?> getMemberValue = typeof(TExtensionDataMember)
                .GetProperty("Value")!
                .GetGetMethod().CreateDelegate<Func<TExtensionDataMember, TDataNode?>>();

            private static readonly Func<TDataNode, object?> getNodeValue = typeof(TDataNode)
                .GetProperty("Value")!
                .GetGetMethod().CreateDelegate<Func<TDataNode, object?>>();

            /// <summary>
            /// Linear search by exact, case-sensitive name. The first match wins, and a name that
            /// is not found gives default.
            /// </summary>
            internal override sealed T? GetPropertyOrDefault<T>(ExtensionDataObject extensionData, string name)
                where T : default
            {
                // Members may be null when nothing was captured during deserialization, and that
                // case falls through to default.
                IList<TExtensionDataMember>? members = getMembers(extensionData);
                if (members != null)
                {
                    foreach (TExtensionDataMember member in members)
                    {
                        if (getName(member) == name)
                        {
                            // The node value is unwrapped before conversion, so the caller gets
                            // the plain value and never the node.
                            TDataNode? node = getMemberValue(member);
                            return node == null ? default : ConvertValue<T>(getNodeValue(node));
                        }
                    }
                }

                return default;
            }
        }
    }

    /// <summary>
    /// Provides a set of extension methods for the <see cref="Func{T, TResult}"/> class.
    /// </summary>
    public static class FuncExtensions
    {
        /// <summary>
        /// Handles the cases where either side is null, meaning always true. It returns false only
        /// when both delegates are present and must be combined.
        /// </summary>
        private static bool IsSimple<T>(Func<T, bool>? first, Func<T, bool>? second, out Func<T, bool> result)
        {
            // Both sides null gives a predicate that accepts every item.
            if (first == null && second == null) // a() && b()
            {
                result = static item => true;
                return true;
            }

            // One null side is dropped and the other delegate is returned unchanged, as And needs;
            // Or gives always true instead.
            if (first == null) // a() && b(x)
            {
                result = second!;
                return true;
            }

            if (second == null) // a(x) && b()
            {
                result = first;
                return true;
            }

            result = null!;
            return false;
        }

        /// <summary>
        /// Determines whether all elements of a predicate-sequence satisfy a condition.
        /// </summary>
        /// <typeparam name="T">The type of elements of these predicate-sequences.</typeparam>
        /// <param name="first">An object that implements the <see cref="Func{T,TResult}"/> interface. Null value means always true.</param>
        /// <param name="second">An object that implements the <see cref="Func{T,TResult}"/> interface. Null value means always true.</param>
        /// <returns><see langword="true"/> if every item passes condition, otherwise <see langword="false"/>.</returns>
        public static Func<T, bool> And<T>(this Func<T, bool>? first, Func<T, bool>? second)
        {
            if (!IsSimple(first, second, out Func<T, bool> result))
            {
                // Short-circuits, so second is not called for items that first rejects.
                return item => first!(item) && second!(item);
            }

            return result;
        }

        /// <summary>
        /// Determines whether any element of a predicate-sequence satisfies a condition.
        /// </summary>
        /// <typeparam name="T">The type of elements of these predicate-sequences.</typeparam>
        /// <param name="first">An object that implements the <see cref="Func{T,TResult}"/> interface. Null value means always true.</param>
        /// <param name="second">An object that implements the <see cref="Func{T,TResult}"/> interface. Null value means always true.</param>
        /// <returns><see langword="true"/> if at least one item passes condition, otherwise <see langword="false"/>.</returns>
        public static Func<T, bool> Or<T>(this Func<T, bool>? first, Func<T, bool>? second)
        {
            if (!IsSimple(first, second, out _))
            {
                // Short-circuits, so second is not called for items that first already accepts.
                return item => first!(item) || second!(item);
            }

            // A null side is always true, so the whole condition is.
            return static item => true;
        }
    }
}
