/*
 * Copies properties from a TSource object onto a TTarget object through one delegate built once
 * for each closed type pair. The static field passes CreateAssignment to the inherited
 * CreateCopyAction, which gives it a target and source property pair to turn into an expression.
 * Each assignment is wrapped in a guard that is checked when the copy runs: it skips the property
 * when defaults are suppressed and the source value equals default, or when the property is in the
 * exclusion collection. ICopyHelper.Copy may throw for a pair with nothing in common, then casts
 * both objects and runs the delegate.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using System.Reflection;

    internal sealed class CopyHelperImplementation<TSource, TTarget> : PropertyCopyHelper<TSource, TTarget>, ICopyHelper
    {
        /// <summary>
        /// Because the class is generic, this field is built once for each TSource/TTarget pair,
        /// during type initialization, and is then shared by every call.
        /// </summary>
        private static readonly Action<TSource, TTarget, bool, ICollection<PropertyInfo>> copy =
            CreateCopyAction(CreateAssignment);

        private CopyHelperImplementation()
        {
        }

        void ICopyHelper.Copy(
            object source,
            object target,
            CopyPropertiesOptions options,
            ICollection<PropertyInfo> exclusions)
        {
            // The throw happens only when the built delegate is the inherited NothingToCopy value
            // and DoNotThrowIfNothingInCommon is not set.
            if (!options.HasFlag(CopyPropertiesOptions.DoNotThrowIfNothingInCommon) && copy == NothingToCopy)
            {
                throw ExceptionBuilder.InvalidOperation(
                    InternalErrors.NoCommonProperties,
                    typeof(TSource),
                    typeof(TTarget));
            }

            // Passing an object that is not a TSource or TTarget makes the cast throw. The
            // suppress flag becomes the runtime bool tested by each guard.
            copy(
                (TSource)source,
                (TTarget)target,
                options.HasFlag(CopyPropertiesOptions.IgnoreDefaultValuesFromSource),
                exclusions);
        }

        private static Expression CreateAssignment(
            ParameterExpression target,
            ParameterExpression source,
            ParameterExpression suppressDefaults,
            ParameterExpression exclusions,
            PropertyInfo targetMember,
            PropertyInfo sourceMember)
        {
            var setExpression = CreateAssignmentCore(target, source, targetMember, sourceMember);
            // A null core expression is returned as it is, so no guard is built around it.
            if (setExpression is null)
            {
                return setExpression;
            }

            try
            {
                // The guard runs the assignment only when neither condition holds. For example,
                // with the suppress flag set and an int source property holding 0, the assignment
                // is skipped. OrElse stops at a true first operand, so the exclusion lookup is
                // then skipped as well.
                return Expression.IfThen(
                    Expression.Not(
                        Expression.OrElse(
                            CreateSuppressDefaultCondition(source, suppressDefaults, sourceMember),
                            CreateExclusionCondition(exclusions, sourceMember))),
                    setExpression);
            }
            catch (InvalidOperationException ex) when (ex.TargetSite?.Name == "GetEqualityComparisonOperator")
            {
                // Some property types do not have an equality comparison operator.
                // As a fallback method, just skip the conditional block in this scenario.
                return setExpression;
            }
        }

        /// <summary>
        /// Expression.Equal throws InvalidOperationException for a type with no equality operator,
        /// which is the case the catch above handles. Because AndAlso short-circuits, the source
        /// property is read only when the suppress flag is true.
        /// </summary>
        private static Expression CreateSuppressDefaultCondition(
            ParameterExpression source,
            ParameterExpression suppressDefaults,
            PropertyInfo sourceMember)
            => Expression.AndAlso(
                suppressDefaults,
                Expression.Equal(Expression.Property(source, sourceMember), Expression.Default(sourceMember.PropertyType)));

        /// <summary>
        /// Calls Contains on the exclusion collection with this source PropertyInfo as a constant.
        /// A match therefore depends on the collection's own equality rules.
        /// </summary>
        private static Expression CreateExclusionCondition(
            ParameterExpression exclusions,
            PropertyInfo sourceMember)
            => Expression.Call(exclusions, HelperConstants.CollectionContains, Expression.Constant(sourceMember));
    }
}
