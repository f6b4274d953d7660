/*
 * Decides which entity type a shared TData row belongs to, in two ways: in memory through Matches,
 * and in queries through expression trees. There are three kinds of discriminator. A
 * property-value kind compares one named property against a list of values. A predicate-only kind
 * has a delegate but no values, so its expressions are constants. A default kind matches every row
 * in memory, and its expressions are built as the negation of every other non-default
 * discriminator registered for TData. Each constructor registers the instance as the discriminator
 * for its TEntity, so the instance constructed last replaces any earlier one.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;

    /// <summary>
    /// Provides a foundation for building entity discriminators that may be custom written, or automatically
    /// generated during Attribute generation.
    /// </summary>
    /// <typeparam name="TEntity">The entity type for this discriminator.</typeparam>
    /// <typeparam name="TData">The underlying data object for this entity.</typeparam>
    public abstract class DiscriminatorBase<TEntity, TData> : IDiscriminator<TData>
        where TEntity : class, IBusinessEntity<TData>
        where TData : class, new()
    {
        private readonly Action<TData> init;
        private readonly Func<TData, bool> match;
        /// <summary>
        /// Holds a copy of the constructor's values as objects. It stays null for the default
        /// discriminator.
        /// </summary>
        private readonly IList<object> values;

        private DiscriminatorBase(
            Func<TData, bool> match,
            Action<TData> init,
            bool isDefault,
            string propertyName,
            IEnumerable values)
        {
            this.match = match;
            this.init = init;

            this.IsDefaultDiscriminator = isDefault;
            this.PropertyName = propertyName;

            if (values != null)
            {
                this.values = values.Cast<object>()
                    .ToList();
            }

            // The instance is published here, before any derived constructor body has run.
            EntityInfo<TEntity, TData>.Discriminator = this;
        }

        /// <summary>
        /// This is the property-value form. The match delegate, the property name and the values
        /// must each pass the argument checks before the chained constructor runs.
        /// </summary>
        internal DiscriminatorBase(
            Func<TData, bool> match,
            Action<TData> init,
            string propertyName,
            IEnumerable values)
            : this(
                Check.Argument(match, nameof(match)),
                init,
                false,
                Check.Argument(propertyName, nameof(propertyName)),
                Check.Argument(values, nameof(values)))
        {
        }

        /// <summary>
        /// This is the predicate-only form. With an empty values list, the expressions reduce to
        /// constant false and true. The match check runs only after the chained constructor has
        /// already registered the instance.
        /// </summary>
        internal DiscriminatorBase(Func<TData, bool> match, Action<TData> init)
            : this(match, init, false, null, Array.Empty<object>())
        {
            Check.Argument(match, nameof(match));
        }

        /// <summary>
        /// This is the default form. It has no match delegate, no property and no values.
        /// </summary>
        internal DiscriminatorBase(Action<TData> init)
            : this(null, init, true, null, null)
        {
        }

        public bool IsDefaultDiscriminator { get; }

        public string PropertyName { get; }

        public Expression GetMatchExpression(Expression entity)
        {
            if (this.IsDefaultDiscriminator)
            {
                // The result is the AND of every non-default discriminator's no-match expression.
                // For example, with A (Type = 1) and B (Type = 2 or 3), the result is Type != 1 &&
                // (Type != 2 && Type != 3). When there is no such discriminator, Aggregate has no
                // element and throws InvalidOperationException.
                return PersistenceInfo<TData>.EntityInfos
                    .Select(info => info.Discriminator)
                    .WhereNotNull()
                    .Where(discriminator => !discriminator.IsDefaultDiscriminator)
                    .Select(discriminator => discriminator.GetNoMatchExpression(entity))
                    .Aggregate(Expression.AndAlso);
            }

            // A predicate-only discriminator cannot be expressed in a query, so it matches nothing
            // there.
            if (this.PropertyName.IsNullOrEmpty() || this.values.IsNullOrEmpty())
            {
                return Expression.Constant(false);
            }

            // Throws ArgumentException if the entity expression's type has no property with this
            // name.
            var member = Expression.Property(entity, this.PropertyName);

            // The result is an OR of equality tests. For values 1 and 2, it becomes Prop == 1 ||
            // Prop == 2. Each constant takes its value's runtime type, which must suit the
            // property for Equal to build.
            return this.values.Select(value => Expression.Equal(member, Expression.Constant(value)))
                .Aggregate(Expression.OrElse);
        }

        public Expression GetNoMatchExpression(Expression entity)
        {
            if (this.IsDefaultDiscriminator)
            {
                // This is the OR of every other non-default discriminator's match expression,
                // which is the exact complement of the default match above.
                return PersistenceInfo<TData>.EntityInfos
                    .Select(info => info.Discriminator)
                    .WhereNotNull()
                    .Where(discriminator => !discriminator.IsDefaultDiscriminator)
                    .Select(discriminator => discriminator.GetMatchExpression(entity))
                    .Aggregate(Expression.OrElse);
            }

            if (this.PropertyName.IsNullOrEmpty() || this.values.IsNullOrEmpty())
            {
                return Expression.Constant(true);
            }

            var member = Expression.Property(entity, this.PropertyName);

            // This is the inverse of the match expression, built as an AND of inequalities. For
            // values 1 and 2, it becomes Prop != 1 && Prop != 2.
            return this.values.Select(value => Expression.NotEqual(member, Expression.Constant(value)))
                .Aggregate(Expression.AndAlso);
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the default discriminator matches every row. A
        /// discriminator without a delegate matches none.
        /// </summary>
        public bool Matches(TData data) => this.IsDefaultDiscriminator || this.match != null && this.match(data);

        /// <summary>
        /// Does nothing when no init delegate was given.
        /// </summary>
        public void SetDefault(TData data) => this.init?.Invoke(data);
    }
}
