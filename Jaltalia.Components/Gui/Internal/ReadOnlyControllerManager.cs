namespace Jaltalia.Gui.Internal
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using Jaltalia;
    using Jaltalia.Collections.Concurrent;
    using Jaltalia.Internal;

    /// <summary>
    /// Manages readonly controller implementations.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class ReadOnlyControllerManager
    {
        private static readonly ICacheDictionary<RuntimeTypeHandle, ReadOnlyControllerEntry> controllers =
            new CacheDictionary<RuntimeTypeHandle, ReadOnlyControllerEntry>();

        private static ReadOnlyControllerEntry GetEntry(IGuiEditable entity)
        {
            // The entry is built once per runtime type and cached, so controller classes are
            // created only on first use of that type.
            return controllers.GetValue(entity.GetType().TypeHandle, GetEntryCore);
        }

        private static ReadOnlyControllerEntry GetEntryCore(RuntimeTypeHandle entityTypeHandle)
        {
            ICollection<IReadOnlyController> implementations = new List<IReadOnlyController>();
            var type = Type.GetTypeFromHandle(entityTypeHandle);
            // Finds every class implementing IReadOnlyController<T> for the exact runtime type of
            // the record.
            foreach (var implementationType in InterfaceImplementationInspector.Get(typeof(IReadOnlyController<>).MakeGenericType(type)).ImplementationTypes)
            {
                // Each found class needs a public parameterless constructor; one shared instance
                // serves all records of that type.
                implementations.Add((IReadOnlyController) Activator.CreateInstance(implementationType));
            }

            return new ReadOnlyControllerEntry(implementations);
        }

        internal static bool IsReadOnly(IGuiEditable entity)
        {
            // A type with no controller classes gets an empty entry and answers false here.
            return GetEntry(entity).IsReadOnly(entity);
        }

        internal static void AddReadOnlyProperties(IGuiEditable entity, ICollection<IMemberInfo> properties)
        {
            GetEntry(entity).AddReadOnlyProperties(entity, properties);
        }

        /// <summary>
        /// Registers an instance controller for the given entity.
        /// </summary>
        /// <remarks>
        /// Instance controllers do not override generic controllers but come in addition.
        /// The only exception is if the entity itself sets the IsReadOnly property (e.g. in the constructor) to true exposing read-only public data.
        /// Instance controllers do not monitor the managed entity, but the manager will maintain a weak reference to the controller.
        /// </remarks>
        /// <param name="entity">The entity to register for.</param>
        /// <param name="controller">The instance controller to register.</param>
        public static void RegisterInstanceController(IGuiEditable entity, IReadOnlyController controller)
        {
            if (entity == null)
                throw new ArgumentNullException(nameof(entity));

            // The entry is chosen by the record's runtime type, so unregistering must pass the
            // same record to reach the same entry.
            GetEntry(entity).RegisterInstanceController(entity, controller);
        }

        /// <summary>
        /// Unregisters an instance controller for the given entity.
        /// </summary>
        /// <remarks>
        /// This method is usually called within an implementation of the <see cref="IDisposable.Dispose"/> method.
        /// </remarks>
        /// <param name="entity">The entity to unregister for.</param>
        /// <param name="controller">The controller to unregister.</param>
        public static void UnregisterInstanceController(IGuiEditable entity, IReadOnlyController controller)
        {
            if (entity == null)
                throw new ArgumentNullException(nameof(entity));

            GetEntry(entity).UnregisterInstanceController(entity, controller);
        }
    }
}
