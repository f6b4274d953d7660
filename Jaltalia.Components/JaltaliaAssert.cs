/*
 * Guard helpers that check an argument and either throw or hand the same value back typed as
 * non-null, so a check can sit inline in an expression or assignment. The compiler fills each
 * `name` parameter with the source text of the checked argument, so the exception names it without
 * the caller typing it. The `Is...` methods throw with only that name. The `Ensure...` methods
 * accept an optional custom message and build their exception through `ArgumentNull`. The empty
 * checks also go through `NotNullOrEmptyMessage`.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Jaltalia.Annotations;

namespace Jaltalia
{
    public static class JaltaliaAssert
    {
        /// <summary>
        /// For reference types: the `[NotNull]` attribute lets nullable analysis treat the variable
        /// as non-null after the call returns.
        /// </summary>
        public static T IsNotNull<T>(
            [NotNull] this T value,
            [CallerArgumentExpression(nameof(value))] string name = "")
            where T : class
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }

            return value;
        }

        /// <summary>
        /// Nullable value-type overload: it returns the unwrapped `T`, so `int? x` checked this way
        /// yields a plain `int`.
        /// </summary>
        public static T IsNotNull<T>(
            [NotNull] this T? value,
            [CallerArgumentExpression(nameof(value))] string name = "")
            where T : struct
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }

            return value.Value;
        }

        /// <summary>
        /// T is unconstrained, so for a non-nullable value type such as `int` the null test is
        /// always false and the method never throws. For `Nullable&lt;T&gt;` it throws when there
        /// is no value.
        /// </summary>
        [ReturnMayBeIgnored]
        public static T IsNotNullGeneric<T>(
            [NotNull, ValidatedNotNull] T value,
            [CallerArgumentExpression(nameof(value))] string name = "",
            string errorMessage = null)
        {
            if (value == null)
            {
                throw ArgumentNull(name, errorMessage);
            }

            return value;
        }

        /// <summary>
        /// Failure raises `InvalidOperationException`, not an argument exception.
        /// `DoesNotReturnIf(false)` lets nullable analysis assume `condition` held on the following
        /// lines.
        /// </summary>
        public static void IsTrue(
            [DoesNotReturnIf(false)] bool condition,
            [CallerArgumentExpression(nameof(condition))] string name = "",
            string errorMessage = null)
        {
            if (!condition)
            {
                throw new InvalidOperationException(
                    errorMessage ?? JaltaliaErrors.ConditionWasNotMet.FormatWith(name));
            }
        }

        /// <summary>
        /// A null or empty message picks the single-argument constructor, so the framework's
        /// default text is used rather than an empty message.
        /// </summary>
        private static ArgumentNullException ArgumentNull(string name, string errorMessage)
        {
            return errorMessage.IsNullOrEmpty()
                ? new ArgumentNullException(name)
                : new ArgumentNullException(name, errorMessage);
        }

        /// <summary>
        /// A caller-supplied message wins. Only when it is null is the standard "cannot be null or
        /// empty" text formatted with the argument name.
        /// </summary>
        private static string NotNullOrEmptyMessage(string existingMessage, string name)
        {
            return existingMessage ?? JaltaliaErrors.CannotBeNullOrEmpty.FormatWith(name);
        }

        [ReturnMayBeIgnored]
        public static T EnsureNotNull<T>(
            [NotNull, ValidatedNotNull] this T value,
            [CallerArgumentExpression(nameof(value))] string name = "",
            string errorMessage = null)
                where T : class
        {
            // With no `errorMessage` this falls back to the default framework message. Unlike the
            // empty checks, it adds no library text of its own.
            if (value == null)
            {
                throw ArgumentNull(name, errorMessage);
            }

            return value;
        }

        [ReturnMayBeIgnored]
        public static T EnsureNotNull<T>(
            [NotNull, ValidatedNotNull] this T? value,
            [CallerArgumentExpression(nameof(value))] string name = "",
            string errorMessage = null)
                where T : struct
        {
            if (value == null)
            {
                throw ArgumentNull(name, errorMessage);
            }

            return value.Value;
        }

        /// <summary>
        /// A whitespace-only string such as "  " also fails, and it is still reported as
        /// `ArgumentNullException`.
        /// </summary>
        public static string IsNotNullOrWhiteSpace(
            [NotNull] string value,
            [CallerArgumentExpression(nameof(value))] string name = "")
        {
            if (value.IsNullOrWhiteSpace())
            {
                throw new ArgumentNullException(name);
            }

            return value;
        }

        public static string EnsureNotNullOrWhiteSpace(
            [NotNull, ValidatedNotNull] this string value,
            [CallerArgumentExpression(nameof(value))] string name = "",
            string errorMessage = null)
        {
            if (value.IsNullOrWhiteSpace())
            {
                // Unlike `EnsureNotNull`, a missing message is replaced here by the library's
                // whitespace-specific text before `ArgumentNull` sees it.
                throw ArgumentNull(name, errorMessage ?? JaltaliaErrors.CannotBeNullOrWhiteSpace.FormatWith(name));
            }

            return value;
        }

        [ReturnMayBeIgnored]
        public static string EnsureNotNullOrEmpty(
            [NotNull, ValidatedNotNull] this string value,
            [CallerArgumentExpression(nameof(value))] string name = "",
            string errorMessage = null)
        {
            if (value.IsNullOrEmpty())
            {
                throw ArgumentNull(name, NotNullOrEmptyMessage(errorMessage, name));
            }

            return value;
        }

        /// <summary>
        /// The `IList`, `ICollection`, `IEnumerable` and `IDictionary` overloads return the
        /// collection as the same interface it came in as. Overload resolution picks the most
        /// specific one, so a caller keeps its list or dictionary type without casting.
        /// </summary>
        [ReturnMayBeIgnored]
        public static IList<T> EnsureNotNullOrEmpty<T>(
            [NotNull, ValidatedNotNull] this IList<T> value,
            [CallerArgumentExpression(nameof(value))] string name = "",
            string errorMessage = null)
        {
            if (value.IsNullOrEmpty())
            {
                throw ArgumentNull(name, NotNullOrEmptyMessage(errorMessage, name));
            }

            return value;
        }

        [ReturnMayBeIgnored]
        public static ICollection<T> EnsureNotNullOrEmpty<T>(
            [NotNull, ValidatedNotNull] this ICollection<T> value,
            [CallerArgumentExpression(nameof(value))] string name = "",
            string errorMessage = null)
        {
            if (value.IsNullOrEmpty())
            {
                throw ArgumentNull(name, NotNullOrEmptyMessage(errorMessage, name));
            }
            return value;
        }

        [ReturnMayBeIgnored]
        public static IEnumerable<T> EnsureNotNullOrEmpty<T>(
            [NotNull, ValidatedNotNull] this IEnumerable<T> value,
            [CallerArgumentExpression(nameof(value))] string name = "",
            string errorMessage = null)
        {
            // Same contract as the other collection overloads, written as a throw expression.
            return value.IsNullOrEmpty() ? throw ArgumentNull(name, NotNullOrEmptyMessage(errorMessage, name)) : value;
        }

        public static string IsNotNullOrEmpty(
            [NotNull] string value,
            [CallerArgumentExpression(nameof(value))] string name = "")
        {
            if (value.IsNullOrEmpty())
            {
                throw new ArgumentNullException(name);
            }

            return value;
        }

        /// <summary>
        /// The type test comes first, so a null `value` fails it and reaches the null check. A
        /// non-null object of the wrong type, such as a string passed to
        /// `Is&lt;List&lt;int&gt;&gt;`, gets an `InvalidCastException` naming both the actual and
        /// the target type.
        /// </summary>
        public static T Is<T>(
            [NotNull] object value,
            [CallerArgumentExpression(nameof(value))] string name = "")
            where T : class
        {
            if (value is T retVal)
            {
                return retVal;
            }

            if (value == null)
            {
                throw new ArgumentNullException(name);
            }

            throw new InvalidCastException(JaltaliaErrors.InvalidCast.FormatWith(value.GetType(), typeof(T)));
        }

        /// <summary>
        /// It has no class constraint, so `T` may be a value type and a boxed value is unboxed by
        /// the pattern. Null still yields `ArgumentNullException` carrying the optional message.
        /// </summary>
        public static T EnsureIs<T>(
            [NotNull, ValidatedNotNull] this object value,
            [CallerArgumentExpression(nameof(value))] string name = "",
            string errorMessage = null)
        {
            if (value is T retVal)
            {
                return retVal;
            }

            if (value == null)
            {
                throw ArgumentNull(name, errorMessage);
            }

            throw new InvalidCastException(JaltaliaErrors.InvalidCast.FormatWith(value.GetType(), typeof(T)));
        }

        [ReturnMayBeIgnored]
        public static IDictionary<TKey, TValue> EnsureNotNullOrEmpty<TKey, TValue>(
            [NotNull, ValidatedNotNull] this IDictionary<TKey, TValue> value,
            [CallerArgumentExpression(nameof(value))] string name = "",
            string errorMessage = null)
        {
            if (value.IsNullOrEmpty())
            {
                throw ArgumentNull(name, NotNullOrEmptyMessage(errorMessage, name));
            }
            return value;
        }
    }
}
