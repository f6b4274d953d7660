/*
 * Keeps, per entity type, the controllers that decide read-only state: a fixed set of type-wide
 * controllers plus optional per-instance controllers keyed by weak references to entities. Queries
 * merge both groups with the type-wide controllers first, and registering, removing and looking up
 * instance controllers all take the same lock.
 */
namespace Jaltalia.Gui.Internal
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Threading;
    using Jaltalia;
    using Jaltalia.Internal;

    internal sealed class ReadOnlyControllerEntry
    {
        private readonly ICollection<IReadOnlyController> genericControllers;
        /// <summary>
        /// Stays null until the first registration or removal, so lookups for types that never had
        /// an instance controller skip the lock.
        /// </summary>
        private Dictionary<Jaltalia.Internal.WeakReference<IGuiEditable>, IList<ReadOnlyInstanceController>> instanceControllers;
        private readonly object syncRoot = new object();

        internal ReadOnlyControllerEntry(ICollection<IReadOnlyController> genericControllers)
        {
            this.genericControllers = genericControllers;
        }

        private Dictionary<Jaltalia.Internal.WeakReference<IGuiEditable>, IList<ReadOnlyInstanceController>> InstanceControllers =>
            LazyInitializer.EnsureInitialized(ref this.instanceControllers);

        /// <summary>
        /// The instance list is copied with ToList while the lock is held, so the returned sequence
        /// can be enumerated after the lock is released without seeing later registrations or
        /// removals.
        /// </summary>
        private IEnumerable<IReadOnlyController> GetAllControllers(IGuiEditable entity)
        {
            if (this.instanceControllers == null)
                return this.genericControllers;

            lock (this.syncRoot)
            {
                // Each lookup builds a new weak reference for the entity, so finding an existing
                // key depends on how that reference type compares its targets.
                return this.instanceControllers.TryGetValue(new Jaltalia.Internal.WeakReference<IGuiEditable>(entity), out var instanceControllers)
                    ? this.genericControllers.Concat(instanceControllers.ToList())
                    : this.genericControllers;
            }
        }

        /// <summary>
        /// Returns on the first controller that reports read-only, so later controllers are not
        /// asked.
        /// </summary>
        internal bool IsReadOnly(IGuiEditable entity)
        {
            foreach (var controller in GetAllControllers(entity))
            {
                if (controller.IsReadOnly(entity))
                    return true;
            }

            return false;
        }

        internal void AddReadOnlyProperties(IGuiEditable entity, ICollection<IMemberInfo> properties)
        {
            foreach (var controller in GetAllControllers(entity))
            {
                controller.AddReadOnlyProperties(entity, properties);
            }
        }

        public void RegisterInstanceController(IGuiEditable entity, IReadOnlyController controller)
        {
            lock (this.syncRoot)
            {
                var weakReference = new Jaltalia.Internal.WeakReference<IGuiEditable>(entity);
                // The first registration for an entity creates its list; registering the same
                // controller twice adds two entries.
                if (!this.InstanceControllers.TryGetValue(weakReference, out var list))
                {
                    list = new List<ReadOnlyInstanceController>();
                    this.InstanceControllers.Add(weakReference, list);
                }

                list.Add(new ReadOnlyInstanceController(entity, controller));
            }
        }

        public void UnregisterInstanceController(IGuiEditable entity, IReadOnlyController controller)
        {
            lock (this.syncRoot)
            {
                if (this.InstanceControllers.TryGetValue(new Jaltalia.Internal.WeakReference<IGuiEditable>(entity), out var map))
                {
                    map.RemoveWhere(item => item.IsMatch(entity, controller));
                }
            }
        }
    }
}
