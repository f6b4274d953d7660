namespace Jaltalia.Gui
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using Jaltalia;
    using Jaltalia.Annotations;
    using Jaltalia.Gui.Internal;
    using Jaltalia.Internal;

    /// <summary>
    /// Provides a base class for readonly instance controllers.
    /// </summary>
    /// <typeparam name="TEntity">The type of the entity controlled.</typeparam>
    public abstract class ReadOnlyInstanceControllerBase<TEntity> : IReadOnlyController, IDisposable where TEntity : class, IGuiEditable
    {
        /// <summary>
        /// Gets the instance controlled by this controller.
        /// </summary>
        protected TEntity Instance { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReadOnlyInstanceControllerBase{TEntity}"/> class.
        /// </summary>
        /// <param name="instance">The instance to control.</param>
        /// <exception cref="ArgumentNullException"><paramref name="instance"/> is <c>null</c>.</exception>
        protected ReadOnlyInstanceControllerBase(TEntity instance)
        {
            if (instance == null)
                throw new ArgumentNullException(nameof(instance));

            this.Instance = instance;

            // Registration happens inside the constructor, so a derived class is active before its
            // own constructor body has run.
            ReadOnlyControllerManager.RegisterInstanceController(instance, this);
        }

        [SuppressMessage("Design", "CA1033:Interface methods should be callable by child types")]
        bool IReadOnlyController.IsReadOnly(IGuiEditable entity)
        {
            // The entity argument is ignored because this controller is bound to the one instance
            // given at construction.
            return this.IsReadOnly;
        }

        void IReadOnlyController.AddReadOnlyProperties(IGuiEditable entity, ICollection<IMemberInfo> properties)
        {
            this.AddReadOnlyProperties(properties);
        }

        /// <summary>
        /// Gets whether the instance is readonly.
        /// </summary>
        /// <remarks>
        /// The default implementation returns <c>False</c>.
        /// </remarks>
        protected virtual bool IsReadOnly => false;

        /// <summary>
        /// Adds the read-only properties to a collection.
        /// </summary>
        /// <param name="properties">A collection to add the members to.</param>
        [MayOmitBaseMethodCall]
        protected virtual void AddReadOnlyProperties(ICollection<IMemberInfo> properties)
        {
        }

        [SuppressMessage("Design", "CA1063:Implement IDisposable Correctly")]
        void IDisposable.Dispose()
        {
            // Dispose(true) unregisters; without calling Dispose the controller stays in the
            // record's list.
            GC.SuppressFinalize(this);
            this.Dispose(true);
        }

        /// <summary>
        /// Unregisters the controller from the controlled instance.
        /// </summary>
        /// <param name="disposing"><c>True</c> if called from <see cref="IDisposable.Dispose"/>.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Unregistering matches this exact record and controller pair, so other controllers of
            // the same record remain.
            if (disposing)
                ReadOnlyControllerManager.UnregisterInstanceController(this.Instance, this);
        }
    }
}
