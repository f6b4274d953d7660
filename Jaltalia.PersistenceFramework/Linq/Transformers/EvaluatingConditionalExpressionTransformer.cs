using Jaltalia.PersistenceFramework.Internal;
using Remotion.Linq.Parsing.ExpressionVisitors.Transformation;
using System;
using System.Globalization;
using System.Linq.Expressions;

namespace Jaltalia.PersistenceFramework.Linq.Transformers
{
    /// <summary>Transforms a conditional expression. This class
    /// can not be inherited.</summary>
    internal sealed class EvaluatingConditionalExpressionTransformer :
            IExpressionTransformer<ConditionalExpression>
    {
        private static readonly ExpressionType[] supportedExpressionTypes =
                new[]
                {
                        ExpressionType.Conditional
                };


        #region Implementation of IExpressionTransformer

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
        public Expression Transform(ConditionalExpression expression)
        {
            Check.Argument(expression, nameof(expression));

            // Only conditions that are constants are folded; a runtime test is left for the SQL
            // backend.
            if (expression.Test is not ConstantExpression test)
            {
                return expression;
            }

            // Only the chosen branch is kept, so the other branch never reaches SQL generation.
            return Convert.ToBoolean(test.Value, CultureInfo.InvariantCulture)
                    ? expression.IfTrue
                    : expression.IfFalse;
        }

        #endregion
    }
}
