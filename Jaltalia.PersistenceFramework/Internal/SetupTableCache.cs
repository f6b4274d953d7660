using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using Jaltalia.Collections.Generic;
using Jaltalia.Locking;

namespace Jaltalia.PersistenceFramework.Internal;

/// <summary>Contains the cached rows for a SetupTable</summary>
internal sealed class SetupTableCache<TData>(): JaltaliaKeyedCollection<EntityKey, RowManager<TData>>, ICache<EntityKey, RowManager<TData>>, ISetupCache
    where TData : class, new()
{
    private readonly RowListManager<TData> rowList = new();
    /// <summary>
    /// Null until first read; cleared by ClearItems and replaced wholesale by RefreshLockInfo, so
    /// readers always take a local copy first.
    /// </summary>
    private IDictionary<string, LockInfo>? lockInfoCache;

    private IDictionary<string, LockInfo> LockInfos
    {
        get
        {
            var lockInfos = lockInfoCache;
            if (lockInfos is null)
            {
                // Loads only locks whose type matches this table's identifier, keyed by lock id;
                // duplicate ids would make ToDictionary throw.
                var loadedLockInfos = DataCache.ListLocks(new ListLocksRequest { LockType = PersistenceInfo<TData>.TableInfo.Identifier }).ToDictionary(lockInfo => lockInfo.Key.LockId);
                // If another thread published a dictionary first, that one wins and the freshly
                // loaded one is discarded, so all callers share one instance.
                lockInfos = Interlocked.CompareExchange(ref lockInfoCache, loadedLockInfos, null) ?? loadedLockInfos;
            }

            return lockInfos;
        }
    }

    /// <summary>Gets the table rows from the context</summary>
    internal EntityListImplementation<TEntity, TData> InContext<TEntity>(DataContextBase context)
        where TEntity : class, IBusinessEntity<TData>
    {
        Check.Context(context);

        // Makes sure the setup table is fully loaded before handing out a context view of its
        // rows.
        TableCache<TData>.EnsureSetupLoaded();

        return rowList.InContext<TEntity>(context, new FloatingReferenceRoot(this));
    }

    /// <summary>
    /// Gets the next available auto-increase key, always increasing from the current highest value.
    /// </summary>
    internal long GetNextAutoIncKey()
        => rowList.GetNextAutoIncKey();

    /// <summary>
    /// When implemented in a derived class, extracts the key from the specified element.
    /// </summary>
    /// <returns>
    /// The key for the specified element.
    /// </returns>
    /// <param name="item">The element from which to extract the key.</param>
    protected sealed override EntityKey GetKeyForItem(RowManager<TData> item)
    {
        Check.Item(item);

        return item.Key;
    }

    /// <summary>Removes all elements from the <see cref="T:System.Collections.ObjectModel.KeyedCollection`2" />.</summary>
    protected sealed override void ClearItems()
    {
        // Dropping the lock cache forces the next LockInfos read to reload from the data cache.
        this.lockInfoCache = null;
        base.ClearItems();
        this.rowList.Clear();
    }

    /// <summary>Inserts an element into the <see cref="T:System.Collections.ObjectModel.Collection`1" /> at the specified index.</summary>
    /// <param name="index">The zero-based index at which <paramref name="item" /> should be inserted.</param>
    /// <param name="item">The object to insert. The value can be null for reference types.</param>
    /// <exception cref="T:System.ArgumentNullException"><paramref name="item" /> is null.</exception>
    protected sealed override void InsertItem(int index, RowManager<TData> item)
    {
        if (item is null)
        {
            throw ExceptionBuilder.ArgumentNull("rowManager");
        }

        base.InsertItem(index, item);
        // The keyed collection and rowList must stay in step; every insert, remove and replace
        // below updates both.
        this.rowList.Add(item);
    }

    /// <summary>Removes the element at the specified index of the <see cref="T:System.Collections.ObjectModel.Collection`1" />.</summary>
    /// <param name="index">The zero-based index of the element to remove.</param>
    protected sealed override void RemoveItem(int index)
    {
        var item = this[index];

        base.RemoveItem(index);

        this.rowList.Remove(item);
    }

    /// <summary>Replaces the element at the specified index.</summary>
    /// <param name="index">The zero-based index of the element to replace.</param>
    /// <param name="item">The new value for the element at the specified index. The value can be null for reference types.</param>
    /// <exception cref="T:System.ArgumentNullException"><paramref name="item" /> is null.</exception>
    protected sealed override void SetItem(int index, RowManager<TData> item)
    {
        if (item is null)
        {
            throw ExceptionBuilder.ArgumentNull("rowManager");
        }

        var oldItem = this[index];
        // Replacing an item with itself would otherwise remove it from rowList and add it again
        // for nothing.
        if (oldItem == item)
        {
            return;
        }

        base.SetItem(index, item);
        this.rowList.Remove(oldItem);
        this.rowList.Add(item);
    }

    /// <summary>
    /// Collects this table's row list plus the row lists of aggregated child tables that have
    /// metadata and are setup tables, so they refresh together.
    /// </summary>
    private void AddControllers(Action<IContextAwareController> add)
    {
        add(this.rowList);

        if (PersistenceInfo<TData>.AggregateChildInfo is { } children)
        {
            foreach (var child in children.Select(_ => _.ChildTable).Where(_ => _.HasMetaData && _.IsSetup).Cast<ITableCache>())
            {
                add(((ISetupCache)child.Cache).Rows);
            }
        }
    }

    void ICache.Refresh()
    {
        // An aggregated table never refreshes itself; the refresh is delegated to its root table,
        // which covers its children through AddControllers.
        if (PersistenceInfo<TData>.IsAggregated)
        {
            PersistenceInfo<TData>.AggregateRootInfo.RootTable.Cache.Refresh();
            return;
        }

        var refreshQuery = new RefreshQuery(new ListLocksRequest { LockType = TableCache<TData>.Instance.Identifier });
        AddControllers(controller => refreshQuery.Add(controller));
        refreshQuery.Execute();
    }

    IContextAwareController ISetupCache.Rows => this.rowList;
    void ISetupCache.AddControllers(IRefreshQuery query)
    {
        // Aggregated tables are added by their root, so adding them here would queue them twice.
        if (PersistenceInfo<TData>.IsAggregated)
        {
            return;
        }

        AddControllers(
            controller => query.Add(controller));
    }

    bool ICache<EntityKey, RowManager<TData>>.ChangeKey(RowManager<TData> item, EntityKey newKey)
    {
        // Returns false and leaves the key unchanged when the item is not held in this collection.
        var result = ContainsItem(item);
        if (result)
        {
            ChangeItemKey(item, newKey);
        }

        return result;
    }

    /// <summary>
    /// Setup rows are held whole for the table's lifetime, so there is nothing to collect.
    /// </summary>
    void ICache<EntityKey, RowManager<TData>>.CollectGarbage()
    {
    }

    System.Collections.IEnumerable ICache<EntityKey, RowManager<TData>>.GetOutdatedItems()
    {
        var result = new List<IContextAwareController>();

        // Either nothing or the whole set of controllers is returned, because a setup table
        // refreshes as one unit.
        if (this.rowList.IsOutdated)
        {
            AddControllers(controller => result.Add(controller));
        }

        return result;
    }

    RowManager<TData> ICache<EntityKey, RowManager<TData>>.GetOrAdd(EntityKey key, Func<EntityKey, RowManager<TData>> factory)
    {
        Check.Key(key);
        Check.Argument(factory, nameof(factory));

        RowManager<TData>? result;
        // The lookup dictionary may not exist yet for small collections, so fall back to a linear
        // scan by key.
        if (Dictionary is not null)
        {
            Dictionary.TryGetValue(key, out result);
        }
        else
        {
            result = null;
            foreach (var item in Items)
            {
                if (item.Key == key)
                {
                    result = item;
                    break;
                }
            }
        }

        if (result is not null)
        {
            return result;
        }

        // The factory result is added under its own key; Add throws if that key differs from the
        // requested one and already exists.
        Add(result = factory(key));
        return result;
    }

    void ICache<EntityKey, RowManager<TData>>.ItemCommitted(RowManager<TData> rowManager)
    {
        if (rowManager is not null)
        {
            // A detached row state marks the row as removed from the list's point of view.
            this.rowList.RowChanged(rowManager, rowManager.RowState != DataRowState.Detached);
        }
    }

    LockInfo ICache<EntityKey, RowManager<TData>>.GetLockInfo(LockKey lockKey)
    {
        if (LockInfos is { } lockInfos && lockKey is not null)
        {
            using (TableCache<TData>.Lock(SlimLockState.Read))
            {
                if (lockInfos.TryGetValue(lockKey.LockId, out var result))
                {
                    return result;
                }
            }
        }

        return LockInfo.Empty;
    }

    void ICache<EntityKey, RowManager<TData>>.LockReleased(LockKey lockKey)
    {
        // Reads the field directly so a release never triggers a load; if locks were never loaded
        // there is nothing to remove.
        if (lockInfoCache is { } lockInfos && lockKey is not null)
        {
            using (TableCache<TData>.Lock(SlimLockState.Write))
            {
                lockInfos.Remove(lockKey.LockId);
            }
        }
    }

    void ICache<EntityKey, RowManager<TData>>.RefreshLockInfo(IDictionary<LockKey, LockInfo>? lockInfos)
    {
        // A null argument resets the cache to null, so the next read reloads locks lazily.
        var lockInfoDictionary = lockInfos?.Values.Where(_ => _.Key.LockType == PersistenceInfo<TData>.TableInfo.Identifier).ToDictionary(info => info.Key.LockId);
        Interlocked.Exchange(ref this.lockInfoCache, lockInfoDictionary);
    }

    /// <summary>
    /// The keys are ignored: a setup table is always invalidated as a whole.
    /// </summary>
    IEnumerable<IContextAwareController> ICache<EntityKey, RowManager<TData>>.Invalidate(IList<EntityKey>? keys)
    {
        IList<IContextAwareController> result = new List<IContextAwareController>();

        AddControllers(result.Add);

        return result;
    }
}
