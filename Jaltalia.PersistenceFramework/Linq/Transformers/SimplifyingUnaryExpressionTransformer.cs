/*
 * Simplifies the unary node types listed in supportedExpressionTypes. IsFalse becomes a comparison
 * with zero for numeric types or a Not otherwise, IsTrue and UnaryPlus are replaced by their
 * operand, and two nested nodes of the same negating operator cancel out. Transform only forwards
 * to the static TransformExpression, and any node that matches no case is returned unchanged.
 */
using System;
using System.Globalization;
using System.Linq.Expressions;

namespace Jaltalia.PersistenceFramework.Linq.Transformers
{
    /// <summary>
    /// Simplify double occurences of unary expressions into single items, or removes them all together.
    /// </summary>
    internal sealed class SimplifyingUnaryExpressionTransformer : Remotion.Linq.Parsing.ExpressionVisitors.Transformation.IExpressionTransformer<UnaryExpression>
    {
        private readonly static ExpressionType[] supportedExpressionTypes = new[]
        {
            ExpressionType.IsFalse,
            ExpressionType.IsTrue,
            ExpressionType.Negate,
            ExpressionType.NegateChecked,
            ExpressionType.Not,
            ExpressionType.OnesComplement,
            ExpressionType.UnaryPlus
        };

        internal static Expression TransformExpression(UnaryExpression expression)
        {
            switch (expression.NodeType)
            {
                case ExpressionType.IsFalse:
                    if (LinqQueryHelper.IsNumericType(expression.Type))
                    {
                        // ChangeType produces a zero of the node's own numeric type, e.g. 0L for
                        // long, because Expression.Constant takes its type from the boxed value.
                        var zero = Convert.ChangeType(0, expression.Type, CultureInfo.InvariantCulture);

                        return Expression.Equal(expression.Operand, Expression.Constant(zero));
                    }

                    // A non-numeric operand, such as a bool, turns IsFalse(x) into Not(x).
                    return Expression.Not(expression.Operand);
                case ExpressionType.IsTrue:
                case ExpressionType.UnaryPlus:
                    // Both are identities on the value, so the operand replaces the node.
                    return expression.Operand;
                case ExpressionType.Negate:
                case ExpressionType.NegateChecked:
                case ExpressionType.Not:
                case ExpressionType.OnesComplement:
                    UnaryExpression operand = expression.Operand as UnaryExpression;
                    // Only a direct repeat of the same operator cancels: Not(Not(x)) gives x and
                    // Not(Not(Not(x))) gives Not(x), while Negate over NegateChecked is kept.
                    if (operand != null && operand.NodeType == expression.NodeType)
                    {
                        return operand.Operand;
                    }

                    break;
            }

            return expression;
        }

        #region IExpressionTransformer<UnaryExpression> Members

        public ExpressionType[] SupportedExpressionTypes
        {
            get { return supportedExpressionTypes; }
        }

        public Expression Transform(UnaryExpression expression)
        {
            return TransformExpression(expression);
        }

        #endregion
    }
}
