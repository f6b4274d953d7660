/*
 * Removes integer casts around enum operands in comparisons, as the C# compiler emits them for
 * enum comparisons, so that the comparison is expressed on the enum type again. Transform spots a
 * Convert to int or int? on either side and routes to HandleLeftConversion, HandleRightConversion
 * or HandleBothConversions. These unwrap the enum operand and bring the other side to the same
 * enum type through MakeConversion. Whenever a cast operand is not an enum underneath, the enum
 * types differ or the other side is a null constant, the original expression is returned.
 */
using Jaltalia.PersistenceFramework.Internal;
using Remotion.Linq.Parsing.ExpressionVisitors.Transformation;
using System;
using System.Globalization;
using System.Linq.Expressions;

namespace Jaltalia.PersistenceFramework.Linq.Transformers
{
    /// <summary>Transforms binary expressions with
    /// <see cref="Enum"/> parameters. This class can not be inherited.
    /// </summary>
    internal sealed class EnumRecoveringExpressionTransformer :
            IExpressionTransformer<BinaryExpression>
    {
        /// <summary>
        /// Only comparisons are handled; arithmetic on converted enums is left alone.
        /// </summary>
        private static readonly ExpressionType[] supportedExpressionTypes = new[]
        {
                ExpressionType.Equal,
                ExpressionType.GreaterThan,
                ExpressionType.GreaterThanOrEqual,
                ExpressionType.LessThan,
                ExpressionType.LessThanOrEqual,
                ExpressionType.NotEqual
        };


        #region Private functions

        private static Expression HandleBothConversions(
                BinaryExpression expression)
        {
            // Both sides are Convert nodes here, so the casts to UnaryExpression hold; if only one
            // side is an enum underneath, the single-side handler treats the other Convert as an
            // ordinary value to convert.
            var leftPart = ((UnaryExpression)expression.Left).Operand;
            if (!leftPart.Type.IsEnumType())
            {
                return HandleRightConversion(expression);
            }

            var rightPart = ((UnaryExpression)expression.Right).Operand;
            if (!rightPart.Type.IsEnumType())
            {
                return HandleLeftConversion(expression);
            }

            // Two different enum types cannot be compared directly, so the casts stay.
            if (leftPart.Type != rightPart.Type)
            {
                return expression;
            }

            // Example: (int)a.Color == (int)b.Color becomes a.Color == b.Color.
            return Expression.MakeBinary(
                    expression.NodeType,
                    leftPart,
                    rightPart);
        }

        private static Expression HandleLeftConversion(
                BinaryExpression expression)
        {
            var leftPart = ((UnaryExpression)expression.Left).Operand;
            if (!leftPart.Type.IsEnumType())
            {
                return expression;
            }

            // The right side is brought to the enum type of the left operand; when it is a null
            // constant, MakeConversion yields null and the whole expression is kept.
            var conversion = MakeConversion(expression.Right, leftPart.Type);
            if (conversion == null)
            {
                return expression;
            }

            return Expression.MakeBinary(
                    expression.NodeType,
                    leftPart,
                    conversion);
        }

        private static Expression HandleRightConversion(
                BinaryExpression expression)
        {
            var rightPart = ((UnaryExpression)expression.Right).Operand;
            if (!rightPart.Type.IsEnumType())
            {
                return expression;
            }

            // Mirror of HandleLeftConversion with the enum on the right, e.g. 3 < (int)p.Level
            // becomes (Level)3 < p.Level.
            var conversion = MakeConversion(expression.Left, rightPart.Type);
            if (conversion == null)
            {
                return expression;
            }

            return Expression.MakeBinary(
                    expression.NodeType,
                    conversion,
                    rightPart);
        }

        private static bool IsIntConvertExpression(Expression expression)
        {
            if (expression.NodeType != ExpressionType.Convert)
            {
                return false;
            }
            // Only int and int? targets count, so enums cast to other integer types are not
            // recovered.
            return expression.Type == typeof(int)
                    || expression.Type == typeof(int?);
        }

        private static Expression MakeConversion(
                Expression expression,
                Type desiredType)
        {
            if (expression.NodeType != ExpressionType.Constant)
            {
                // Non-constant operands get a Convert to the enum type, e.g. (int)p.Status == x
                // becomes p.Status == (Status)x.
                return Expression.Convert(expression, desiredType);
            }

            var value = ((ConstantExpression)expression).Value;
            if (value == null)
            {
                  // use null directly instead of convert
                return null;
            }

            // A constant is turned into an enum constant: 2 opposite a Status? operand becomes a
            // constant holding (Status)2. Enum.ToObject receives the type from
            // GetNonNullableValueType, while the constant keeps desiredType, so a nullable target
            // still gets a constant of that nullable type.
            var integer = Convert.ToInt32(value, CultureInfo.InvariantCulture);
            return Expression.Constant(
                    Enum.ToObject(
                            desiredType.GetNonNullableValueType(),
                            integer),
                    desiredType);
        }

        #endregion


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
            var isLeftConversion = IsIntConvertExpression(
                    expression.Left);
            var isRightConversion = IsIntConvertExpression(
                  expression.Right);
            // The case of both sides converted is checked first; otherwise a single cast on either
            // side is unwrapped.
            if (isLeftConversion && isRightConversion)
            {
                return HandleBothConversions(expression);
            }
            if (isLeftConversion)
            {
                return HandleLeftConversion(expression);
            }
            if (isRightConversion)
            {
                return HandleRightConversion(expression);
            }
            return expression;
        }

        #endregion
    }
}
