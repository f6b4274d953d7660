/*
 * Simplifies binary logical and equality nodes in LINQ expression trees when one side is a bool or
 * bool? constant, folding them into the other operand, its negation, or a constant. Transform
 * picks the case. HandleConstant rewrites for a known true or false value, and HandleNull rewrites
 * for a null bool? constant. MakeBoolExpression and MakeNotExpression build operands typed bool,
 * folding constants where they can. Expressions with no boolean constant on either side, or of an
 * unlisted node type, come back unchanged.
 */
using Jaltalia.PersistenceFramework.Internal;
using Remotion.Linq.Parsing.ExpressionVisitors.Transformation;
using System;
using System.Globalization;
using System.Linq.Expressions;

namespace Jaltalia.PersistenceFramework.Linq.Transformers
{
    /// <summary>Transforms binary expressions with <see langword="bool"/>
    /// constants. This class can not be inherited.</summary>
    internal sealed class BooleanConstantExpressionTransformer :
            IExpressionTransformer<BinaryExpression>
    {
        /// <summary>
        /// Node types the transformer is registered for; Transform itself does not check the node
        /// type, and the switches in HandleConstant and HandleNull return the original expression
        /// for any other type.
        /// </summary>
        private static readonly ExpressionType[] supportedExpressionTypes = new[]
        {
                ExpressionType.And,
                ExpressionType.AndAlso,
                ExpressionType.Equal,
                ExpressionType.ExclusiveOr,
                ExpressionType.NotEqual,
                ExpressionType.Or,
                ExpressionType.OrElse
        };


        #region Private functions

        private static Expression HandleConstant(
                ConstantExpression constant,
                Expression operand,
                BinaryExpression originalExpression)
        {
            // The constant's value decides the shortcut: for example true && x becomes x, x ==
            // false becomes !x, false || x becomes x, and x != true becomes !x.
            var value = ToBoolean(constant.Value);
            return originalExpression.NodeType switch
            {
                ExpressionType.And or ExpressionType.AndAlso => value
                        ? MakeBoolExpression(operand)
                        : Expression.Constant(false),
                ExpressionType.Equal => value
                        ? MakeBoolExpression(operand)
                        : MakeNotExpression(operand),
                ExpressionType.ExclusiveOr or ExpressionType.NotEqual => value
                        ? MakeNotExpression(operand)
                        : MakeBoolExpression(operand),
                ExpressionType.Or or ExpressionType.OrElse => value
                        ? Expression.Constant(true)
                        : MakeBoolExpression(operand),
                _ => originalExpression,
            };
        }

        /// <summary>
        /// With a null bool? constant, And, AndAlso and ExclusiveOr yield a null of the original
        /// type, and Or and OrElse yield the other operand as is. Equality is expressed through
        /// operand OR NOT operand, which is true whenever the operand has a value, so NotEqual
        /// keeps that form and Equal negates it.
        /// </summary>
        private static Expression HandleNull(
                Expression operand,
                BinaryExpression originalExpression)
            => originalExpression.NodeType switch
            {
                ExpressionType.And
                or ExpressionType.AndAlso
                or ExpressionType.ExclusiveOr
                    => Expression.Constant(null, originalExpression.Type),
                ExpressionType.Or
                or ExpressionType.OrElse
                    => operand,
                ExpressionType.Equal
                    => Expression.Not(
                            Expression.OrElse(
                                    MakeBoolExpression(operand),
                                    MakeNotExpression(operand))),
                ExpressionType.NotEqual
                    => Expression.OrElse(
                            MakeBoolExpression(operand),
                            MakeNotExpression(operand)),
                _ => originalExpression,
            };

        /// <summary>
        /// Matches bool constants and non-null bool? constants; a null bool? constant fails here
        /// and is picked up by IsBoolNull instead.
        /// </summary>
        private static bool IsBoolConstant(Expression expression)
            => expression.NodeType == ExpressionType.Constant
            && (expression.Type == typeof(bool)
                || (expression.Type == typeof(bool?)
                    && ((ConstantExpression)expression).Value != null));

        private static bool IsBoolNull(Expression expression)
            => expression.NodeType == ExpressionType.Constant
            && expression.Type == typeof(bool?)
            && ((ConstantExpression)expression).Value == null;

        /// <summary>
        /// Returns the operand typed bool: bool operands pass through, non-null constants fold to a
        /// bool constant via ToBoolean, and anything else, such as a bool? member, is wrapped in a
        /// Convert to bool.
        /// </summary>
        private static Expression MakeBoolExpression(Expression operand)
        {
            if (operand.Type == typeof(bool))
            {
                return operand;
            }
            return (operand is ConstantExpression constant
                    && constant.Value != null)
                    ? Expression.Constant(ToBoolean(constant.Value))
                    : Expression.Convert(operand, typeof(bool));
        }

        private static Expression MakeNotExpression(Expression operand)
        {
            if (operand is not ConstantExpression constant)
            {
                // Not on a bool? operand keeps the bool? type, so the result goes through
                // MakeBoolExpression to end up typed bool.
                return MakeBoolExpression(Expression.Not(operand));
            }

            // Non-null constants are negated while the tree is built; a null constant has no
            // negation and is returned as it is.
            return constant.Value != null
                    ? Expression.Constant(!ToBoolean(constant.Value))
                    : operand;
        }

        private static bool ToBoolean(object value) =>
                Convert.ToBoolean(value, CultureInfo.InvariantCulture);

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
            // Known true/false constants are tried before null constants, and the left side before
            // the right, so with constants on both sides the left one is folded against the right
            // operand, which MakeBoolExpression then folds as well.
            if (IsBoolConstant(expression.Left))
            {
                // Evaluates special constant expressions like true and
                // false.
                return HandleConstant(
                        (ConstantExpression)expression.Left,
                        expression.Right,
                        expression);
            }
            if (IsBoolConstant(expression.Right))
            {
                // Evaluates special constant expressions like true and
                // false.
                return HandleConstant(
                        (ConstantExpression)expression.Right,
                        expression.Left,
                        expression);
            }
            if (IsBoolNull(expression.Left))
            {
                  // Evaluates special unique expressions for nulls.
                return HandleNull(expression.Right, expression);
            }
            if (IsBoolNull(expression.Right))
            {
                 // Evaluates special unique expressions for nulls.
                return HandleNull(expression.Left, expression);
            }
            return expression;
        }

        #endregion
    }
}
