/*
 * Keeps, for one index of the TData table, a cache of row lists keyed by index key, and keeps
 * those lists in step as rows are added, changed or removed. Row events report the affected index
 * keys. DoRowChanged forwards each event to the list already cached under that key and ignores
 * keys with no list, so only lists that were loaded are maintained. Loading and invalidation are
 * handed to LoadRowListsExecutor, which works on this same cache. Lookup by key and removal of a
 * list take the TableCache<TData> lock; the other members take no lock themselves.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using Jaltalia.Data.Interfaces;
using Jaltalia.Locking;

using static System.Diagnostics.DebuggerBrowsableState;

namespace Jaltalia.PersistenceFramework.Internal
{
    [DebuggerDisplay("Count = {Count}, key = {DebuggerKey}")]
    internal sealed class IndexCache<TData> where TData : class, new()
    {
        /// <summary>
        /// One row list per index key. GetOrAdd, the load executor and the row-change handlers all
        /// share this cache.
        /// </summary>
        private readonly ICache<EntityKey, RowListManager<TData>> cachedRowLists
            = new KeyedItemCache<EntityKey, RowListManager<TData>>();

        [DebuggerBrowsable(Never)] private readonly KeyDefinition<TData> keyDefinition;
        private readonly bool ignoreOutdated;

        internal IndexCache(KeyDefinition<TData> keyDefinition)
        {
            Check.KeyDefinition(keyDefinition);

            this.keyDefinition = keyDefinition;
            // Marks each member of the key as used by an index.
            foreach (var member in this.keyDefinition)
                member.IsUsedByIndex = true;
            this.IsPrimary = keyDefinition.IsPrimary;
            // Setup, aggregated and primary-key tables never report outdated lists; for them
            // GetOutdatedItems returns null rather than an empty list.
            this.ignoreOutdated = PersistenceInfo<TData>.IsSetup || PersistenceInfo<TData>.IsAggregated || IsPrimary;
        }

        internal int Count => cachedRowLists.Count;

        internal bool IsPrimary { get; }

        [DebuggerBrowsable(Never)] private object DebuggerKey => keyDefinition.DebuggerDisplay;

        /// <summary>
        /// A null key, or a key with no cached list, is ignored.
        /// </summary>
        private void DoRowChanged(RowManager<TData> rowManager, EntityKey key, bool rowContained)
        {
            if (!(key is null) && cachedRowLists.TryGetItem(key, out RowListManager<TData> item))
                item.RowChanged(rowManager, rowContained);
        }

        private RowListManager<TData> CreateListManager(EntityKey key)
        {
            // For a primary index whose row is already cached, the list wraps that single row.
            // Otherwise it is a filter-based list created with no rows (null).
            return keyDefinition.IsPrimary && TableCache<TData>.Rows.TryGetItem(key, out RowManager<TData> manager)
                ? new RowListManager<TData>(key, keyDefinition, manager)
                : new RowListManager<TData>(new RowListFilter<TData>(key, keyDefinition), null, false);
        }

        internal void Add(RowManager<TData> rowManager)
        {
            Check.RowManager(rowManager);

            // Unchanged and Added rows notify the list for a single key variant. Modified, Deleted
            // and Detached rows notify the lists for both variants, always with rowContained true.
            // Any other state throws.
            switch (rowManager.RowState)
            {
                case System.Data.DataRowState.Unchanged:
                    DoRowChanged(rowManager, rowManager.GetIndexKey(keyDefinition, true), true);
                    break;

                case System.Data.DataRowState.Added:
                    DoRowChanged(rowManager, rowManager.GetIndexKey(keyDefinition, false), true);
                    break;

                case System.Data.DataRowState.Detached:
                case System.Data.DataRowState.Deleted:
                case System.Data.DataRowState.Modified:

                    var old = rowManager.GetIndexKey(keyDefinition, false);
                    var @new = rowManager.GetIndexKey(keyDefinition, true);
                    DoRowChanged(rowManager, @new, true);
                    // When both variants give the same key, that list is notified only once.
                    if (old != @new)
                        DoRowChanged(rowManager, old, true);
                    break;

                default:
                    throw ExceptionBuilder.SwitchClauseDefaultError(rowManager.RowState);
            }
        }

        internal void Clear()
        {
            cachedRowLists.Clear();
        }

        internal void ContextUnexpectedDisposed(DataContextBase context)
        {
            // ToArray takes a copy first, so changes that the callbacks make to the cache do not
            // disturb this loop.
            foreach (var listManager in cachedRowLists.ToArray())
            {
                if (listManager != null)
                    listManager.ContextUnexpectedDisposed(context);
            }
        }

        internal void CollectGarbage()
        {
            cachedRowLists.CollectGarbage();
        }

        internal RowListManager<TData> GetOrAdd(EntityKey key)
        {
            return cachedRowLists.GetOrAdd(key, CreateListManager);
        }

        internal IEnumerable<IContextAwareController> GetOutdatedItems()
        {
            // ToList evaluates the filter now, so the caller gets the lists that were outdated at
            // the time of the call.
            return ignoreOutdated ? null : cachedRowLists.Where(list => list.IsOutdated).ToList();
        }

        internal IEnumerable<IContextAwareController> InvalidateRowList(IList<EntityKey> keys)
        {
            // Without metadata, nothing is invalidated and an empty sequence is returned.
            if (PersistenceInfo<TData>.HasMetadata)
            {
                var executor = new LoadRowListsExecutor<TData>(keys, false, false, null, null, keyDefinition,
                    cachedRowLists, false);
                return executor.Invalidate();
            }
            else
                return Array.Empty<IContextAwareController>();
        }

        internal RowListManager<TData> LoadRowList(EntityKey key, bool newList, bool mustRefresh,
            DataContextBase context)
        {
            // Runs the single key as a batch of one, without a root cache and without bulk
            // loading. FirstOrDefault returns that key's list.
            return LoadRowLists(new EntityKey[] { key }, newList, mustRefresh, context, null, false).FirstOrDefault();
        }

        internal IList<RowListManager<TData>> LoadRowLists(IList<EntityKey> keys, bool newList, bool mustRefresh,
            DataContextBase context, ITableCache rootCache, bool isBulkLoading)
        {
            var executor = new LoadRowListsExecutor<TData>(keys, newList, mustRefresh, context, rootCache, keyDefinition,
                cachedRowLists, isBulkLoading);
            return executor.Load();
        }

        internal void Remove(RowManager<TData> rowManager)
        {
            foreach (var list in cachedRowLists)
                list.Remove(rowManager);
        }

        internal bool Remove(RowListManager<TData> rowList)
        {
            using (TableCache<TData>.Lock(SlimLockState.Write))
            {
                return cachedRowLists.Remove(rowList);
            }
        }

        internal void RowChanged(RowManager<TData> rowManager, TData previousData, DataMemberInfoBase<TData> memberInfo)
        {
            // Changes to members that are not part of this index cannot move the row between
            // lists.
            if (!keyDefinition.Contains(memberInfo))
                return;

            var newAdded = rowManager.GetIndexKey(keyDefinition, true);
            var newCurrent = rowManager.GetIndexKey(keyDefinition, false);
            // previous is the index key that the old data gave. newCurrent and newAdded are the
            // row's two key variants after the change.
            var previous = keyDefinition.GetKey(previousData);

            var currentNotChanged = previous == newCurrent;
            var addedNotChanged = previous == newAdded;

            if (currentNotChanged && addedNotChanged)
                return;

            // Both variants moved: the old key's list is told the row left (false), and the lists
            // for the new keys are told it is present.
            if (!currentNotChanged && !addedNotChanged)
            {
                DoRowChanged(rowManager, previous, false);
                DoRowChanged(rowManager, newCurrent, true);

                if (newAdded != newCurrent)
                    DoRowChanged(rowManager, newAdded, true);

                return;
            }

            // Only the current variant moved. Example: previous K1, newCurrent K2, newAdded K1
            // notifies only the K2 list; the K1 list is not told. A null newCurrent falls back to
            // newAdded.
            if (!currentNotChanged && addedNotChanged)
            {
                if (newCurrent is null)
                    DoRowChanged(rowManager, newAdded, true);
                else
                    DoRowChanged(rowManager, newCurrent, true);

                return;
            }

            // Only the added variant moved, so only its list is notified.
            if (currentNotChanged && !addedNotChanged)
            {
                DoRowChanged(rowManager, newAdded, true);
            }
        }

        internal bool TryGetItem(EntityKey key, [NotNullWhen(true), MaybeNullWhen(false)] out RowListManager<TData> item)
        {
            Check.Key(key);

            // The caller's key is revised with the current tenant info, so the lookup uses the
            // revised key rather than the key as passed.
            key = keyDefinition.ReviseKey(key, TenantManager.CurrentTenantInfo);

            using (TableCache<TData>.Lock(SlimLockState.Read))
            {
                return cachedRowLists.TryGetItem(key, out item);
            }
        }
    }
}
