using Jaltalia.PersistenceFramework.Internal;
using Remotion.Linq.Parsing.ExpressionVisitors.Transformation;
using System;
using System.Collections;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Jaltalia.PersistenceFramework.Linq.Transformers
{
    /// <summary>Erases unknown <see
    /// cref="Queryable.AsQueryable{T}(IEnumerable{T})"/> expressions from the
    /// expression tree using a known form. This class can not be inherited.
    /// </summary>
    internal sealed class AsQueryableTransformer :
            IExpressionTransformer<MethodCallExpression>
    {
        /// <summary>
        /// Only method calls reach this transformer; CanHandle narrows them further to
        /// single-argument Queryable.AsQueryable calls.
        /// </summary>
        private static readonly ExpressionType[] supportedExpressionTypes = new[]
        {
                ExpressionType.Call
        };


        /// <summary>Gets the node types provided by this
        /// <see cref="IExpressionTransformer{TExpression}"/>.</summary>
        /// <value>All types of <see cref="ExpressionType"/> recognized by this
        /// <see cref="ExpressionTransformer{TExpression}"/> class.</value>
        public ExpressionType[] SupportedExpressionTypes =>
            supportedExpressionTypes;

        /// <summary>Transforms the specified expression if the supported type
        /// matches.</summary>
        /// <param name="expression">The expression to transform.</param>
        /// <returns>A transformed expression, if any supported
        /// <see cref="ExpressionType"/> has been found; otherwise the
        /// expression is returned unchanged.</returns>
        public Expression Transform(MethodCallExpression expression)
        {
            Check.Argument(expression, nameof(expression));
            if (!CanHandle(expression))
            {
                return expression;
            }

            // The call is removed and the wrapped sequence takes its place in the tree.
            var innerQueryable = expression.Arguments[0];
            if (!expression.Type.IsAssignableFrom(innerQueryable.Type))
            {
                // When the inner sequence cannot be assigned to the call's IQueryable type, a
                // Convert node keeps the node type the same for the parent expression.
                return Expression.Convert(innerQueryable, expression.Type);
            }
            return innerQueryable;
        }


        /// <summary>Determines whether the specified expression can be
        /// handled.</summary>
        /// <param name="expression">The expression to check.</param>
        /// <returns><see langword="true"/>, if the specified
        /// <paramref name="expression"/> can be dealt with;
        /// othewise, <see langword="false"/>.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage(
                "Design",
                "CA1062:Validate arguments of public methods",
                Justification = "No outside access")]
        private static bool CanHandle(MethodCallExpression expression) =>
            expression.Arguments != null
            && expression.Arguments.Count == 1
            && expression.Method.DeclaringType == typeof(Queryable)
            && expression.Method.Name == nameof(Queryable.AsQueryable)
            && expression.Arguments[0] != null
            && typeof(IEnumerable).IsAssignableFrom(expression.Arguments[0].Type);
    }
}
