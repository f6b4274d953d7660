using Jaltalia.PersistenceFramework.Internal;
using Remotion.Linq.Parsing.ExpressionVisitors.Transformation;
using Remotion.Linq.SqlBackend.SqlStatementModel.SqlSpecificExpressions;
using System;
using System.Linq.Expressions;

namespace Jaltalia.PersistenceFramework.Linq.Transformers
{
    /// <summary>Transforms unsupported binary expressions with Oracle
    /// semantics. This class can not be inherited.</summary>
    internal sealed class OraHardeningExpressionTransformer :
            IExpressionTransformer<BinaryExpression>
    {
        private static readonly ExpressionType[] supportedExpressionTypes = new[]
        {
                ExpressionType.And,
                ExpressionType.ExclusiveOr,
                ExpressionType.Modulo,
                ExpressionType.Or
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
        /// <returns>A transformed expression.</returns>
        /// <exception cref="NotSupportedException">if the underlying
        /// <see cref="Expression.NodeType"/> is not predicted.
        /// </exception>
        public Expression Transform(BinaryExpression expression)
        {
            // Bitwise operators on bool become logical ones; on other types (except numeric
            // modulo) they cannot be translated and throw.
            var type = expression.Type;
            switch (expression.NodeType)
            {
            case ExpressionType.And:
                if (type.IsBoolType())
                {
                    return Expression.AndAlso(
                            expression.Left,
                            expression.Right);
                }
                break;
            case ExpressionType.ExclusiveOr:
                // For bools, XOR is the same as inequality.
                if (type.IsBoolType())
                {
                    return Expression.NotEqual(
                            expression.Left,
                            expression.Right);
                }
                break;
            case ExpressionType.Modulo:
                // The % operator becomes the MOD function, for example a % 3 becomes MOD(a, 3).
                if (type.IsNumericType())
                {
                    return new SqlFunctionExpression(
                            type,
                            "MOD",
                            new[] { expression.Left, expression.Right });
                }
                break;
            case ExpressionType.Or:
                if (type.IsBoolType())
                {
                    return Expression.OrElse(
                            expression.Left,
                            expression.Right);
                }
                break;
            }

            // Every node type/type pair that is not handled above ends here and throws, so no
            // expression is ever returned unchanged.
            throw ThrowingMethodCallTransformer.NotSupported(
                    expression.Method?.DeclaringType,
                    expression.NodeType.ToString(),
                    expression);
        }

        #endregion
    }
}
