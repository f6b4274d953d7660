/*
 * Validates arguments and types for the persistence framework. Each failing check logs the
 * exception through one shared logger and then throws it, so callers get either the checked value
 * back or an exception. The named wrappers such as Entity and Key forward to the generic null
 * check with a fixed parameter name. TypeIs reports a missing interface differently from an
 * ordinary invalid cast.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Jaltalia.Diagnostics;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal static class Check
    {
        private const int longPrecision = 19;
        internal const int DecimalPrecision = 28;

        private static readonly JaltaliaLog logger = new JaltaliaLog("Check");

        /// <summary>
        /// Only long maps to 19 digits, the width of long.MaxValue; every other type, including
        /// int, gets the decimal precision of 28.
        /// </summary>
        internal static int GetPrecision(Type type) => type == typeof(long) ? longPrecision : DecimalPrecision;

        /// <summary>
        /// DoesNotReturn makes the compiler treat each call as ending the path, which lets the
        /// Argument methods return a value typed as non-null.
        /// </summary>
        [DoesNotReturn]
        private static void Error(Exception e)
        {
            logger.Error("Parameter check", e);
            throw e;
        }

        /// <summary>
        /// CallerArgumentExpression fills the name from the caller's source text, so
        /// Check.Argument(query) reports "query" without the name being passed.
        /// </summary>
        internal static T Argument<T>([NotNull] T argumentValue, [CallerArgumentExpression("argumentValue")] string argumentName = "")
        {
            if (argumentValue == null)
                Error(ExceptionBuilder.ArgumentNull(argumentName));

            return argumentValue;
        }

        internal static string Argument([NotNull] string argumentValue, [CallerArgumentExpression("argumentValue")] string argumentName = "")
        {
            if (argumentValue.IsNullOrEmpty())
                Error(ExceptionBuilder.ArgumentNull(argumentName));

            return argumentValue;
        }

        /// <summary>
        /// An empty collection fails the same way as null, with an argument-null error.
        /// </summary>
        internal static ICollection<T> ArgumentList<T>([NotNull] ICollection<T> argumentValue, [CallerArgumentExpression("argumentValue")] string argumentName = "")
        {
            if (argumentValue == null || argumentValue.Count == 0)
                Error(ExceptionBuilder.ArgumentNull(argumentName));

            return argumentValue;
        }

        internal static void Context([NotNull] DataContextBase context) =>
            Check.Argument(context, "context");

        internal static void Entity([NotNull] object entity) =>
            Check.Argument(entity, "entity");

        internal static void Item([NotNull] object item) =>
            Check.Argument(item, "item");

        internal static void Key([NotNull] object key) =>
            Check.Argument(key, "key");

        internal static void KeyDefinition([NotNull] object keyDefinition) =>
            Check.Argument(keyDefinition, "keyDefinition");

        internal static void RowManager([NotNull] object rowManager) =>
            Check.Argument(rowManager, "rowManager");

        internal static void TypeIs<TRequired>(Type type)
        {
            Check.Argument(type, "type");

            if (typeof(TRequired).IsAssignableFrom(type))
                return;

            if (typeof(TRequired).IsInterface)
                Error(ExceptionBuilder.MissingInterface<TRequired>(type));

            Error(ExceptionBuilder.InvalidCast(type, typeof(TRequired)));
        }
    }
}
