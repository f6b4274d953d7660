namespace Jaltalia.Gui
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using Jaltalia;
    using Jaltalia.Annotations;
    using Jaltalia.Gui.Internal;
    using Jaltalia.Internal;

    /// <summary>
    /// Provides a base class for readonly controllers.
    /// </summary>
    /// <typeparam name="TEntity">The type of the entity controlled.</typeparam>
    public abstract class ReadOnlyControllerBase<TEntity> : IReadOnlyController<TEntity>
        where TEntity : class, IGuiEditable
    {
        /// <summary>
        /// The cast throws if a record of another type is passed; the manager only hands in records
        /// whose runtime type is the one this controller was found for.
        /// </summary>
        bool IReadOnlyController.IsReadOnly(IGuiEditable entity)
        {
            return this.IsReadOnly((TEntity) entity);
        }

        /// <summary>
        /// Controllers only add members; none can remove a member another source already marked
        /// read-only.
        /// </summary>
        void IReadOnlyController.AddReadOnlyProperties(IGuiEditable entity, ICollection<IMemberInfo> properties)
        {
            this.AddReadOnlyProperties((TEntity) entity, properties);
        }

        /// <summary>
        /// Gets whether the entity is readonly.
        /// </summary>
        /// <param name="entity">The entity to check.</param>
        /// <returns>The default implementation returns <c>False</c>.</returns>
        [SuppressMessage("Microsoft.Security", "CA2119:SealMethodsThatSatisfyPrivateInterfaces", Justification = "JDoe: Ist hier so gewünscht")]
        public virtual bool IsReadOnly(TEntity entity)
        {
            // Returning false means this controller never makes a whole record read-only unless
            // overridden.
            return false;
        }

        /// <summary>
        /// Adds the read-only properties to a collection.
        /// </summary>
        /// <param name="entity">The entity to check.</param>
        /// <param name="properties">A collection to add the members to.</param>
        [SuppressMessage("Microsoft.Security", "CA2119:SealMethodsThatSatisfyPrivateInterfaces", Justification = "JDoe: Ist hier so gewünscht")]
        [MayOmitBaseMethodCall]
        public virtual void AddReadOnlyProperties(TEntity entity, ICollection<IMemberInfo> properties)
        {
        }
    }
}
