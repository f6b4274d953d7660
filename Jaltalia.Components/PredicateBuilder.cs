using System;
using System.Linq;
using System.Linq.Expressions;

namespace Jaltalia
{
    /// <summary>
    /// Provides a set of extension methods to build predicates for LINQ.
    /// </summary>
    public static class PredicateBuilder
    {
        private static class DefaultExpressions<T>
        {
            /// <summary>
            /// Cached per T, so repeated calls return the same expression instances.
            /// </summary>
            internal static Expression<Func<T, bool>> True { get; } = static f => true;

            internal static Expression<Func<T, bool>> False { get; } = static f => false;
        }

        /// <summary>
        /// Returns a statement that always returns true.
        /// </summary>
        /// <typeparam name="T">The type of expression parameter.</typeparam>
        /// <returns>An instance of <see cref="Expression{T}"/>.</returns>
        public static Expression<Func<T, bool>> True<T>() => DefaultExpressions<T>.True;

        /// <summary>
        /// Returns a statement that always returns false.
        /// </summary>
        /// <typeparam name="T">The type of expression parameter.</typeparam>
        /// <returns>An instance of <see cref="Expression{T}"/>.</returns>
        public static Expression<Func<T, bool>> False<T>() => DefaultExpressions<T>.False;

        /// <summary>
        /// Concatenates the specified expressions with Or operator.
        /// </summary>
        /// <typeparam name="T">The type of expression parameter.</typeparam>
        /// <param name="expression1">The first expression to concatenate.</param>
        /// <param name="expression2">The second expression to concatenate.</param>
        /// <returns>An instance of <see cref="Expression{T}"/> with the result.</returns>
        public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> expression1, Expression<Func<T, bool>> expression2)
        {
            if (expression1 == null)
            {
                throw new ArgumentNullException(nameof(expression1));
            }

            // Expression2 is invoked with expression1's parameters rather than having its body
            // merged in, so the two lambdas can keep different parameter objects. Some LINQ
            // providers cannot translate Invoke.
            InvocationExpression invokedExpr = Expression.Invoke(expression2, expression1.Parameters.Cast<Expression>());
            return Expression.Lambda<Func<T, bool>>(Expression.OrElse(expression1.Body, invokedExpr), expression1.Parameters);
        }

        /// <summary>
        /// Concatenates the specified expressions with And operator.
        /// </summary>
        /// <typeparam name="T">The type of expression parameter.</typeparam>
        /// <param name="expression1">The first expression to concatenate.</param>
        /// <param name="expression2">The second expression to concatenate.</param>
        /// <returns>An instance of <see cref="Expression{T}"/> with the result.</returns>
        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> expression1, Expression<Func<T, bool>> expression2)
        {
            if (expression1 == null)
            {
                throw new ArgumentNullException(nameof(expression1));
            }

            InvocationExpression invokedExpr = Expression.Invoke(expression2, expression1.Parameters.Cast<Expression>());
            return Expression.Lambda<Func<T, bool>>(Expression.AndAlso(expression1.Body, invokedExpr), expression1.Parameters);
        }
    }
}
