/*
 * Rewrites == and != between reference-typed operands before SQL translation. Value-typed
 * operands, including Nullable<T>, are left alone; a string compared with an empty string constant
 * is compared with null instead; a comparison involving an IBusinessEntity becomes an
 * Enumerable.Any check when the other side is a null constant and a primary key comparison
 * otherwise; other comparisons with a null constant fold to a boolean constant. Transform tests
 * these cases in that order and hands each to a Handle method, which share the static helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Jaltalia.PersistenceFramework.Internal;
using Remotion.Linq.Parsing.Structure.NodeTypeProviders;
using Remotion.Linq.Parsing.ExpressionVisitors.Transformation;

namespace Jaltalia.PersistenceFramework.Linq.Transformers
{
    internal sealed class PointerComparisonExpressionTransformer : IExpressionTransformer<BinaryExpression>
    {
        /// <summary>
        /// Only Equal and NotEqual are announced, so the switches below never see another node
        /// type.
        /// </summary>
        private readonly static ExpressionType[] supportedExpressionTypes = new[]
        {
            ExpressionType.Equal,
            ExpressionType.NotEqual
        };

        /// <summary>
        /// GetRegisterableMethodDefinition turns Any&lt;object&gt; back into its open generic
        /// definition, so MakeGenericMethod can later close it over the real element type.
        /// </summary>
        private readonly static MethodInfo enumerableAnyMethod = ExtractMethod<bool>(() => Enumerable.Any<object>(null));

        static MethodInfo ExtractMethod<T>(Expression<Func<T>> methodCall)
        {
            var method = ((MethodCallExpression)methodCall.Body).Method;
            return MethodInfoBasedNodeTypeRegistry.GetRegisterableMethodDefinition(method, true);
        }

        private static Expression ConvertToNullStringComparison(BinaryExpression expression, Expression operand)
        {
            // Keeps the original node type, lifting and operator method: name == "" becomes name
            // == null with a string-typed null.
            return Expression.MakeBinary(expression.NodeType, operand, Expression.Constant(null, typeof(string)), expression.IsLiftedToNull, expression.Method);
        }

        private static Expression ConvertToKeyComparison(Expression entity, BinaryExpression expression)
        {
            // The helper for the entity's type supplies the primary key fields, and both sides are
            // read through them, so the other side needs the same properties.
            IDataContextHelper helper = DataContextHelper.GetHelper(entity.Type);
            var keyComparison = from fieldInfo in helper.PrimaryKeyFields
                                let leftField = MakeFieldAccess(expression.Left, fieldInfo)
                                let rightField = MakeFieldAccess(expression.Right, fieldInfo)
                                select Expression.Equal(leftField, rightField);

            // Keys are joined by AndAlso, e.g. keys Id and Region give a.Id == b.Id && a.Region ==
            // b.Region; with no key fields, Aggregate without a seed throws.
            Expression comparison = keyComparison.Aggregate(Expression.AndAlso);

            switch (expression.NodeType)
            {
                case ExpressionType.Equal:
                    return comparison;
                case ExpressionType.NotEqual:
                    return Expression.Not(comparison);
                default:
                    throw ExceptionBuilder.SwitchClauseDefaultError(expression.NodeType);
            }
        }

        private static Expression MakeFieldAccess(Expression entityExpression, IFieldInfo fieldInfo)
        {
            ConstantExpression constant = entityExpression as ConstantExpression;
            if (constant != null)
            {
                // An entity held in a constant has its key read now, at translation time, and
                // embedded as a constant.
                IBusinessEntity entity = constant.Value as IBusinessEntity;
                if (entity != null)
                    return Expression.Constant(fieldInfo.GetValue(entity));
            }

            return Expression.Property(entityExpression, fieldInfo.MemberName);
        }

        private static Expression HandleClassComparisonExpression(BinaryExpression expression)
        {
            // A null left side folds to IsNull(right) XOR NotEqual: null == null is true, null !=
            // null false, null == x false; with a null right side, x == null is false and x !=
            // null true, for any x not a null constant.
            if (IsNullConstant(expression.Left))
                return Expression.Constant(IsNullConstant(expression.Right) ^ expression.NodeType == ExpressionType.NotEqual);
            if (IsNullConstant(expression.Right))
                return Expression.Constant(expression.NodeType == ExpressionType.NotEqual);

            return expression;
        }

        private static Expression HandleEntityComparisonExpression(Expression entity, Expression nullExpression, BinaryExpression originalExpression)
        {
            if (IsNullConstant(nullExpression))
            {
                try
                {
                    MemberExpression memberExpression = entity as MemberExpression;
                    if (memberExpression == null)
                    {
                        return HandleClassComparisonExpression(originalExpression);
                    }
                    // A single-valued reference is swapped for a property named after it with a
                    // Binding suffix on the owning entity; without one, the comparison is returned
                    // unchanged.
                    if (!typeof(IEnumerable).IsAssignableFrom(memberExpression.Type))
                    {
                        Type leftType = memberExpression.Expression.Type;
                        if (typeof(IBusinessEntity).IsAssignableFrom(leftType) && leftType.GetProperty(memberExpression.Member.Name + "Binding", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance) != null)
                        {
                            memberExpression = Expression.Property(memberExpression.Expression, memberExpression.Member.Name + "Binding");
                        }
                        else
                        {
                            return originalExpression;
                        }
                    }

                    // The element type closes Any: order.Lines == null becomes !order.Lines.Any(),
                    // and != becomes order.Lines.Any().
                    Type genericArgument = LinqQueryHelper.GetElementType(memberExpression.Type);
                    var call = Expression.Call(null, enumerableAnyMethod.MakeGenericMethod(genericArgument), memberExpression);

                    switch (originalExpression.NodeType)
                    {
                        case ExpressionType.Equal:
                            return Expression.Not(call);
                        default:
                            return call;
                    }
                }
                catch (Exception e)
                {
                    // Any failure here, e.g. a static member with no owning expression, is
                    // rethrown wrapped with CannotResolveExpression and the original expression.
                    throw e.WrapWithMessage(LinqErrors.CannotResolveExpression, originalExpression);
                }
            }
            else
            {
                // A non-null other side is compared key by key rather than by reference.
                return ConvertToKeyComparison(entity, originalExpression);
            }
        }

        private static Expression HandleStringComparisonExpression(BinaryExpression expression)
        {
            if (IsEmptyStringConstant(expression.Left))
                return ConvertToNullStringComparison(expression, expression.Right);
            if (IsEmptyStringConstant(expression.Right))
                return ConvertToNullStringComparison(expression, expression.Left);

            return expression;
        }

        private static bool IsEmptyStringConstant(Expression expression)
        {
            ConstantExpression constantExpression = expression as ConstantExpression;
            if (constantExpression != null)
            {
                string stringConstant = constantExpression.Value as string;
                // Only a non-null string constant can count as empty, so x == null is left as it
                // is.
                if (stringConstant != null)
                    return stringConstant.IsNullOrEmpty();
            }

            return false;
        }

        private static bool IsNullConstant(Expression expression)
        {
            ConstantExpression constantExpression = expression as ConstantExpression;

            return (constantExpression != null && constantExpression.Value == null);
        }

        #region IExpressionTransformer<BinaryExpression> Members

        public ExpressionType[] SupportedExpressionTypes
        {
            get { return supportedExpressionTypes; }
        }

        public Expression Transform(BinaryExpression expression)
        {
            Check.Argument(expression, nameof(expression));

            // The checks run in order, so a pair with a string on either side takes the string
            // path before any entity test.
            if (expression.Left.Type.IsValueType || expression.Right.Type.IsValueType)
                return expression;
            if (expression.Left.Type == typeof(string) || expression.Right.Type == typeof(string))
                return HandleStringComparisonExpression(expression);
            if (typeof(IBusinessEntity).IsAssignableFrom(expression.Left.Type))
                return HandleEntityComparisonExpression(expression.Left, expression.Right, expression);
            // Swapping the arguments makes the first parameter of HandleEntityComparisonExpression
            // always the entity side.
            if (typeof(IBusinessEntity).IsAssignableFrom(expression.Right.Type))
                return HandleEntityComparisonExpression(expression.Right, expression.Left, expression);

            return HandleClassComparisonExpression(expression);
        }

        #endregion
    }
}
