using Jaltalia.PersistenceFramework.Internal;
using Remotion.Linq.Parsing.ExpressionVisitors.Transformation;
using System.Linq.Expressions;
using System.Reflection;

namespace Jaltalia.PersistenceFramework.Linq.Transformers
{
    /// <summary>Transforms unsupported string concatenation expressions.
    /// This class can not be inherited.</summary>
    internal sealed class OraStringAddExpressionTransformer :
            IExpressionTransformer<BinaryExpression>
    {
        /// <summary>
        /// The string.Concat(object, object) overload is used so operands of any type can be
        /// joined.
        /// </summary>
        private static readonly MethodInfo standardConcatMethodInfo =
                LinqQueryHelper.GetStaticMethod(
                        typeof(string),
                        nameof(string.Concat),
                        typeof(object),
                        typeof(object));

        private static readonly ExpressionType[] supportedExpressionTypes =
                new[]
                {
                        ExpressionType.Add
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
        public Expression Transform(BinaryExpression expression)
        {
            Check.Argument(expression, nameof(expression));
            // Only string concatenation is rewritten; numeric additions pass through unchanged.
            if (expression.Type != typeof(string))
            {
                return expression;
            }

            if (expression.NodeType != ExpressionType.Add)
            {
                return expression;
            }

            return Expression.Call(
                    standardConcatMethodInfo,
                    expression.Left,
                    expression.Right);
        }

        #endregion
    }
}
