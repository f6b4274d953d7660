/*
 * Caches at most one item per data context, keyed by the context's integer identifier and held
 * only through weak references, so a cached item can be collected while its entry stays listed.
 * Every access to the keyed collection takes its SyncRoot lock. Enumeration and notifications work
 * on a snapshot list of live items, so item callbacks run outside that lock. While SlimLockMonitor
 * reports held locks, notifications are queued rather than delivered, and lookups drop entries
 * whose context has been disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Jaltalia.Collections;
using Jaltalia.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Jaltalia.Diagnostics;
using Jaltalia.PersistenceFramework.Diagnostics;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal sealed class ContextAwareCollection<TItem> : IContextAwareCache<TItem> where TItem : class, IDataContextAware
    {
        private readonly KeyedByContextCollection collection = new();
        /// <summary>
        /// Lets HasItems report true before the first Add, even though the collection is still
        /// empty.
        /// </summary>
        private bool freshConstructed = true;

        private List<TItem> ToList()
        {
            var list = new List<TItem>(collection.Count);

            lock (SyncRoot)
            {
                // OfType filters out entries whose weak target has been collected, since their
                // Item is null.
                list.AddRange(collection.Select(entry => entry.Item).OfType<TItem>());
            }

            return list;
        }

        public bool HasItems
        {
            get
            {
                lock (SyncRoot)
                {
                    // After the first Add this is true only if some entry still has a live target;
                    // dead entries are not pruned here, so a collection holding only collected
                    // items reports false.
                    return freshConstructed || collection.Any(entry => entry.IsAlive);
                }
            }
        }

        public TItem? this[DataContextBase context] => TryGetItem(context, out var item) ? item : default;

        public object SyncRoot => ((System.Collections.ICollection)collection).SyncRoot;

        public void Add(TItem item)
        {
            Check.Item(item);

            lock (SyncRoot)
            {
                // Removing by identifier first replaces any existing entry for the same context,
                // which keeps one item per context.
                _ = collection.Remove(item.Context.Identifier);
                collection.Add(new Entry(item));
                freshConstructed = false;
            }
        }

        public void NotifyContextAction(DataContextAction action, DataContext? changingContext)
        {
            // While SlimLockMonitor reports held locks, the same call is queued for later and
            // nothing is delivered now.
            if (SlimLockMonitor.HasLocks)
            {
                void deferred() => NotifyContextAction(action, changingContext);
                SlimLockMonitor.EnqueueAction(deferred);
                return;
            }

            var allItems = ToList();

            using (DataContext.NotificationLock())
            {
                allItems.ForEach(item => item.OnDataContextNotification(action, changingContext));
            }
        }

        public void Clear()
        {
            lock (SyncRoot)
            {
                collection.Clear();
            }
        }

        public void CommittedDataChanged(IDataContextAware? entity)
        {
            if (SlimLockMonitor.HasLocks)
            {
                void deferred() => CommittedDataChanged(entity);
                SlimLockMonitor.EnqueueAction(deferred);
                return;
            }

            var context = entity?.Context as DataContext;
            var allItems = ToList();

            using (DataContext.NotificationLock())
            {
                allItems.ForEach(item =>
                {
                    // The entity whose committed data changed is skipped, so only the other items
                    // are told; a null entity notifies every item with a null context.
                    if (item != entity)
                        item.OnDataContextNotification(DataContextAction.CommittedDataChanged, context);
                });
            }
        }

        public void ContextUnexpectedDisposed(DataContextBase context)
        {
            Check.Context(context);

            lock (SyncRoot)
            {
                _ = collection.Remove(context.Identifier);
            }
        }

        public void Remove(TItem item)
        {
            if (item == null)
                return;

            var context = item.Context;

            lock (SyncRoot)
            {
                // An item without a context cannot be found by identifier, so entries are scanned
                // for that same instance by reference.
                if (context == null)
                    collection.RemoveWhere(entry => entry.Item == item);
                else
                    _ = collection.Remove(context.Identifier);
            }
        }

        public bool TryGetItem(DataContextBase context, [MaybeNullWhen(false)][NotNullWhen(true)] out TItem item)
        {
            Check.Context(context);

            item = default;

            // If LockByIDTimeout.TryEnter does not obtain SyncRoot, the lookup reports no item
            // instead of blocking.
            if (!LockByIDTimeout.TryEnter(SyncRoot))
                return false;

            Entry? entry;

            try
            {
                if (!collection.TryGetItem(context.Identifier, out entry))
                    return false;
            }
            finally
            {
                Monitor.Exit(SyncRoot);
            }

            // Item is null here when the weak target was collected; the method then returns false
            // and leaves the entry in place.
            item = entry.Item;

            // An item whose context was disposed is removed from the cache and logged, and the
            // caller gets false as if nothing were cached.
            if (item is not null && item.IsContextDisposed)
            {
                if (!LockByIDTimeout.TryEnter(SyncRoot))
                    return false;

                try
                {
                    _ = collection.Remove(context.Identifier);
                }
                finally
                {
                    Monitor.Exit(SyncRoot);
                }

                JaltaliaLog<DataContext>.Log.ErrorFormat("Context released: {0}, expected Context: {1}", item.TraceString, context);

                item = default;
            }

            return item is not null;
        }

        public bool TryGetDisplayName([MaybeNullWhen(false)][NotNullWhen(true)] out string? displayName)
        {
            displayName = string.Empty;

            IBusinessEntity? entity;

            lock (SyncRoot)
            {
                // Takes the first live entry whose item is a business entity; non-entity items and
                // collected entries are skipped, and on false the out value stays the empty
                // string.
                entity = (from e in collection.Select(entry => entry.Item).OfType<IBusinessEntity>()
                          select e).FirstOrDefault();
            }

            if (entity is null)
                return false;

            displayName = entity.DisplayName;

            return true;
        }

        public IEnumerator<TItem> GetEnumerator() => ToList().GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => this.GetEnumerator();

        private sealed class KeyedByContextCollection : JaltaliaKeyedCollection<int, Entry>
        {
            internal KeyedByContextCollection() : base(null, 8) { }

            protected sealed override int GetKeyForItem(Entry entry) => entry.identifier;
        }

        private sealed class Entry : WeakReference
        {
            internal readonly int identifier;

            /// <summary>
            /// The key is read once at construction, so it survives collection of the weak target
            /// and the entry can still be removed by identifier.
            /// </summary>
            internal Entry(TItem item) : base(item)
                => identifier = item.Context.Identifier;

            internal TItem Item => (TItem)Target;
        }
    }
}
