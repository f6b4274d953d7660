/*
 * Keeps one process-wide cache per row type TData, holding the rows already loaded (keyed by
 * primary key) and the index caches built over them. Static members resolve a lazily created
 * singleton, take its lock provider's read or write lock, and delegate to private Internal
 * methods. Those methods replay every add, commit, change or removal into both the row store and
 * each known index so the two stay in step. On creation the singleton registers with DataCache
 * and, for non-aggregated tables, subscribes a periodic callback that queues outdated rows and
 * indexes for refresh.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using Jaltalia.Collections.Generic;
using Jaltalia.Data.Interfaces;
using Jaltalia.Diagnostics;
using Jaltalia.Internal;
using Jaltalia.Locking;

namespace Jaltalia.PersistenceFramework.Internal;

/// <summary>Contains all rows of a table that are already loaded in the cache</summary>
[DebuggerDisplay("Count = {Count} - {Identifier}")]
internal sealed class TableCache<TData>(bool isSetup, ISlimLockProvider lockProvider): ITableCache
    where TData : class, new()
{
    /// <summary>
    /// Created on first use by CreateSingleton and shared by every thread.
    /// </summary>
    private static TableCache<TData>? singleton;
    /// <summary>
    /// Memoized result of EnsureSetupLoaded: null means not yet computed, and Clear sets it back to
    /// null.
    /// </summary>
    private static bool? setupLoaded;

    /// <summary>
    /// Index caches owned by this table, keyed by the definition they index; each row mutation is
    /// forwarded to all of them.
    /// </summary>
    private readonly Dictionary<KeyDefinition<TData>, IndexCache<TData>> knownIndexes = new();
    /// <summary>
    /// Compared by reference, so distinct KeyDefinition instances are all tracked and each gets
    /// DropCache when indexes are dropped.
    /// </summary>
    private readonly HashSet<KeyDefinition<TData>> knownKeyDefinitions = new(ReferenceComparer<KeyDefinition<TData>>.Default);
    /// <summary>
    /// Setup tables use SetupTableCache, which also keeps a row list and lock info; other tables
    /// use a plain keyed item cache.
    /// </summary>
    private readonly ICache<EntityKey, RowManager<TData>> cachedRows = isSetup ? new SetupTableCache<TData>() : new KeyedItemCache<EntityKey, RowManager<TData>>();
    private readonly ISlimLockProvider lockProvider = lockProvider;

    /// <summary>
    /// Several threads may reach CreateSingleton at once; that method settles the race.
    /// </summary>
    private static TableCache<TData> Singleton => singleton ?? CreateSingleton();

    private static TableCache<TData> CreateSingleton()
    {
        var isSetupLast = PersistenceInfo<TData>.IsSetup;
        var detectedLockProvider = PersistenceInfo<TData>.GetRootLockProvider();
        // Only a provider created here belongs to this method; a detected root provider is shared,
        // so it is never disposed here.
        ISlimLockProvider? lockProvider = null;
        if (detectedLockProvider is null)
        {
            lockProvider = SlimLockHelper.CreateDefaultLockProvider(PersistenceInfo<TData>.TableInfo.Identifier);
        }

        var newSingleton = new TableCache<TData>(isSetupLast, detectedLockProvider ?? lockProvider!);
        // Publishes atomically: a losing thread disposes only the default provider it created and
        // returns the winner, so registration and timer subscription happen once.
        if (Interlocked.CompareExchange(ref singleton, newSingleton, null) is not null)
        {
            lockProvider?.Dispose();
            return singleton;
        }

        DataCache.RegisterTable(newSingleton);

        // Aggregated tables get no timer of their own; they are refreshed through their root
        // table.
        if (PersistenceInfo<TData>.IsAggregated)
        {
            return singleton;
        }

        var interval = PersistenceInfo<TData>.RefreshInfo.Interval;
        // Clamps the interval, e.g. a configured value below PoolBoy.MinInterval is raised to
        // MinInterval.
        if (interval < PoolBoy.MinInterval)
        {
            interval = PoolBoy.MinInterval;
        }

        if(!PersistenceInfo<TData>.IsAggregated)
        {
            PoolBoy.Subscribe(() => newSingleton.RegisterForNextRefresh(), interval);
        }

        return singleton;
    }

    /// <summary>
    /// Timer callback: under a read lock it asks the row store and each index for outdated
    /// controllers and queues them with RefreshHelper.
    /// </summary>
    private void RegisterForNextRefresh()
    {
        if (PersistenceInfo<TData>.HasMetadata && !PersistenceInfo<TData>.IsAggregated)
        {
            using (Lock(SlimLockState.Read))
            {
                RefreshHelper.RegisterForNextRefresh(cachedRows.GetOutdatedItems().Cast<IContextAwareController>());
                foreach (var index in this.knownIndexes.Values)
                {
                    RefreshHelper.RegisterForNextRefresh(index.GetOutdatedItems());
                }
            }
        }
    }

    // caller allocates lock (write)
    private void InternalAdd(RowManager<TData> rowManager, EntityKey key)
    {
        // GetOrAdd returns the existing entry when the key is already cached; any other instance
        // coming back means a duplicate primary key, so it throws before any index is touched.
        if (this.cachedRows.GetOrAdd(key, _ => rowManager) != rowManager)
        {
            throw ExceptionBuilder.PrimaryKeyViolation<TData>(key);
        }

        // Lets the row store react to the new row; for setup tables this updates the row list
        // based on whether the row is detached.
        this.cachedRows.ItemCommitted(rowManager);

        var processedIndexes = new List<IndexCache<TData>>();
        // Snapshot via ToList, so indexes added to knownIndexes during the loop do not break
        // enumeration.
        var remainingIndexes = this.knownIndexes.Values.ToList();

        // After each pass knownIndexes is read again and only indexes not yet fed are kept, so an
        // index that appears while the row is being added still receives it, and none receives it
        // twice.
        while (remainingIndexes.Any())
        {
            foreach (var index in remainingIndexes)
            {
                index.Add(rowManager);
            }

            processedIndexes.Add(remainingIndexes);
            remainingIndexes = this.knownIndexes.Values.Except(processedIndexes).ToList();
        }
    }

    /// <summary>
    /// Passes a null member info, so indexes see the commit as a change not tied to one member.
    /// </summary>
    private void InternalCommitted(RowManager<TData> rowManager, TData oldData)
    {
        this.cachedRows.ItemCommitted(rowManager);

        foreach (var index in this.knownIndexes.Values)
        {
            index.RowChanged(rowManager, oldData, null);
        }
    }

    private IndexCache<TData> InternalGetCache(KeyDefinition<TData> keyDefinition)
    {
        if (!this.knownIndexes.TryGetValue(keyDefinition, out var result))
        {
            // A definition equal to the primary key but not flagged primary reuses the primary
            // key's own index cache and is not stored in knownIndexes.
            if (!keyDefinition.IsPrimary && keyDefinition == PersistenceInfo<TData>.PrimaryKey)
            {
                result = PersistenceInfo<TData>.PrimaryKey.IndexCache!;
            }
            else
            {
                this.knownIndexes.Add(keyDefinition, result = new IndexCache<TData>(keyDefinition));
            }
        }

        // Recorded on every call; the set ignores repeats.
        this.knownKeyDefinitions.Add(keyDefinition);
        return result;
    }

    // caller allocates lock (write)
    private void InternalRemove(RowManager<TData> rowManager)
    {
        // Removes from the row store first, then from each index, keeping both consistent.
        this.cachedRows.Remove(rowManager);

        foreach (var index in this.knownIndexes.Values)
        {
            index.Remove(rowManager);
        }
    }

    private void InternalRowChanged(RowManager<TData> rowManager, TData previousData, DataMemberInfoBase<TData>? memberInfo)
    {
        this.cachedRows.ItemCommitted(rowManager);

        foreach (var index in this.knownIndexes.Values)
        {
            index.RowChanged(rowManager, previousData, memberInfo);
        }
    }

    /// <summary>
    /// Merges database rows into the cache: new keys get a fresh RowManager through InternalAdd,
    /// existing ones receive the refreshed data, and rows without a derivable key are skipped and
    /// left out of the result.
    /// </summary>
    private IList<RowManager<TData>> InternalUpdate(ICollection<TData> rowsFromDb, IDictionary<LockKey, LockInfo>? lockInfos, bool assumeCacheConsistent)
    {
        JaltaliaLog<ITableCache>.Log.DebugFormat("{0} - UpdateCache for {1} rows", Identifier, rowsFromDb.Count);

        if (lockInfos is not null)
        {
            // Null lockInfos leaves the current lock info as it is; a non-null dictionary replaces
            // it.
            this.cachedRows.RefreshLockInfo(lockInfos);
        }

        var result = new List<RowManager<TData>>(rowsFromDb.Count);

        foreach (var rowFromDb in rowsFromDb)
        {
            var key = PersistenceInfo<TData>.PrimaryKey.GetKey(rowFromDb);
            if (key is null)
            {
                continue;
            }

            if (!this.cachedRows.TryGetItem(key, out var rowManager))
            {
                InternalAdd(rowManager = new RowManager<TData>(rowFromDb, key), key);
            }
            else
            {
                // no need call cachedRows.ItemCommitted(rowManager) in case of an item refreshed
                // because RowManager compares old and new data and send a  notification message
                // when notify a (business entity) row has been changed

                rowManager.RefreshedDataArrived(rowFromDb, assumeCacheConsistent);
            }

            // The result keeps input order, minus skipped rows.
            result.Add(rowManager);
        }

        return result;
    }

    internal static int Count
    {
        get
        {
            using (Lock(SlimLockState.Read))
            {
                return Singleton.cachedRows.Count;
            }
        }
    }

    internal static ITableCache Instance => Singleton;

    internal static ICache<EntityKey, RowManager<TData>> Rows => Singleton.cachedRows;

    internal static void Add(RowManager<TData> rowManager)
    {
        Check.RowManager(rowManager);

        var key = rowManager.Key;

        using (Lock(SlimLockState.Write))
        {
            Singleton.InternalAdd(rowManager, key);
        }
    }

    /// <summary>
    /// Called after RowManager have commited her differences to the committed row.
    /// </summary>
    internal static void CommittedDataChanged(RowManager<TData> rowManager, TData oldData)
    {
        using (Lock(SlimLockState.Write))
        {
            Singleton.InternalCommitted(rowManager, oldData);
        }
    }

    /// <summary>Ensures the metadata is Setup Loaded</summary>
    internal static bool EnsureSetupLoaded()
    {
        // Computed once: non-setup tables yield false without loading metadata, and Clear resets
        // the value so the next call recomputes it.
        setupLoaded ??= PersistenceInfo<TData>.IsSetup && PersistenceInfo<TData>.EnsureMetadataLoaded();

        return setupLoaded.Value;
    }

    internal static IndexCache<TData> GetCache(KeyDefinition<TData> keyDefinition)
    {
        Check.KeyDefinition(keyDefinition);

        using (Lock(SlimLockState.Write))
        {
            return Singleton.InternalGetCache(keyDefinition);
        }
    }

    /// <summary> 
    /// Gets the lock info or <see cref="LockInfo.Empty"/> if lok info unknown
    /// </summary>
    internal static LockInfo GetLockInfo(EntityKey? key) => Singleton.cachedRows.GetLockInfo(new LockKey(Singleton.Identifier, key is null ? string.Empty : key.ToString()!));

    /// <summary>
    /// Every static member locks through the singleton's provider, so the first lock also creates
    /// the singleton.
    /// </summary>
    internal static SlimLockHelper Lock(SlimLockState state)
    {
        return Singleton.lockProvider.Lock(state);
    }

    /// <summary>
    /// Gets the next available auto-increment key, always increasing from the current highest value.
    /// </summary>
    /// <exception cref="InvalidOperationException">Throws in case of the entity is not a SetupData anymore.</exception>
    internal static long GetNextAutoIncKey()
    {
        // Only setup tables keep an auto-increment counter; for others the cast yields null and an
        // InvalidOperationException is thrown.
        return (Singleton.cachedRows as SetupTableCache<TData>)?.GetNextAutoIncKey() ?? throw ExceptionBuilder.InvalidOperation(InternalErrors.SetupEntitiesOnly);
    }

    /// <summary>
    /// Looks up a row by key parts: cache first, then a database query unless all records are
    /// loaded, then the cache again. Returns null when no key can be built or the row is not found.
    /// </summary>
    internal static RowManager<TData>? LoadRow(object[] keyParts, ITenantInfo? tenantInfo, bool bypassCache)
    {
        var row = new TData();
        var key = PersistenceInfo<TData>.PrimaryKey.SetAndReviseKey(row, keyParts, tenantInfo);

        if (key is null)
        {
            return null;
        }

        var hasMetadata = PersistenceInfo<TData>.HasMetadata;

        if (hasMetadata && TryGet(key, out var rowManager))
        {
            return rowManager.CheckRefresh(bypassCache);
        }

        // When the cache holds every record, a cache miss means the row does not exist, so no
        // query is run.
        if (PersistenceInfo<TData>.HasAllRecords)
        {
            return null;
        }

        // Runs the primary-key query and stores its result; the lookup below finds the row only if
        // that result entered this cache.
        DataCache.ExecuteQuery(PersistenceInfo<TData>.PrimaryKey.CreateQuery(row, tenantInfo)).StoreQueryResult();

        if (!hasMetadata)
        {
            // When metadata was not available before the query, the key is built again from the
            // same parts before the second lookup.
            key = PersistenceInfo<TData>.PrimaryKey.SetAndReviseKey(row, keyParts, tenantInfo);
        }

        if (TryGet(key, out rowManager))
        {
            return rowManager;
        }

        return null;
    }

    internal static void Remove(RowManager<TData> rowManager)
    {
        using (Lock(SlimLockState.Write))
        {
            Singleton.InternalRemove(rowManager);
        }
    }

    internal static void RowChanged(RowManager<TData> rowManager, TData previousData, DataMemberInfoBase<TData>? memberInfo)
    {
        using (Lock(SlimLockState.Write))
        {
            Singleton.InternalRowChanged(rowManager, previousData, memberInfo);
        }
    }

    internal static bool TryGet(EntityKey key, [MaybeNullWhen(false)] out RowManager<TData> rowManager)
    {
        Check.Key(key);

        using (Lock(SlimLockState.Read))
        {
            if (Singleton.cachedRows.TryGetItem(key, out rowManager))
            {
                // A hit sets KeepAlive on the row manager before returning it.
                rowManager.KeepAlive = true;
                return true;
            }
        }

        return false;
    }

    internal static IList<RowManager<TData>> UpdateCache(ICollection<TData> rowsFromDb, IDictionary<LockKey, LockInfo>? lockInfos, bool assumeCacheConsistent)
    {
        return Singleton.InternalUpdate(rowsFromDb, lockInfos, assumeCacheConsistent);
    }

    public ICache Cache => cachedRows;

    public DatabaseDetails DatabaseInfo => PersistenceInfo<TData>.DatabaseInfo;

    public bool HasMetaData => PersistenceInfo<TData>.HasMetadata;

    public TableIdentifier Identifier => PersistenceInfo<TData>.TableInfo.Identifier;

    bool ITableCache.IsAggregated => PersistenceInfo<TData>.IsAggregated;

    bool ITableCache.IsMaster => PersistenceInfo<TData>.IsMaster;

    bool ITableCache.IsSetup => PersistenceInfo<TData>.IsSetup;

    bool ITableCache.IsTenantAware => PersistenceInfo<TData>.IsTenantAware;

    ISlimLockProvider ITableCache.LockProvider => this.lockProvider;

    /// <summary>
    /// With dropIndexes true, all index definitions are forgotten and their caches dropped;
    /// otherwise the indexes stay registered but empty.
    /// </summary>
    void ITableCache.Clear(bool dropIndexes)
    {
        using (Lock(SlimLockState.Write))
        {
            foreach (var index in this.knownIndexes.Values)
            {
                index.Clear();
            }

            if (dropIndexes)
            {
                foreach (var keyDefinition in this.knownKeyDefinitions)
                {
                    keyDefinition.DropCache();
                }
                this.knownKeyDefinitions.Clear();
                this.knownIndexes.Clear();
            }

            this.cachedRows.Clear();
            // Resets setup state and PersistenceInfo together, so the next EnsureSetupLoaded
            // reloads metadata.
            setupLoaded = null;
            PersistenceInfo<TData>.Reset();
            // Full fence, so these resets are not reordered past the end of the method.
            Thread.MemoryBarrier();
        }
    }

    IEnumerable<IContextAwareController> ITableCache.Invalidate()
    {
        // An empty cache returns no controllers without taking the read lock.
        if (Count <= 0)
        {
            return [];
        }

        using (Lock(SlimLockState.Read))
        {
            return this.cachedRows.Invalidate(null!);
        }
    }

    void ITableCache.CollectGarbage()
    {
        try
        {
            using (Lock(SlimLockState.Write))
            {
                this.cachedRows.CollectGarbage();
                foreach (var dataIndex in this.knownIndexes.Values)
                {
                    dataIndex.CollectGarbage();
                }
            }
        }
        catch (SynchronizationLockException)
        {
        }
    }

    void ITableCache.ContextUnexpectedDisposed(DataContext context)
    {
        using (Lock(SlimLockState.Upgradeable))
        {
            // Iterates a ToList snapshot; null entries are skipped.
            foreach (var rowManager in this.cachedRows.ToList())
            {
                rowManager?.ContextUnexpectedDisposed(context);
            }

            foreach (var dataIndex in this.knownIndexes.Values)
            {
                dataIndex?.ContextUnexpectedDisposed(context);
            }
        }
    }

    IRefreshSubquery ITableCache.CreateRefreshQuery()
    {
        // Setup tables get a subquery bound to the setup row store; other tables get a plain
        // refresh subquery.
        return PersistenceInfo<TData>.IsSetup ? new RefreshSetupSubquery<TData>((ISetupCache)cachedRows) : new RefreshSubquery<TData>();
    }

    void ITableCache.UpdateLockInfo(IDictionary<LockKey, LockInfo> lockInfos)
    {
        // Works on a snapshot of the cached rows; null entries are skipped.
        foreach (var rowManager in this.cachedRows.ToList())
        {
            rowManager?.UpdateLockInfo(lockInfos);
        }
    }

    IReconcileQuery ITableCache.CreateReconcileQuery()
    {
        return new ReconcileSubquery<TData>();
    }

    bool ITableCache.TryGetDisplayName([NotNullWhen(true)][MaybeNullWhen(false)] out string displayName, params string[] dbKeyValues)
    {
        displayName = string.Empty;
        // Null or empty key values give false, with displayName left empty.
        if (dbKeyValues.IsNullOrEmpty())
        {
            return false;
        }

        var keyDefinition = PersistenceInfo<TData>.PrimaryKey;
        try
        {
            // Zip pairs each key field with the value at the same position and drops the extras on
            // either side, e.g. a two-field key with three values uses only the first two.
            var key = keyDefinition.CreateKey(keyDefinition.Cast<IFieldInfo>()
                .Zip(dbKeyValues, (info, dbValue) => info.Parse(dbValue)).ToArray(), TenantManager.CurrentTenantInfo);

            return key is not null && TryGet(key, out var rowManager) && rowManager.TryGetDisplayName(out displayName);
        }
        catch (ArgumentException)
        {
            // A value that fails to parse or form a key gives false instead of throwing.
            return false;
        }
    }

    IEnumerable<string> ITableCache.GetColumnDisplayNames(IEnumerable<string> databaseFieldNames)
    {
        // The entity type is taken from the first cached row; with an empty cache the names are
        // returned unchanged.
        var entityType = this.cachedRows.FirstOrDefault()?.EntityType;
        if (entityType is null)
        {
            return databaseFieldNames;
        }

        var allFields = QueryHelper.GetHelper(entityType)
            .AllMembers.OfType<IDbFieldInfo>()
            .ToList();
        // Maps each database name to the display name of the field with that DbFieldName; a name
        // with no matching field is returned as it is.
        return databaseFieldNames.Select(databaseFieldName =>
            allFields.FirstOrDefault(field => field.DbFieldName == databaseFieldName)?.DisplayName ?? databaseFieldName);
    }
}
