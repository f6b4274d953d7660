using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using Jaltalia.Data.Interfaces;
using Jaltalia.Diagnostics;
using Jaltalia.Locking;

namespace Jaltalia.PersistenceFramework.Internal
{
    /// <summary>
    /// Holds the rows of one table that match a filter (a key of a key definition, or all rows for
    /// setup tables), and the entity lists that show these rows in the data contexts.
    /// </summary>
    internal sealed class RowListManager<TData> : IRowListController<TData> where TData : class, new()
    {
        private readonly List<RowManager<TData>> rows = new List<RowManager<TData>>();
        private readonly EntityListCollection<TData> entityLists = new EntityListCollection<TData>();
        private readonly RowListFilter<TData> filter;
        private readonly IntervalTimer expiredInterval = new IntervalTimer(PersistenceInfo<TData>.RefreshInfo.Interval, start: true);
        private readonly HashSet<IReferenceInfo> mustRefresh = new HashSet<IReferenceInfo>();
        private long lastAutoIncKey;
        private bool isBulkLoading;

        /// <summary>The list of all rows of a (setup) table.</summary>
        internal RowListManager() : this(RowListFilter<TData>.Any, Array.Empty<RowManager<TData>>(), false) { }

        /// <summary>The list of one key, holding the given row if any.</summary>
        internal RowListManager(EntityKey key, KeyDefinition<TData> keyDefinition, RowManager<TData>? singleRow)
            : this(new RowListFilter<TData>(key, keyDefinition), singleRow is null ? Array.Empty<RowManager<TData>>() : new[] { singleRow }, false) { }

        /// <summary>
        /// Without rows, the cached rows matching the filter are taken. A list loaded in bulk is kept
        /// until <see cref="BulkLoadFinished"/>.
        /// </summary>
        internal RowListManager(RowListFilter<TData> filter, IEnumerable<RowManager<TData>>? rows, bool isBulkLoading)
        {
            this.filter = filter;
            this.isBulkLoading = isBulkLoading;
            this.rows.AddRange(rows ?? TableCache<TData>.Rows.Where(filter.Matches));
        }

        /// <summary>Ends the bulk load; from now on the list may be collected when no entity list uses it.</summary>
        internal void BulkLoadFinished() => isBulkLoading = false;

        public EntityKey Key => filter.Key;

        object[] Jaltalia.ComponentModel.IKeyedItemBase.Keys => Key?.Values;

        public int Count { get { lock (rows) return rows.Count; } }

        bool ICollection<RowManager<TData>>.IsReadOnly => false;

        public bool IsGarbage => !isBulkLoading && !entityLists.HasItems && expiredInterval.IsElapsed;

        public bool IsOutdated => expiredInterval.IsElapsed;

        public ITableCache TableCache => TableCache<TData>.Instance;

        public bool IsAlive => entityLists.HasItems;

        private List<RowManager<TData>> Snapshot() { lock (rows) return rows.ToList(); }

        private void OnRowListChanged(NotifyCollectionChangedAction action, RowManager<TData> row)
            => entityLists.RowListChanged(this, new NotifyCollectionChangedEventArgs(action, row));

        public void Add(RowManager<TData> item) => Add(item, false);

        /// <summary>Adds the row once; the entity lists hear of it when it is new, or always if asked.</summary>
        private void Add(RowManager<TData> item, bool notifyContained)
        {
            Check.RowManager(item);
            bool contained;
            lock (rows)
            {
                if (!(contained = rows.Contains(item)))
                    rows.Add(item);
            }

            if (!contained || notifyContained)
                OnRowListChanged(NotifyCollectionChangedAction.Add, item);
        }

        public bool Remove(RowManager<TData> item)
        {
            lock (rows)
                if (!rows.Remove(item))
                    return false;

            OnRowListChanged(NotifyCollectionChangedAction.Remove, item);
            return true;
        }

        public void Clear()
        {
            lock (rows)
                rows.Clear();
            entityLists.RowListChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public bool Contains(RowManager<TData> item) { lock (rows) return rows.Contains(item); }

        public void CopyTo(RowManager<TData>[] array, int arrayIndex) => Snapshot().CopyTo(array, arrayIndex);

        public IEnumerator<RowManager<TData>> GetEnumerator() => Snapshot().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>Removes an entity list that no longer shows this row list.</summary>
        internal void Remove(IBusinessEntityList<TData> entityList) => entityLists.Remove(entityList);

        /// <summary>Returns the entity list of this row list in the context, creating it on first use.</summary>
        internal EntityListImplementation<TEntity, TData> InContext<TEntity>(DataContextBase context, IReferenceRoot referenceRoot)
            where TEntity : class, IBusinessEntity<TData>
        {
            lock (entityLists)
            {
                if (!entityLists.TryGetItem<TEntity>(context, out var result))
                    entityLists.Add(result = new EntityListImplementation<TEntity, TData>(context, this, referenceRoot));
                return result;
            }
        }

        /// <summary>
        /// A changed row joins the list when it (still) matches the filter, and leaves it otherwise. The entity
        /// lists hear of every matching change, so a list that could not show the row before (e.g. a read-only
        /// list and a row not yet committed) shows it now.
        /// </summary>
        internal void RowChanged(RowManager<TData> rowManager, bool rowContained)
        {
            if (rowContained && rowManager.RowState != DataRowState.Detached && filter.Matches(rowManager))
                Add(rowManager, true);
            else
                Remove(rowManager);
        }

        /// <summary>Sets the key values of the filter on new data.</summary>
        internal void SetInitialValues(TData data) => filter.SetInitialValues(data);

        public bool IsMember(TData data) => filter.Matches(data);

        public bool IsAffectedBy(IMemberInfo memberInfo) => filter.Contains(memberInfo);

        /// <summary>Gets the next auto-increment key, above the highest key used and the last one handed out.</summary>
        internal long GetNextAutoIncKey()
        {
            lock (rows)
                return lastAutoIncKey = Math.Max(lastAutoIncKey, PersistenceInfo<TData>.GetMaxUsedAutoIncKey(rows)) + 1;
        }

        internal void ContextUnexpectedDisposed(DataContextBase context) => entityLists.ContextUnexpectedDisposed(context);

        public IEnumerable<IContextAwareController> Invalidate()
        {
            expiredInterval.Stop();
            return new IContextAwareController[] { this };
        }

        public bool Contains(IContextAwareController controller)
            => ReferenceEquals(controller, this) || (controller is RowManager<TData> row && Contains(row));

        public void AddReferencesForRefresh(IRefreshQuery query, bool onlyAggregated)
        {
            foreach (IContextAwareController row in Snapshot())
                row.AddReferencesForRefresh(query, onlyAggregated);
        }

        public void AppendQueryParameters(ICollection<QueryObjectsParameter> parameters) => filter.AppendQueryParameters(parameters);

        public void NotifyRefreshedDataArrived(ISet<IContextAwareController> controllers)
        {
            if (!controllers.Add(this))
                return;
            foreach (IContextAwareController row in Snapshot())
                row.NotifyRefreshedDataArrived(controllers);
        }

        public void BeginRefresh()
        {
            expiredInterval.Start();
            foreach (var row in Snapshot())
                row.BeginRefresh(this);
        }

        public ListLocksRequest CreateLockRequest() => new ListLocksRequest(null) { LockType = PersistenceInfo<TData>.TableInfo.Identifier };

        /// <summary>The rows end their refresh; rows not refreshed leave the cache (and so this list) when asked to.</summary>
        public void EndRefresh(bool removeIfNotRefreshed, IDictionary<LockKey, LockInfo> lockInfos)
        {
            expiredInterval.Start();
            foreach (IContextAwareController row in Snapshot())
                row.EndRefresh(removeIfNotRefreshed, lockInfos);
        }

        public void OnDataContextNotification(IDataContextAware entity, DataContextAction action)
        {
            if (action == DataContextAction.Disposed && entity is IBusinessEntityList<TData> entityList)
                entityLists.Remove(entityList);
        }

        public void RemoveFromCache()
        {
            if (!entityLists.HasItems)
                filter.RemoveFromCache(this);
        }

        public bool GetMustRefresh(IReferenceInfo referenceInfo) { lock (mustRefresh) return mustRefresh.Contains(referenceInfo); }

        public void SetMustRefresh(IReferenceInfo referenceInfo, bool value)
        {
            lock (mustRefresh)
                _ = value ? mustRefresh.Add(referenceInfo) : mustRefresh.Remove(referenceInfo);
        }

        public override string ToString() => TypeDisplayHelper.GetShortTypeNameWithParameters(GetType()) + "(" + filter.KeyString + ")";
    }
}
