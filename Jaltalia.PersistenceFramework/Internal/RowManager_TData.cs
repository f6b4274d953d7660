/*
 * Keeps one table row in up to three versions (committed, current and proposed) and hands out at
 * most one business entity per data context for it. Only one writable context at a time, held in
 * changingContext, may edit the row. BeginEdit claims the row by compare-exchange and clones the
 * current data into a proposal. EndEdit moves the proposal into current, and the commit
 * notifications move current into committed and report the change to TableCache. RowState is
 * derived from which versions are null or share an instance, and access checks, update-object
 * kinds and cache removal all switch on it. Refresh requests let one thread run the query while
 * others wait; arriving data is merged only into an unchanged row, and GetUpdateObject turns the
 * versions into an insert, update or delete description.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using Jaltalia.ComponentModel;
    using Jaltalia.Data.Interfaces;
    using Jaltalia.Diagnostics;

    [DebuggerDisplay("Row {Key} {TableId}")]
    public sealed class RowManager<TData> : RowManager, IRowManager, IContextAwareController, ICacheItem<EntityKey>, IKeyedItem<EntityKey>, IKeyedItemBase, IEquatable<RowManager<TData>> where TData : class, new()
    {
        /// <summary>
        /// Starts true. RefreshedDataArrived sets it true for a row that was awaiting a refresh. It
        /// sets it false when it merges new data with assumeCacheConsistent false, or when it skips
        /// new data.
        /// </summary>
        internal bool IsCacheConsistent { get; private set; } = true;

        /// <summary>
        /// Restarted on refresh and on commit, and stopped by Invalidate. Once it has elapsed the
        /// row is outdated unless Added, and it is garbage when it also has no entities, KeepAlive
        /// is off and the table is not a setup table.
        /// </summary>
        readonly IntervalTimer expiredInterval = new IntervalTimer(PersistenceInfo<TData>.RefreshInfo.Interval, start: true);
        /// <summary>
        /// The entity wrappers of this row, looked up per data context through TryGetItem. Its
        /// SyncRoot guards the steps that replace or clear the whole set.
        /// </summary>
        readonly IContextAwareCache<IBusinessEntity<TData>> entities = DataCache.CreateContextAwareCache<IBusinessEntity<TData>>();

        ITenantInfo tenantInfo;
        Type entityType;
        /// <summary>
        /// committedData is the version shared outside any editing context and is null for a row
        /// never committed. currentData is the version accepted in the changing context and is null
        /// once the row is deleted; it is the same instance as committedData while nothing changed.
        /// proposedData is a clone under edit and is null outside an edit.
        /// </summary>
        TData committedData, currentData, proposedData;
        /// <summary>
        /// The single writable context allowed to edit the row. TryLockLocalCore claims it by
        /// compare-exchange from null, and commit, rollback, release and dispose set it back to
        /// null.
        /// </summary>
        DataContext changingContext;
        /// <summary>
        /// Null means the lock state has not been worked out yet; GetLockInfoCore fills it on first
        /// read and ClearLockInfo can empty it again.
        /// </summary>
        Jaltalia.Locking.LockInfo lockInfo;
        /// <summary>
        /// Zero while no refresh runs; otherwise the managed thread id of the thread running the
        /// refresh query in CheckRefresh.
        /// </summary>
        int refreshRequested;
        /// <summary>
        /// Caches the comparison of proposed with current data; reset to null wherever either
        /// version may have changed.
        /// </summary>
        bool? currentEqualsProposed;
        /// <summary>
        /// Created on first write through the MustRefresh property, so a row that never needs one
        /// keeps no set.
        /// </summary>
        HashSet<IReferenceInfo> mustRefresh;

        /// <summary>
        /// The entity type must implement IBusinessEntity&lt;TData&gt;, derive from
        /// BusinessEntityBase and be concrete, because CreateInContext instantiates it through
        /// Activator.
        /// </summary>
        private RowManager(Type entityType, TData current)
        {
            Check.TypeIs<IBusinessEntity<TData>>(entityType);
            Check.TypeIs<BusinessEntityBase>(entityType);
            if (entityType.IsAbstract)
            {
                throw ExceptionBuilder.MissingConstructor(entityType);
            }

            this.entityType = entityType;
            this.currentData = current;
        }

        /// <summary>
        /// For rows loaded from the store: the loaded instance becomes both committed and current
        /// data, so the row starts Unchanged. KeepAlive protects it from garbage collection until
        /// the first SafeInContext call clears the flag.
        /// </summary>
        internal RowManager(TData dbData, EntityKey key)
          : this(PersistenceInfo<TData>.GetBusinessEntityType(dbData), dbData)
        {
            Check.Key(key);
            this.committedData = dbData;
            this.Key = key;
            this.KeepAlive = true;
            this.ResolveTenantInfo(dbData);
        }

        /// <summary>
        /// For new rows: the type returned by SetDiscriminator becomes the entity type, and
        /// committedData stays null, so the row is Added.
        /// </summary>
        private RowManager(IDataContextAware entity, TData initData, EntityKey initKey)
          : this(PersistenceInfo<TData>.SetDiscriminator(initData, entity.GetType()), initData)
        {
            this.Key = initKey;

            // Without a given key, a key drawn from a sequence is written into the data and then
            // read back as the row key.
            if (this.Key == null && PersistenceInfo<TData>.TrySetKeyFromSequence(this.currentData, this.entityType))
            {
                this.Key = PersistenceInfo<TData>.PrimaryKey.GetKey(this.currentData);
            }

            this.ResolveTenantInfo(initData);
            // A tenant-aware table without a tenant field takes the tenant of the creating
            // context.
            if (this.tenantInfo == null)
            {
                this.tenantInfo = entity.Context.TenantInfo;
            }
        }

        /// <summary>
        /// A tenant field in the data decides the tenant; tables that are not tenant-aware get the
        /// neutral tenant. Otherwise tenantInfo keeps its value, which may be null; SafeInContext
        /// then takes it from the aggregate root.
        /// </summary>
        private void ResolveTenantInfo(TData data)
        {
            var fi = PersistenceInfo<TData>.TenantField;
            if (fi != null)
            {
                this.tenantInfo = fi.GetTenantInfo(data);
                return;
            }

            if (PersistenceInfo<TData>.IsTenantAware == false)
            {
                this.tenantInfo = TenantManager.NeutralInfo;
            }
        }

        /// <summary>
        /// Creates the set on first use. The set also serves as the lock object in SetMustRefresh.
        /// </summary>
        private HashSet<IReferenceInfo> MustRefresh => LazyInitializer.EnsureInitialized(ref this.mustRefresh);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool CurrentEqualsProposed => this.currentEqualsProposed ?? (this.currentEqualsProposed = PersistenceInfo<TData>.AreEqual(this.proposedData, this.currentData)).Value;

        /// <summary>
        /// Without a context, the newest version available is returned. The changing context sees
        /// its own proposal or current data; every other context sees only committed data, which is
        /// null for a row never committed.
        /// </summary>
        internal TData this[DataContextBase context]
        {
            get
            {
                if (context == null)
                {
                    return this.proposedData ?? this.currentData ?? this.committedData;
                }

                return object.ReferenceEquals(context, this.changingContext) ? (this.proposedData ?? this.currentData) : this.committedData;
            }
        }

        internal bool KeepAlive { get; set; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public EntityKey Key { get; private set; }

        object[] IKeyedItemBase.Keys => this.Key?.Values;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public Jaltalia.Locking.LockInfo LockInfo
        {
            get => GetLockInfoCore();
            set => SetLockInfo(value, this.changingContext);
        }

        /// <summary>
        /// When nothing is cached, a row that is new or being edited gets a local lock built from
        /// the changing context. A committed, idle row gets Empty for aggregated tables, or else
        /// the lock TableCache holds for its key. Info from a disposed session becomes Empty. The
        /// compare-exchange stores the value only if the field is still null; if another thread
        /// stored first, its value is returned, so every caller sees one instance.
        /// </summary>
        internal Jaltalia.Locking.LockInfo GetLockInfoCore()
        {
            var temp = this.lockInfo;
            if (temp == null)
            {
                if (this.committedData == null || this.changingContext != null)
                {
                    temp = CreateLocalLockInfo();
                }
                else
                {
                    temp = PersistenceInfo<TData>.IsAggregated ? Jaltalia.Locking.LockInfo.Empty : TableCache<TData>.GetLockInfo(this.Key);
                }

                if (temp != null && DataContextTracer.WasContextDisposed(temp.SessionId))
                {
                    temp = Jaltalia.Locking.LockInfo.Empty;
                }

                temp = Interlocked.CompareExchange(ref this.lockInfo, temp, null) ?? temp;
            }

            return temp;
        }

        /// <summary>
        /// The order of the checks matters. Committed A, current A and no proposal gives Unchanged;
        /// an equal proposal A' keeps it Unchanged. An edited A' gives Modified, and so does A'
        /// after EndEdit because current is no longer the committed instance. A null current gives
        /// Deleted, a null committed gives Added, and all null gives Detached.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal DataRowState RowState
        {
            get
            {
                if (this.committedData == null && this.currentData == null && this.proposedData == null)
                {
                    return DataRowState.Detached;
                }

                if (this.currentData == null)
                {
                    return DataRowState.Deleted;
                }

                if (this.committedData == null)
                {
                    return DataRowState.Added;
                }

                // Unchanged needs the very same instance. A distinct but equal current version
                // reports Modified, which is why DoSilentEndEdit and DoUnDelete keep or restore
                // the committed instance when data is equal.
                if (ReferenceEquals(this.committedData, this.currentData) && (this.proposedData == null || this.CurrentEqualsProposed))
                {
                    return DataRowState.Unchanged;
                }

                return DataRowState.Modified;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static object TableId => PersistenceInfo<TData>.TableInfo.Identifier;
        /// <summary>
        /// Type of the first entity wrapper, or null while none exists, unlike the entityType
        /// field, which is set at construction.
        /// </summary>
        internal Type EntityType => this.entities.FirstOrDefault()?.GetType();

        public sealed override string ToString() => TypeDisplayHelper.GetShortTypeNameWithParameters(GetType()) + "(" + (Key ?? EntityKey.Unknown).ToString("|") + ")";

        /// <summary>
        /// Only the changing context can accept changes, and only for a changed row. The pending
        /// edit is merged silently between the PrepareCommit and CommitTemporary notifications to
        /// the entity.
        /// </summary>
        internal void AcceptChanges<TEntity>(BusinessEntity<TEntity, TData> entity) where TEntity : BusinessEntity<TEntity, TData>, new()
        {
            Check.Entity(entity);
            if (this.RowState is DataRowState.Unchanged || !object.ReferenceEquals(entity.Context, this.changingContext))
            {
                return;
            }

            ((IDataContextAware)entity).OnDataContextNotification(DataContextAction.PrepareCommit, this.changingContext);
            _ = DoSilentEndEdit();
            ((IDataContextAware)entity).OnDataContextNotification(DataContextAction.CommitTemporary, this.changingContext);
        }

        /// <summary>
        /// Only rows whose committed data still belongs to the refreshing row list start a refresh.
        /// </summary>
        internal void BeginRefresh(IRowListController<TData> rowListController)
        {
            if (rowListController.IsMember(committedData))
            {
                BeginRefresh();
            }
        }

        /// <summary>
        /// Rows never committed, and rows not yet due unless bypassCache is set, return at once.
        /// The thread that swaps its id into refreshRequested runs the query and clears the flag in
        /// finally. The same thread coming back in skips the query. Any other thread polls every 5
        /// ms and throws TimeoutException after 5000 ms. Returns this row for chaining.
        /// </summary>
        internal RowManager<TData> CheckRefresh(bool bypassCache)
        {
            if (this.committedData == null)
            {
                return this;
            }

            if (bypassCache == false && PersistenceInfo<TData>.MustRefresh(this) == false)
            {
                return this;
            }

            // The compare-exchange from 0 lets exactly one thread start the query; the id it
            // stores lets that thread recognise its own re-entry below.
            if (Interlocked.CompareExchange(ref this.refreshRequested, Environment.CurrentManagedThreadId, 0) == 0)
            {
                try
                {
                    // A delay applied only under unit tests, which widens the window in which
                    // other threads must wait.
                    if (EnvironmentHelper.IsUnitTestRunning && RefreshDelay.Value > 0)
                    {
                        Thread.Sleep(RefreshDelay.Value);
                    }

                    RefreshQuery.Execute((IContextAwareController)this);
                }
                finally
                {
                    this.refreshRequested = 0;
                }
            }
            else if (this.refreshRequested != Environment.CurrentManagedThreadId)
            {
                // Waiting ends when the running thread resets the flag to 0 in its finally block.
                var refreshTimeout = new IntervalTimer(5000, start: true);
                while (this.refreshRequested > 0)
                {
                    if (refreshTimeout.IsElapsed)
                    {
                        throw new TimeoutException(InternalErrors.RefreshTakesTooLong);
                    }

                    Thread.Sleep(5);
                }
            }

            return this;
        }

        /// <summary>
        /// When the disposed context was editing the row, its edits and lock info are dropped and
        /// the committed data is restored. A row never committed then has no data left and is
        /// removed from the cache, which has already cleared its entities. In every other case the
        /// entity cache handles the context.
        /// </summary>
        internal void ContextUnexpectedDisposed(DataContextBase context)
        {
            lock (this.entities.SyncRoot)
            {
                if (ReferenceEquals(context, this.changingContext))
                {
                    this.currentData = this.committedData;
                    this.proposedData = default;
                    this.changingContext = null;
                    this.lockInfo = null;
                    if (TryRemoveFromCache())
                    {
                        return;
                    }
                }
            }

            this.entities.ContextUnexpectedDisposed(context);
        }

        /// <summary>
        /// The cache's record of the lock is released when the lock has an owner or its session id
        /// matches the context's lock string. While a context still edits the row, entities are
        /// only told of the release; otherwise the cached lock info is set to null so the next read
        /// works it out again.
        /// </summary>
        private void ClearLockInfo(DataContext context)
        {
            var lockInfoTemp = this.lockInfo;
            if (lockInfoTemp?.Key != null)
            {
                if (lockInfoTemp.Owner != null || (context != null && context.GetLockString(false) == lockInfoTemp.SessionId))
                {
                    TableCache<TData>.Rows.LockReleased(lockInfoTemp.Key);
                }
            }

            if (this.changingContext != null)
            {
                this.entities.NotifyContextAction(DataContextAction.LockReleased, context);
            }
            else
            {
                SetLockInfo(null, context);
            }
        }

        /// <summary>
        /// A lock owned by the changing context, keyed by table identifier and row key text; a row
        /// without a key uses empty text.
        /// </summary>
        private Jaltalia.Locking.LockInfo CreateLocalLockInfo() => new(CreateLockKey(), this.changingContext);
        private Jaltalia.Locking.LockKey CreateLockKey() => new(PersistenceInfo<TData>.TableInfo.Identifier, Key?.ToString() ?? string.Empty);

        [DebuggerStepThrough]
        private TEntity CreateInContext<TEntity>(DataContextBase context, IAggregateRoot initRoot) where TEntity : class, IBusinessEntity<TData>
        {
            TEntity entity = (TEntity)Activator.CreateInstance(this.entityType);
            entity.Initialize(this, context, initRoot);

            this.entities.Add(entity);

            return entity;
        }

        /// <summary>
        /// The entity is created and initialized without a row, and Wire then attaches a new row,
        /// or a deleted row of the same key in the same context. The Created entry is added as a
        /// preparer of the entry that Wire returns, and that entry is committed.
        /// </summary>
        internal static TEntity CreateNewEntity<TEntity>(TData initData, DataContext context, IAggregateRoot initRoot)
          where TEntity : BusinessEntity<TEntity, TData>, IBusinessEntity<TData>, new()
        {
            PersistenceInfo<TData>.SetDiscriminator(initData, typeof(TEntity));
            TEntity entity = new();
            entity.Initialize(null, context, initRoot);

            ChangeLogEntry.Commit(Wire(entity, initData, PersistenceInfo<TData>.PrimaryKey.GetKey(initData)).AddPreparer(new EntityChangeLogEntry<TEntity, TData>(entity, ChangeAction.Created)));

            return entity;
        }

        /// <summary>
        /// A commit may bring an entity of another type, for example after its discriminator
        /// changed. Entities of the old type in other contexts are told they were deleted and
        /// dropped, and only the committing entity stays. A row without a type simply records the
        /// new one.
        /// </summary>
        private void ReviewEntityType(IBusinessEntity<TData> entity)
        {
            var newType = entity.GetType();
            if (this.entityType == newType)
            {
                return;
            }

            if (this.entityType == null)
            {
                this.entityType = newType;
                return;
            }

            lock (this.entities.SyncRoot)
            {
                this.entityType = newType;
                this.entities.Remove(entity);

                foreach (var e in this.entities)
                {
                    e.Deleted();
                }

                this.entities.Clear();
                this.entities.Add(entity);
            }
        }

        /// <summary>
        /// Returns true when the row no longer exists. A row with neither current nor committed
        /// data is removed first. Current data still shared with committed data is only reported to
        /// the cache. Otherwise current becomes committed. A deleted row then has null committed
        /// data and is removed. A first commit adds the row to TableCache, and later commits pass
        /// the previous committed data so index entries can move.
        /// </summary>
        private bool DoCommit(IBusinessEntity<TData> entity)
        {
            if (TryRemoveFromCache())
            {
                return true;
            }

            if (ReferenceEquals(this.committedData, this.currentData))
            {
                ReviewEntityType(entity);
                TableCache<TData>.CommittedDataChanged(this, this.currentData);
                return false;
            }

            // The exchange returns the previous committed data for the index update below, after
            // the new version is in place.
            var previousCommittedData = Interlocked.Exchange(ref this.committedData, this.currentData);

            if (TryRemoveFromCache())
            {
                return true;
            }

            ReviewEntityType(entity);

            if (previousCommittedData == null)
            {
                TableCache<TData>.Add(this);
            }
            else
            {
                TableCache<TData>.CommittedDataChanged(this, previousCommittedData);
            }

            return false;
        }

        /// <summary>
        /// A disposed context ignores the delete. The change log entry keeps the proposal from
        /// before the delete so a rollback can restore it. References are deleted first. A row
        /// never committed leaves the cache entirely; a committed row stays in it as Deleted, and
        /// the cache, the context and the entity's listeners are told. Any exception rolls the
        /// entry back and is rethrown.
        /// </summary>
        internal void DoDelete<TEntity>(BusinessEntity<TEntity, TData> entity) where TEntity : BusinessEntity<TEntity, TData>, new()
        {
            if (entity.IsContextDisposed)
            {
                return;
            }

            ChangeLogEntry cle = new EntityChangeLogEntry<TEntity, TData>(entity, this.proposedData, ChangeAction.Deleted);
            try
            {
                entity.DeleteReferences();
                // The proposal keeps the last data of the deleted row for undelete and for a
                // pseudo-delete update. Shared committed data is cloned, so the proposal is never
                // the committed instance.
                this.proposedData ??= ReferenceEquals(this.committedData, this.currentData) ? PersistenceInfo<TData>.Clone(this.currentData) : this.currentData;
                this.currentEqualsProposed = null;
                this.currentData = null;

                if (this.committedData == null)
                {
                    RemoveFromCache();
                }
                else
                {
                    TableCache<TData>.RowChanged(this, this.proposedData, null);
                    cle.Context.Deleted(entity);
                    entity.FireWasDeleted();
                }

                ChangeLogEntry.Commit(cle);
            }
            catch (Exception)
            {
                cle.RollBack();
                throw;
            }
        }

        /// <summary>
        /// Works only on a deleted row that still holds its saved proposal.
        /// </summary>
        internal void DoUnDelete()
        {
            if (this.currentData != null || this.proposedData == null)
            {
                return;
            }

            // Equal data brings back the committed instance itself, so the row can read Unchanged
            // again; different data is cloned so the proposal stays separate.
            this.currentData = PersistenceInfo<TData>.AreEqual(this.committedData, this.proposedData) ? this.committedData : PersistenceInfo<TData>.Clone(this.proposedData);
            this.currentEqualsProposed = null;
            // A row never committed was removed from the cache by DoDelete and is added again; a
            // committed row only reports its change.
            if (this.committedData == null)
            {
                TableCache<TData>.Add(this);
            }
            else
            {
                TableCache<TData>.RowChanged(this, default, null);
            }

            // The changing context's entity rejoins that context.
            if (this.changingContext != null && this.entities.TryGetItem(this.changingContext, out var entity))
            {
                this.changingContext.Add(entity);
            }
        }

        /// <summary>
        /// Merges the proposal into current data without events or a change log entry. It returns
        /// true only when the data really changed; an equal proposal is dropped, so current data
        /// keeps its instance and the row can stay Unchanged.
        /// </summary>
        private bool DoSilentEndEdit()
        {
            if (this.currentData == null || this.proposedData == null)
            {
                return false;
            }

            if (PersistenceInfo<TData>.AreEqual(this.currentData, this.proposedData))
            {
                this.proposedData = default;
                return false;
            }

            this.currentData = this.proposedData;
            this.proposedData = default;
            return true;
        }

        /// <summary>
        /// Turns the access check into an exception, or null when access is allowed. An
        /// inaccessible Added row is being created by another context, and a Detached or Deleted
        /// row reports a deleted row. An incompatible tenant reports the entity as not found, so
        /// rows of another tenant look absent. A missing tenant gives an internal error instead.
        /// </summary>
        private Exception GetAccessException<TEntity>(DataContextBase context) where TEntity : class, IBusinessEntity<TData>
        {
            switch (GetAccessCompatibility(context))
            {
                case TenantCompatibility.UnaccessibleEntity:
                    switch (this.RowState)
                    {
                        case DataRowState.Added:
                            return ExceptionBuilder.ContextSwitchNotAllowed<TEntity>(Key);
                        case DataRowState.Detached:
                        case DataRowState.Deleted:
                            return ExceptionBuilder.DeletedRowInaccessible<TEntity>(Key);
                        default:
                            throw ExceptionBuilder.SwitchClauseDefaultError(this.RowState);
                    }

                case TenantCompatibility.IncompatibleTenant:
                    return this.tenantInfo == null ? ExceptionBuilder.InvalidOperation(InternalErrors.TenantSystemInternalError) : ExceptionBuilder.EntityNotFound<TEntity>(Key);
            }

            return null;
        }

        /// <summary>
        /// A null key definition gives null. A committed key comes from committed data. Otherwise a
        /// deleted row gives null, and the key comes from the proposal or current data.
        /// </summary>
        internal EntityKey GetIndexKey(KeyDefinition<TData> keyDefinition, bool committed)
        {
            if (keyDefinition == null)
            {
                return null;
            }

            if (committed)
            {
                return keyDefinition.GetKey(this.committedData);
            }

            return this.currentData == null ? null : keyDefinition.GetKey(this.proposedData ?? this.currentData);
        }

        /// <summary>
        /// The tenant check comes first. An Added row is hidden from other contexts while its
        /// creating context holds it. A Detached row is hidden from all contexts. A Deleted row is
        /// hidden only from the context that deleted it, because other contexts still see its
        /// committed data.
        /// </summary>
        private TenantCompatibility GetAccessCompatibility(DataContextBase context)
        {
            var tenantCompatibility = context.GetTenantCompatibility(this.tenantInfo);
            if (tenantCompatibility != TenantCompatibility.IncompatibleTenant)
            {
                switch (this.RowState)
                {
                    case DataRowState.Added:
                        if (this.changingContext != null && !ReferenceEquals(context, this.changingContext))
                        {
                            return TenantCompatibility.UnaccessibleEntity;
                        }

                        break;

                    case DataRowState.Detached:
                        return TenantCompatibility.UnaccessibleEntity;

                    case DataRowState.Deleted:
                        if (ReferenceEquals(context, this.changingContext))
                        {
                            return TenantCompatibility.UnaccessibleEntity;
                        }

                        break;
                }
            }

            return tenantCompatibility;
        }

        /// <summary>
        /// The key can change only before the first commit. A null key takes the row out of the
        /// cache. A free key is written into the data and the cache entry is re-keyed under the
        /// write lock. A key held by a deleted row in the same context moves this row's data into
        /// that row. Any other owner of the key raises a primary key violation.
        /// </summary>
        private void InternalSetKey(EntityKey newKey)
        {
            if (this.Key == newKey)
            {
                return;
            }

            if (this.committedData != null)
            {
                throw ExceptionBuilder.ReadOnlyFieldException(InternalErrors.ReadOnlyFieldPrimaryKey, nameof(Key));
            }

            this.currentEqualsProposed = null;

            if (newKey == null)
            {
                TableCache<TData>.Remove(this);
                PersistenceInfo<TData>.PrimaryKey.SetKey(this.proposedData ?? this.currentData, newKey);
                this.Key = null;
                return;
            }

            if (TableCache<TData>.TryGet(newKey, out var other) == false)
            {
                using (TableCache<TData>.Lock(SlimLockState.Write))
                {
                    PersistenceInfo<TData>.PrimaryKey.SetKey(this.proposedData ?? this.currentData, newKey);

                    // A row without a key, or one whose cache entry cannot be re-keyed, needs a
                    // fresh add to the cache.
                    var requiresAdd = this.Key == null || !TableCache<TData>.Rows.ChangeKey(this, newKey);
                    this.Key = newKey;
                    if (requiresAdd)
                    {
                        TableCache<TData>.Add(this);
                    }
                }

                return;
            }

            // Reuse is allowed only when the same context deleted the other row, which is how
            // deleting and re-creating a key within one edit works.
            if (ReferenceEquals(other.changingContext, this.changingContext) == false || other.RowState != DataRowState.Deleted)
            {
                throw ExceptionBuilder.PrimaryKeyViolation<TData>(newKey);
            }

            // The data is saved before this row is emptied, because the other row takes it over.
            var tempData = this.currentData;
            var tempProposed = this.proposedData;

            if (this.Key != null)
            {
                TableCache<TData>.Remove(this);
            }

            // Emptying every version makes this row Detached.
            this.currentData = this.proposedData = this.committedData = default;
            this.Key = null;

            // The other row gets this row's data and the entity of the changing context, and is
            // rebound to it.
            other.Reanimate(tempData, tempProposed, this.entities[this.changingContext]);

            this.entities.Clear();
            this.changingContext = null;
        }

        /// <summary>
        /// Read-only without a context, for a read-only context, while another context edits the
        /// row, or when the access compatibility value is below 2.
        /// </summary>
        internal bool IsContextReadOnly(DataContextBase context) => context == null || context.IsReadOnly || (this.changingContext != null && object.ReferenceEquals(this.changingContext, context) == false) || (int)GetAccessCompatibility(context) < 2;

        /// <summary>
        /// True only for the writable context that currently owns the row.
        /// </summary>
        internal bool IsContextLocked(DataContextBase context) => context != null && !context.IsReadOnly && ReferenceEquals(this.changingContext, context);

        /// <summary>
        /// Committed data is checked first. Otherwise only the editing context's newer version
        /// counts, and only when it is a different instance from committed data, which was already
        /// checked.
        /// </summary>
        internal bool Matches(KeyDefinition<TData> keyDefinition, TData keyData, bool ignoreCase)
        {
            if (this.committedData != null && keyDefinition.Matches(this.committedData, keyData, ignoreCase))
            {
                return true;
            }

            if (this.changingContext == null)
            {
                return false;
            }

            var currentVersion = this.proposedData ?? this.currentData;
            return currentVersion != this.committedData && keyDefinition.Matches(currentVersion, keyData, ignoreCase);
        }

        /// <summary>
        /// The editing context reads the key from its own version. Other contexts use committed
        /// data, or EntityKey.Unknown for a row never committed.
        /// </summary>
        internal EntityKey GetKey(KeyDefinition<TData> keyDefinition, DataContextBase context)
        {
            if (this.changingContext != null && ReferenceEquals(context, this.changingContext))
            {
                return keyDefinition.GetKey(this.proposedData ?? this.currentData);
            }

            return this.committedData == null ? EntityKey.Unknown : keyDefinition.GetKey(this.committedData);
        }

        /// <summary>
        /// Handles notifications from the changing context. The context is read before any case
        /// resets changingContext, so ClearLockInfo still gets the editing context. Rollback,
        /// CommitFinal and CommitTemporary leave the switch when the row survives, and the entities
        /// are then told the committed data changed. Disposed, ReleaseLocks and the listed no-op
        /// actions return first.
        /// </summary>
        private void OnDataContextNotification(DataContextAction action, IBusinessEntity<TData> entity)
        {
            var context = this.changingContext ?? entity.Context as DataContext;
            switch (action)
            {
                case DataContextAction.PrepareRollback:
                    DoUnDelete();
                    return;

                // A disposed editing context loses its edits; the row falls back to committed data
                // and drops that context's entity.
                case DataContextAction.Disposed:
                    this.proposedData = default;
                    this.currentData = this.committedData;
                    // The write lock on TableCache keeps the ownership reset, the entity removal
                    // and any cache removal together.
                    using (TableCache<TData>.Lock(SlimLockState.Write))
                    {
                        this.changingContext = null;
                        this.entities.Remove(entity);
                        if (TryRemoveFromCache() == false)
                        {
                            ClearLockInfo(context);
                        }
                    }

                    return;

                case DataContextAction.ReleaseLocks:
                    using (TableCache<TData>.Lock(SlimLockState.Write))
                    {
                        // Only the owning context's proposal is dropped; current data keeps any
                        // edits already accepted.
                        if (ReferenceEquals(context, this.changingContext))
                        {
                            this.proposedData = default;
                        }

                        this.changingContext = null;
                        if (TryRemoveFromCache() == false)
                        {
                            ClearLockInfo(context);
                        }
                    }

                    return;

                case DataContextAction.Rollback:
                    this.proposedData = default;
                    this.currentData = this.committedData;
                    if (TryRemoveFromCache())
                    {
                        return;
                    }

                    break;

                // Ends the edit for good: ownership is released before the commit, and lock info
                // is cleared after it unless the row vanished.
                case DataContextAction.CommitFinal:
                    this.expiredInterval.Start();
                    using (TableCache<TData>.Lock(SlimLockState.Write))
                    {
                        this.changingContext = null;
                        if (DoCommit(entity))
                        {
                            return;
                        }

                        ClearLockInfo(context);
                    }

                    // The expiry is started again after the commit, so it counts from the commit's
                    // end.
                    this.expiredInterval.Start();
                    break;

                // Commits without giving up the changing context, so editing can go on.
                case DataContextAction.CommitTemporary:
                    this.expiredInterval.Start();
                    if (DoCommit(entity))
                    {
                        return;
                    }

                    this.expiredInterval.Start();
                    break;

                case DataContextAction.ChangingContextChanged:
                case DataContextAction.PrepareCommit:
                case DataContextAction.LockAcquired:
                case DataContextAction.LockReleased:
                case DataContextAction.SavePointRollback:
                    return;

                default:
                    throw ExceptionBuilder.SwitchClauseDefaultError(action);
            }

            this.entities.CommittedDataChanged(entity);
        }

        /// <summary>
        /// Installs the data and rebinds the given entity to this row in the changing context.
        /// </summary>
        private void Reanimate(TData current, TData proposed, IBusinessEntity<TData> entity)
        {
            this.Reanimate(current, proposed);
            entity.Initialize(this, this.changingContext, null);

            this.entities.Add(entity);
        }

        /// <summary>
        /// The incoming data may carry another key, so this row's key is written into both versions
        /// before they replace the current ones.
        /// </summary>
        private void Reanimate(TData current, TData proposed)
        {
            PersistenceInfo<TData>.PrimaryKey.SetKey(current, this.Key);
            if (proposed != null)
            {
                PersistenceInfo<TData>.PrimaryKey.SetKey(proposed, this.Key);
            }

            this.currentData = current;
            this.proposedData = proposed;
            this.currentEqualsProposed = null;

            // The entity the changing context held for the deleted row leaves the context;
            // InternalSetKey and Wire bring in the entity that goes on.
            var entity = this.entities[this.changingContext];
            if (entity != null)
            {
                _ = this.changingContext.Remove(entity);
            }
        }

        /// <summary>
        /// Reads the key from the newest version and moves the row only when it differs; returns
        /// whether it moved.
        /// </summary>
        internal bool RecalculateKey()
        {
            var newKey = PersistenceInfo<TData>.PrimaryKey.GetKey(this.proposedData ?? this.currentData);
            if (this.Key == newKey)
            {
                return false;
            }

            InternalSetKey(newKey);
            return true;
        }

        /// <summary>
        /// Stored data is merged into this row. New data replaces committed data only when the row
        /// is Unchanged, the data differs, and the row is not outdated by the last-change check. An
        /// equal open proposal is replaced by a clone of the new data, so the edit starts from it.
        /// </summary>
        internal void RefreshedDataArrived(TData data, bool assumeCacheConsistent)
        {
            // A row that was awaiting this refresh counts as consistent again; it also leaves the
            // pending set.
            this.IsCacheConsistent |= RefreshPending.Contains(this);
            _ = RefreshPending.Remove(this);
            this.expiredInterval.Start();

            if (this.committedData != null && this.RowState is DataRowState.Unchanged && !PersistenceInfo<TData>.AreEqual(data, this.committedData) && !IsPoolBoyRefreshedDataOutdated(data))
            {
                this.IsCacheConsistent &= assumeCacheConsistent;

                var originalData = this.committedData;
                if (this.currentData == null)
                {
                    this.committedData = data;
                }
                else if (PersistenceInfo<TData>.AreEqual(this.currentData, this.committedData))
                {
                    if (this.proposedData != null && this.CurrentEqualsProposed)
                    {
                        this.proposedData = PersistenceInfo<TData>.Clone(data);
                    }

                    this.currentData = this.committedData = data;
                }
                else
                {
                    this.IsCacheConsistent = false;
                    return;
                }

                TableCache<TData>.CommittedDataChanged(this, originalData);
                this.entities.CommittedDataChanged(null);
            }

            // For transactional tables, new data that may not match the cache is passed on through
            // the references. The shared set is cleared before and after, so each controller is
            // visited once per pass.
            if (assumeCacheConsistent == false && FrameworkConfig.Cache.AutoRefreshTransactionalData && PersistenceInfo<TData>.IsTransactional)
            {
                var notifiedCache = NotifiedRefreshedDataArrived;
                notifiedCache.Clear();
                try
                {
                    ((IContextAwareController)this).NotifyRefreshedDataArrived(notifiedCache);
                }
                finally
                {
                    notifiedCache.Clear();
                }
            }

            // An open proposal that differs from both current and new data is passed with them to
            // CompareAndExchangeValues, so the edit can take on the new values.
            if (this.currentData != null && this.proposedData != null && this.CurrentEqualsProposed == false && !PersistenceInfo<TData>.AreEqual(this.proposedData, data))
            {
                PersistenceInfo<TData>.CompareAndExchangeValues(this.proposedData, data, this.currentData);
            }
        }

        /// <summary>
        /// The first data member of the last-change type, looked up once per TData; null when the
        /// table has none, which turns the check below off.
        /// </summary>
        private static readonly Lazy<Properties<TData>.LastChangeDateTimeMemberInfo> lastChangeDateMember = new(() => PersistenceInfo<TData>.DataMembers.OfType<Properties<TData>.LastChangeDateTimeMemberInfo>().FirstOrDefault());

        /// <summary>
        /// During a RefreshHelper.IsPoolBoyRefresh refresh, data whose last-change value is not
        /// later than the committed one is treated as stale and skipped.
        /// </summary>
        private bool IsPoolBoyRefreshedDataOutdated(TData data) => RefreshHelper.IsPoolBoyRefresh && lastChangeDateMember.Value != null && lastChangeDateMember.Value.GetMemberValue(data) <= lastChangeDateMember.Value.GetMemberValue(this.committedData);

        /// <summary>
        /// Takes the row out of TableCache, tells every entity it was deleted and clears all
        /// versions, so the row becomes Detached.
        /// </summary>
        internal void RemoveFromCache()
        {
            TableCache<TData>.Remove(this);
            lock (this.entities.SyncRoot)
            {
                foreach (var entity in this.entities)
                {
                    entity.Deleted();
                }

                this.entities.Clear();
            }

            this.proposedData = this.committedData = this.currentData = default;
        }

        /// <summary>
        /// Called after a member value changed. The equality cache is reset for every member.
        /// Members without an index need nothing more. A key member may move the row, and a row
        /// left Detached by a move to another row stops here. The cache then gets a copy of the
        /// newest data holding the previous value, so it can find the old index entries.
        /// </summary>
        internal void RowChanged(DataMemberInfoBase<TData> memberInfo, object previousFieldValue)
        {
            this.currentEqualsProposed = null;
            if (memberInfo.IsUsedByIndex == false)
            {
                return;
            }

            var keyChange = PersistenceInfo<TData>.PrimaryKey.Contains(memberInfo) && RecalculateKey();
            if (keyChange && this.RowState == DataRowState.Detached)
            {
                return;
            }

            // Example: Name changed from "a" to "b"; the copy holds "a", so the old "a" entry can
            // be replaced by the "b" entry of the live data.
            var data = PersistenceInfo<TData>.Clone(this.proposedData ?? this.currentData);
            memberInfo.SetDbValue(data, previousFieldValue);
            TableCache<TData>.RowChanged(this, data, memberInfo);

            // The entity of the changing context is told its primary key changed.
            if (keyChange)
            {
                ((IBusinessEntity)entities[changingContext]).PrimaryKeyChanged();
            }
        }

        /// <summary>
        /// Expected failures are returned as exceptions rather than thrown; a missing aggregate
        /// root is thrown. The tenant comes from the aggregate root when unknown, then access and
        /// type are checked. The context's entity is reused or created under the lock, and a live
        /// entity is added to the context. KeepAlive is cleared in finally, so the first access
        /// ends the protection from loading.
        /// </summary>
        internal Exception SafeInContext<TEntity>(DataContextBase context, IAggregateRoot initRoot, out TEntity result, IReferenceRoot referenceRoot = null) where TEntity : class, IBusinessEntity<TData>
        {
            try
            {
                result = null;

                if (this.tenantInfo == null)
                {
                    if (initRoot != null)
                    {
                        this.tenantInfo = ((IRowManagerControlled)initRoot).Controller.TenantInfo;
                    }
                    else
                    {
                        ThrowNoAggregateRoot();
                    }
                }

                Exception ae = GetAccessException<TEntity>(context);
                if (ae != null)
                {
                    return ae;
                }

                // The requested type must accept the row's entity type, or the call reports the
                // wrong business object type.
                if (typeof(TEntity).IsAssignableFrom(this.entityType) == false)
                {
                    return ExceptionBuilder.WrongBusinessObjectType<TEntity, TData>(this.entityType);
                }

                lock (this.entities.SyncRoot)
                {
                    if (this.entities.TryGetItem(context, out var entity))
                    {
                        result = entity as TEntity;
                        if (result == null)
                        {
                            return ExceptionBuilder.WrongBusinessObjectType<TEntity, TData>(entity.GetType());
                        }
                    }
                    else
                    {
                        // An entity is created only when the root belongs to the same context,
                        // when both contexts are read-only, or when the entity is itself an
                        // aggregate root.
                        if ((initRoot != null && (ReferenceEquals(initRoot.Context, context) || (initRoot.Context.IsReadOnly && context.IsReadOnly))) || typeof(IAggregateRoot).IsAssignableFrom(typeof(TEntity)))
                        {
                            result = this.CreateInContext<TEntity>(context, initRoot);
                        }
                        else if (initRoot != null)
                        {
                            return ExceptionBuilder.InvalidFrameworkUsage(InternalErrors.AggregateContextMismatch, ((IBusinessEntity)initRoot).DisplayName, initRoot.Context, TypeDisplayHelper.GetShortTypeName(typeof(TEntity)), context);
                        }
                        else
                        {
                            ThrowNoAggregateRoot();
                        }
                    }
                }

                // Deleted and detached entities stay out of the context; an
                // ObjectDisposedException from a disposed context is returned.
                switch (((BusinessEntityBase)(object)result).GetRowState())
                {
                    case DataRowState.Unchanged:
                    case DataRowState.Modified:
                    case DataRowState.Added:
                        try
                        {
                            context.Add(result);
                        }
                        catch (ObjectDisposedException ex)
                        {
                            return ex;
                        }

                        break;

                    case DataRowState.Detached:
                    case DataRowState.Deleted:
                        break;

                    default:
                        throw ExceptionBuilder.SwitchClauseDefaultError(((BusinessEntityBase)(object)result).GetRowState());
                }

                return null;
            }
            finally
            {
                this.KeepAlive = false;
            }

            // The message names the entity type and, when known, the reference root and its
            // creation stack.
            void ThrowNoAggregateRoot()
            {
                var errorMessage = string.Format(InternalErrors.NoAggregateRoot, TypeDisplayHelper.GetShortTypeName(typeof(TEntity)));
                if (referenceRoot != null)
                {
                    errorMessage += $" ({referenceRoot})";
                    if (referenceRoot.CreationStack != null)
                    {
                        errorMessage += $" CreationStack:{Environment.NewLine}{referenceRoot.CreationStack}";
                    }
                }

                throw ExceptionBuilder.InvalidFrameworkUsage(errorMessage);
            }
        }

        /// <summary>
        /// Info from a disposed session counts as null. An unchanged null value still tells
        /// entities the lock was released.
        /// </summary>
        private void SetLockInfo(Jaltalia.Locking.LockInfo value, DataContext context)
        {
            if (value != null && DataContextTracer.WasContextDisposed(value.SessionId))
            {
                value = null;
            }

            var lockInfoTemp = this.lockInfo;
            if (lockInfoTemp == value)
            {
                if (lockInfoTemp == null)
                {
                    this.entities.NotifyContextAction(DataContextAction.LockReleased, context);
                }

                return;
            }

            // Only the thread whose compare-exchange replaced the value tells the entities, so one
            // change sends one notification.
            if (Interlocked.CompareExchange(ref this.lockInfo, value, lockInfoTemp) == lockInfoTemp)
            {
                this.entities.NotifyContextAction(DataContextAction.ChangingContextChanged, context);
            }
        }

        /// <summary>
        /// The key is set through a normal edit, so member change events and the change log apply;
        /// the entry is null when an edit was already open.
        /// </summary>
        internal void SetPrimaryKey<TEntity>(TEntity entity, EntityKey key) where TEntity : BusinessEntity<TEntity, TData>, new()
        {
            this.BeginEdit(entity, true, out var cle);
            try
            {
                entity.FireMemberChanged(PersistenceInfo<TData>.PrimaryKey.SetKey(entity, key));
                ChangeLogEntry.Commit(cle);
            }
            catch (Exception)
            {
                cle?.RollBack();
                throw;
            }
        }

        internal bool TryGetDisplayName(out string displayName) => this.entities.TryGetDisplayName(out displayName);
        /// <summary>
        /// A row with neither current nor committed data no longer exists and is removed. Otherwise
        /// the equality cache is reset, because callers run this right after changing versions.
        /// </summary>
        private bool TryRemoveFromCache()
        {
            var result = this.currentData == null && this.committedData == null;
            if (result)
            {
                RemoveFromCache();
            }
            else
            {
                this.currentEqualsProposed = null;
            }

            return result;
        }

        /// <summary>
        /// Fresh data is created for the entity's writable context, and the key that
        /// SetAndReviseKey returns becomes the initial key.
        /// </summary>
        internal static ChangeLogEntry Wire<TEntity>(BusinessEntity<TEntity, TData> entity, EntityKey initKey) where TEntity : BusinessEntity<TEntity, TData>, new()
        {
            Check.Entity(entity);
            var initData = PersistenceInfo<TData>.CreateData(null, entity.Context.AsWritable);
            return Wire(entity, initData, PersistenceInfo<TData>.PrimaryKey.SetAndReviseKey(initData, initKey));
        }

        /// <summary>
        /// A cached row with the same key is reused only when it is deleted in the entity's
        /// context, and it takes the new data; any other holder raises a primary key violation.
        /// Without one a new row is built.
        /// </summary>
        private static ChangeLogEntry Wire<TEntity>(BusinessEntity<TEntity, TData> entity, TData initData, EntityKey initKey) where TEntity : BusinessEntity<TEntity, TData>, new()
        {
            Check.Entity(entity);
            RowManager<TData> rm = null;
            if (initKey != null)
            {
                _ = TableCache<TData>.TryGet(initKey, out rm);
            }

            if (rm == null)
            {
                rm = new RowManager<TData>(entity, initData, initKey);
            }
            else
            {
                if (ReferenceEquals(rm.changingContext, entity.Context) == false || rm.RowState != DataRowState.Deleted)
                {
                    throw ExceptionBuilder.PrimaryKeyViolation<TData>(initKey);
                }

                rm.Reanimate(initData, default);
            }

            return rm.Wire(entity);
        }

        /// <summary>
        /// The context is set directly, so the BeginEdit call below finds it already owned. It
        /// claims nothing, acquires no lock and only clones the current data into a proposal. The
        /// entity is registered with its context and the row, initialized, validated, and added to
        /// the cache when a key is known. Any failure rolls back the Wired entry.
        /// </summary>
        private ChangeLogEntry Wire<TEntity>(BusinessEntity<TEntity, TData> entity) where TEntity : BusinessEntity<TEntity, TData>, new()
        {
            this.changingContext = entity.Context.AsWritable;

            if (this.changingContext.GetTenantCompatibility(this.tenantInfo) == TenantCompatibility.IncompatibleTenant)
            {
                throw ExceptionBuilder.InvalidOperation(InternalErrors.TenantSystemInternalError);
            }

            entity.RowManager = this;
            this.changingContext.Add(entity);
            this.entities.Add(entity);

            ChangeLogEntry cle = new EntityChangeLogEntry<TEntity, TData>(entity, ChangeAction.Wired);
            try
            {
                this.BeginEdit(entity, true, out var memberChange);
                cle.AddPreparer(memberChange);
                entity.InitializeNewEntity();
                entity.FireMemberChanged((IMemberInfo)null, true);
                if (this.Key != null)
                {
                    TableCache<TData>.Add(this);
                }

                entity.Validate(Validation.EntityValidationAction.CreatingEntity);
            }
            catch
            {
                cle.RollBack();
                throw;
            }

            return cle;
        }

        /// <summary>
        /// Returns false only when a lock could not be acquired with throwOnError false. An access
        /// problem or a failed local claim throws. An open proposal returns at once with no new
        /// entry. When this call claimed the row, a store lock is taken unless the row is Added,
        /// and local lock info is set. A lock failure stores the holder's lock info before
        /// rethrowing. Then the current data is cloned into a proposal.
        /// </summary>
        internal bool BeginEdit<TEntity>(BusinessEntity<TEntity, TData> entity, bool throwOnError, out ChangeLogEntry changeLogEntry) where TEntity : BusinessEntity<TEntity, TData>, new()
        {
            Check.Entity(entity);

            var aex = GetAccessException<TEntity>(entity.Context);
            if (aex != null)
            {
                throw aex;
            }

            // The local claim retries until the configured timer elapses before giving up.
            if (TryLockLocal(entity.Context.AsWritable, out var wasContextEntered) == false)
            {
                throw ExceptionBuilder.LockFailed(entity);
            }

            // Re-entry while an edit is open changes nothing and needs no rollback entry.
            if (this.proposedData != null)
            {
                changeLogEntry = null;
                return true;
            }

            changeLogEntry = new EntityChangeLogEntry<TEntity, TData>(entity, ChangeAction.BeginEdit);

            try
            {
                var acquiredLock = false;
                if (wasContextEntered)
                {
                    try
                    {
                        // Added rows are not yet stored, so no store lock is requested for them; a
                        // refused lock frees the claim again.
                        if (this.RowState != DataRowState.Added && !entity.DoAcquireLock(throwOnError, out acquiredLock))
                        {
                            this.changingContext = null;
                            return false;
                        }

                        LockInfo = CreateLocalLockInfo();
                    }
                    catch (Locking.LockFailedException ex)
                    {
                        if (ex.LockInfo != null)
                        {
                            LockInfo = ex.LockInfo;
                        }

                        throw;
                    }

                    // The row may have been removed while the lock was awaited.
                    if (this.RowState == DataRowState.Detached)
                    {
                        throw ExceptionBuilder.DeletedRowInaccessible<TEntity>(Key);
                    }

                    // The entry records whether a lock was taken; rolling it back releases the
                    // claim, and also the store lock if one was taken.
                    _ = changeLogEntry.AddPreparer(new EntityChangeLogEntry<TEntity, TData>(entity, acquiredLock));
                }

                this.proposedData = PersistenceInfo<TData>.Clone(this.currentData);

                if (acquiredLock)
                {
                    this.entities.NotifyContextAction(DataContextAction.LockAcquired, this.changingContext);
                }
            }
            catch
            {
                // Only a claim made by this call is undone, so an edit that already owned the row
                // keeps it.
                if (wasContextEntered)
                {
                    _ = Interlocked.Exchange(ref this.changingContext, null);
                }

                changeLogEntry.RollBack();
                throw;
            }

            return true;
        }

        /// <summary>
        /// Retries the claim every 10 ms until the configured local lock timer elapses.
        /// </summary>
        private bool TryLockLocal(DataContext context, out bool wasContextEntered)
        {
            var result = false;
            var time = FrameworkConfig.Timeouts.LocalAcquireLockTimer;
            time.Start();
            while (!(result = TryLockLocalCore(context, out wasContextEntered)) && !time.IsElapsed)
            {
                Thread.Sleep(10);
            }

            return result;
        }

        /// <summary>
        /// wasContextEntered is true only when this call took a free row. The result is also true
        /// when the context already owned the row.
        /// </summary>
        private bool TryLockLocalCore(DataContext context, out bool wasContextEntered)
        {
            wasContextEntered = Interlocked.CompareExchange(ref this.changingContext, context, null) == null;
            return ReferenceEquals(this.changingContext, context);
        }

        /// <summary>
        /// Returns false when no proposal exists or another context owns the row. The proposal is
        /// always dropped. Outside the Default context state no events or entry follow. Otherwise
        /// members whose values differ between current data and the dropped proposal fire changes.
        /// The entry keeps the proposal, so a rollback restores it.
        /// </summary>
        internal bool CancelEdit<TEntity>(BusinessEntity<TEntity, TData> entity) where TEntity : BusinessEntity<TEntity, TData>, new()
        {
            if (this.proposedData == null)
            {
                return false;
            }

            Check.Entity(entity);

            if (ReferenceEquals(entity.Context, this.changingContext) == false)
            {
                return false;
            }

            var canceled = this.proposedData;
            this.proposedData = default;

            if (this.changingContext.State != DataContextState.Default)
            {
                return true;
            }

            ChangeLogEntry cle = new EntityChangeLogEntry<TEntity, TData>(entity, canceled, ChangeAction.CancelEdit);
            try
            {
                entity.FireMemberChanged(PersistenceInfo<TData>.DataMembers.Where(memberInfo => memberInfo.HasValueChanged(this.currentData, canceled)));

                ChangeLogEntry.Commit(cle);
            }
            catch (Exception)
            {
                cle.RollBack();
                throw;
            }

            return true;
        }

        /// <summary>
        /// Returns false with no proposal, with another owner, or for a deleted row. An unmodified
        /// proposal is dropped unless skipModifiedCheck is set. Special fields are set on the
        /// proposal before it becomes current. The entry keeps the old current data, so a rollback
        /// can swap it back.
        /// </summary>
        internal bool EndEdit<TEntity>(BusinessEntity<TEntity, TData> entity, bool skipModifiedCheck) where TEntity : BusinessEntity<TEntity, TData>, new()
        {
            if (this.proposedData == null)
            {
                return false;
            }

            Check.Entity(entity);

            if (ReferenceEquals(entity.Context, this.changingContext) == false || this.currentData == null)
            {
                return false;
            }

            if (skipModifiedCheck == false && IsEntityModified(entity) == false)
            {
                this.proposedData = default;
                return false;
            }

            TData changed = this.currentData;
            ChangeLogEntry cle = new EntityChangeLogEntry<TEntity, TData>(entity, changed, ChangeAction.EndEdit);
            try
            {
                var fieldsToSet = PersistenceInfo<TData>.SetSpecialFields(this.proposedData, entity.AggregateRoot, tenantInfo);
                this.currentData = this.proposedData;
                this.proposedData = default;
                // Change events for the special fields are skipped when the context suppresses
                // property changed events.
                if ((changingContext.SpeedOptions & DataContextSpeedOptions.SuppressPropertyChangedEvents) != DataContextSpeedOptions.SuppressPropertyChangedEvents)
                {
                    entity.FireMemberChanged(fieldsToSet);
                }

                ChangeLogEntry.Commit(cle);
            }
            catch (Exception)
            {
                cle.RollBack();
                throw;
            }

            return true;
        }

        /// <summary>
        /// New rows always count as modified. Otherwise the fresh comparison decides, or a modified
        /// aggregate.
        /// </summary>
        private bool IsEntityModified<TEntity>(BusinessEntity<TEntity, TData> entity) where TEntity : BusinessEntity<TEntity, TData>, new()
        {
            this.currentEqualsProposed = null;
            return this.committedData == null || !this.CurrentEqualsProposed || entity.IsAggregateModified;
        }

        /// <summary>
        /// Undoes one change log entry of the owning context; entries of other contexts are
        /// ignored. Wired detaches the entity and empties the row. ContextEntered drops the
        /// proposal and ownership and releases a store lock the entry took. Deleted brings back
        /// current data from the proposal and the saved proposal from the entry. EndEdit swaps back
        /// and CancelEdit restores the dropped proposal.
        /// </summary>
        internal bool RollbackChanges<TEntity>(EntityChangeLogEntry<TEntity, TData> entry) where TEntity : BusinessEntity<TEntity, TData>, new()
        {
            if (ReferenceEquals(this.changingContext, entry.Context) == false)
            {
                return false;
            }

            this.currentEqualsProposed = null;
            switch (entry.Action)
            {
                case ChangeAction.Created:
                    return false;

                case ChangeAction.Wired:
                    TableCache<TData>.Remove(this);
                    this.entities.Remove(entry.Entity);
                    entry.Entity.ReleaseContext();
                    this.currentData = this.proposedData = default;
                    _ = Interlocked.Exchange(ref this.changingContext, null);
                    return true;

                case ChangeAction.ContextEntered:
                    this.proposedData = default;
                    _ = Interlocked.Exchange(ref this.changingContext, null);
                    if (entry.DidLock)
                    {
                        DataCache.LockManager.ReleaseLock(entry.Context, this.CreateLockKey());
                        ClearLockInfo(entry.Context);
                    }

                    return true;

                case ChangeAction.Deleted:
                    this.currentData = this.proposedData;
                    this.proposedData = entry.Data;
                    entry.Context.UnDeleted(entry.Entity);
                    return true;

                case ChangeAction.EndEdit:
                    this.proposedData = this.currentData;
                    this.currentData = entry.Data;
                    return true;

                case ChangeAction.CancelEdit:
                    this.proposedData = entry.Data;
                    return true;

                default:
                    throw ExceptionBuilder.SwitchClauseDefaultError(entry.Action);
            }
        }

        /// <summary>
        /// Restores committed data without touching ownership or locks.
        /// </summary>
        internal void UndoChanges()
        {
            this.currentData = this.committedData;
            this.proposedData = null;
        }

        /// <summary>
        /// Releases the store lock, gives up ownership and clears the lock info with the releasing
        /// context.
        /// </summary>
        internal void ReleaseLock(DataContext context)
        {
            DataCache.LockManager.ReleaseLock(context, this.CreateLockKey());
            this.changingContext = null;
            this.ClearLockInfo(context);
        }

        /// <summary>
        /// Rows of setup tables are never garbage.
        /// </summary>
        public bool IsGarbage => PersistenceInfo<TData>.IsSetup == false && KeepAlive == false && this.expiredInterval.IsElapsed && this.entities.HasItems == false;
        /// <summary>
        /// Added rows are not stored yet, so they never count as outdated.
        /// </summary>
        public bool IsOutdated => this.RowState != DataRowState.Added && this.expiredInterval.IsElapsed;

        IEnumerable<IContextAwareController> ICacheItem<EntityKey>.Invalidate() => Invalidate();

        /// <summary>
        /// An iterator: nothing runs, not even stopping the timer, until the result is enumerated.
        /// Added rows yield nothing.
        /// </summary>
        internal IEnumerable<IContextAwareController> Invalidate()
        {
            if (this.RowState == DataRowState.Added)
            {
                yield break;
            }

            this.expiredInterval.Stop();
            yield return this;
        }

        ITableCache IContextAwareController.TableCache => TableCache<TData>.Instance;
        bool IContextAwareController.IsAlive => this.RowState != DataRowState.Detached;
        int IContextAwareController.Count => this.RowState != DataRowState.Detached ? 1 : 0;
        ITenantInfo IRowManager.TenantInfo => this.tenantInfo ?? TenantManager.NeutralInfo;
        bool IContextAwareController.Contains(IContextAwareController controller) => ReferenceEquals(controller, this);
        /// <summary>
        /// Setup tables add nothing. Each reference of the entity type adds what it needs, based on
        /// committed data.
        /// </summary>
        void IContextAwareController.AddReferencesForRefresh(IRefreshQuery query, bool onlyAggregated)
        {
            if (PersistenceInfo<TData>.IsSetup)
            {
                return;
            }

            foreach (var info in DataContextHelper.GetHelper(this.entityType).References.Cast<IReferenceInfo<TData>>())
            {
                info.AddReferencesForRefresh(query, this.committedData, onlyAggregated);
            }
        }

        /// <summary>
        /// The set records visited controllers, so circular references stop; only transactional
        /// tables pass the news on.
        /// </summary>
        void IContextAwareController.NotifyRefreshedDataArrived(ISet<IContextAwareController> controllers)
        {
            if (PersistenceInfo<TData>.IsTransactional == false || controllers.Add(this) == false)
            {
                return;
            }

            foreach (var info in DataContextHelper.GetHelper(this.entityType).References.Cast<IReferenceInfo<TData>>())
            {
                info.NotifyRefreshedDataArrived(this, controllers, this.committedData);
            }
        }

        public bool GetMustRefresh(IReferenceInfo referenceInfo) => this.mustRefresh?.Contains(referenceInfo) ?? false;
        /// <summary>
        /// Checking first means clearing an absent entry never creates the set. The MustRefresh
        /// property creates the field before the lock, so it is non-null inside.
        /// </summary>
        public void SetMustRefresh(IReferenceInfo referenceInfo, bool value)
        {
            if (GetMustRefresh(referenceInfo) != value)
            {
                lock (MustRefresh)
                {
                    if (value)
                    {
                        this.mustRefresh.Add(referenceInfo);
                    }
                    else
                    {
                        _ = this.mustRefresh.Remove(referenceInfo);
                    }
                }
            }
        }

        /// <summary>
        /// A row never committed has nothing the store could return, so it adds no parameter.
        /// </summary>
        void IContextAwareController.AppendQueryParameters(ICollection<QueryObjectsParameter> parameters)
        {
            if (this.committedData == null)
            {
                return;
            }

            parameters.Add(PersistenceInfo<TData>.PrimaryKey.CreateQueryParameter(this.committedData, false));
        }

        /// <summary>
        /// Only committed rows join the pending set; RefreshedDataArrived and EndRefresh take them
        /// out.
        /// </summary>
        public void BeginRefresh()
        {
            this.expiredInterval.Start();
            if (this.committedData != null)
            {
                _ = RefreshPending.Add(this);
            }
        }

        Locking.ListLocksRequest IContextAwareController.CreateLockRequest() => new(null)
        {
            LockId = this.Key?.ToString() ?? string.Empty,
            LockType = PersistenceInfo<TData>.TableInfo.Identifier
        };

        /// <summary>
        /// A row still pending got no data from the refresh and is removed when asked. Otherwise
        /// the expiry restarts, and an idle row updates its lock info from the refresh result. A
        /// row being edited keeps its local lock.
        /// </summary>
        void IContextAwareController.EndRefresh(bool removeIfNotRefreshed, IDictionary<Locking.LockKey, Locking.LockInfo> lockInfos)
        {
            if (RefreshPending.Remove(this) && removeIfNotRefreshed)
            {
                RemoveFromCache();
                return;
            }

            this.expiredInterval.Start();
            if (this.changingContext != null)
            {
                return;
            }

            UpdateLockInfo(lockInfos);
        }

        /// <summary>
        /// A null dictionary clears the lock info. A missing entry, or one from a disposed session,
        /// becomes Empty, meaning known to be unlocked rather than not yet worked out.
        /// </summary>
        internal void UpdateLockInfo(IDictionary<Locking.LockKey, Locking.LockInfo> lockInfos)
        {
            if (lockInfos == null)
            {
                ClearLockInfo(null);
                return;
            }
            if (!lockInfos.TryGetValue(CreateLockKey(), out var lockInfo))
            {
                lockInfo = Locking.LockInfo.Empty;
            }
            else if (DataContextTracer.WasContextDisposed(lockInfo.SessionId))
            {
                lockInfo = Locking.LockInfo.Empty;
            }

            SetLockInfo(lockInfo, null);
        }

        /// <summary>
        /// Notifications from the owning context go through the full handler. For other contexts
        /// ReleaseLocks only clears lock info, and Disposed drops that context's entity.
        /// </summary>
        void IContextAwareController.OnDataContextNotification(IDataContextAware entity, DataContextAction action)
        {
            if (entity is not IBusinessEntity<TData> typedEntity)
            {
                return;
            }

            if (ReferenceEquals(entity.Context, this.changingContext))
            {
                this.OnDataContextNotification(action, typedEntity);
            }
            else
            {
                switch (action)
                {
                    case DataContextAction.ReleaseLocks:
                        ClearLockInfo(this.changingContext ?? entity.Context as DataContext);
                        break;

                    case DataContextAction.Disposed:
                        entities.Remove(typedEntity);
                        break;
                }
            }
        }

        /// <summary>
        /// Rows still shown by an entity stay cached.
        /// </summary>
        void IContextAwareController.RemoveFromCache()
        {
            if (this.entities.HasItems == false)
            {
                RemoveFromCache();
            }
        }

        /// <summary>
        /// Only the owning context gets an update object. A pending edit is merged silently first.
        /// When anything changed, shared committed data is cloned before special fields are
        /// written, so the committed instance stays untouched. The clone makes the row Modified, so
        /// an aggregate-only change still yields an update. The row state then picks insert, update
        /// or delete.
        /// </summary>
        internal UpdateObject GetUpdateObject<TEntity>(BusinessEntity<TEntity, TData> entity) where TEntity : BusinessEntity<TEntity, TData>, new()
        {
            if (ReferenceEquals(this.changingContext, entity.Context) == false || this.changingContext == null)
            {
                return null;
            }

            var hasChanged = DoSilentEndEdit() || entity.IsAggregateModified;
            if (this.currentData != null && hasChanged)
            {
                if (ReferenceEquals(this.committedData, this.currentData))
                {
                    this.currentData = PersistenceInfo<TData>.Clone(this.committedData);
                }

                _ = PersistenceInfo<TData>.SetSpecialFields(this.currentData, null, this.tenantInfo);
            }

            return this.RowState switch
            {
                DataRowState.Added => CreateInsertObject(),
                DataRowState.Modified => CreateModifyObject(null),
                DataRowState.Deleted => CreateDeleteObject(),
                DataRowState.Detached or DataRowState.Unchanged => null,
                _ => throw ExceptionBuilder.SwitchClauseDefaultError(this.RowState),
            };
        }

        /// <summary>
        /// Stored, non-calculated fields, with fields of negative Length moved last; OrderBy is
        /// stable, so member order holds otherwise.
        /// </summary>
        private static IEnumerable<DataMemberInfoBase<TData>> OrderedFields => PersistenceInfo<TData>.DataMembers.Where(field => field.ExistsInTable && !field.IsCalculated).OrderBy(field => field.Length < 0 ? 1 : 0);

        /// <summary>
        /// A table with a pseudo-deleted column gets an update that sets it. Otherwise the delete
        /// carries the primary key in the where clause and the always-logged fields, all with
        /// committed values; it is null when result.HasChanges is false.
        /// </summary>
        private UpdateObject CreateDeleteObject()
        {
            var deletedColumnInfo = PersistenceInfo<TData>.DeletedColumnInfo;
            if (deletedColumnInfo != null)
            {
                return CreateModifyObject(deletedColumnInfo);
            }

            UpdateObject result = new() { UpdateKind = Data.Interfaces.UpdateKind.Delete };
            foreach (var field in OrderedFields)
            {
                var logAlways = field.LogChanges == LogChangesKind.Always;
                var isPrimary = field.IsPrimaryKeyField;
                if (logAlways || isPrimary)
                {
                    var column = result.AddColumn(field.DbFieldName);
                    column.IsPrimaryKey = field.IsPrimaryKeyField;
                    column.LogValue = logAlways;
                    column.UseInWhereClause = isPrimary;
                    column.Value = field.GetDbValue(this.committedData);
                }
            }

            return result.HasChanges ? result : null;
        }

        /// <summary>
        /// Logged fields, key fields and fields whose current value is not the default are written.
        /// </summary>
        private UpdateObject CreateInsertObject()
        {
            UpdateObject result = new() { UpdateKind = Data.Interfaces.UpdateKind.Insert };
            foreach (var field in OrderedFields)
            {
                var log = field.LogChanges != LogChangesKind.Never;
                if (log || field.IsPrimaryKeyField || field.IsDefault(this.currentData) == false)
                {
                    var column = result.AddColumn(field.DbFieldName);
                    column.IsPrimaryKey = field.IsPrimaryKeyField;
                    column.LogValue = log;
                    column.Value = field.GetDbValue(this.currentData);
                }
            }

            return result.HasChanges ? result : null;
        }

        /// <summary>
        /// For a pseudo-delete current data is null, so the proposal kept by DoDelete is compared
        /// with committed data. Example: Id 7 and Name changed from "a" to "b" give an Id column
        /// with value 7 in the where clause. The Name column then carries new value "b", old value
        /// "a" and a where condition.
        /// </summary>
        private UpdateObject CreateModifyObject(PseudoDeletedColumnInfo deletedColumnInfo)
        {
            UpdateObject result = new() { UpdateKind = Data.Interfaces.UpdateKind.Update };

            var current = this.currentData;
            if (deletedColumnInfo != null)
            {
                AddDeletedColumnChange(result, deletedColumnInfo);
                // Pseudo-deletes compare the proposal instead of current data.
                current = this.proposedData;
            }

            foreach (var field in OrderedFields)
            {
                var valueChanged = field.HasValueChanged(current, this.committedData);
                var log = field.LogChanges == LogChangesKind.Always || (field.LogChanges == LogChangesKind.OnlyWhenChanged && valueChanged);
                if (log || valueChanged || field.IsPrimaryKeyField)
                {
                    var column = result.AddColumn(field.DbFieldName);
                    column.IsPrimaryKey = field.IsPrimaryKeyField;
                    column.LogValue = log;
                    column.ChangeValue = valueChanged;
                    // && binds tighter: key fields always, and changed fields unless
                    // ExcludeFromWhere.
                    column.UseInWhereClause = field.IsPrimaryKeyField || valueChanged && !field.ExcludeFromWhere;
                    if (valueChanged)
                    {
                        column.NewValue = field.GetDbValue(current);
                        column.OldValue = field.GetDbValue(this.committedData);
                    }
                    else
                    {
                        column.Value = field.GetDbValue(this.committedData);
                    }
                }
            }

            return result.HasChanges ? result : null;
        }

        /// <summary>
        /// Sets the column from its alive value to its deleted value. Putting it in the where
        /// clause limits the update to a row that is still alive.
        /// </summary>
        private static void AddDeletedColumnChange(UpdateObject result, PseudoDeletedColumnInfo deletedColumnInfo)
        {
            var column = result.AddColumn(deletedColumnInfo.ColumnName);
            column.ChangeValue = true;
            column.OldValue = deletedColumnInfo.AliveValue;
            column.NewValue = deletedColumnInfo.DeletedValue;
            column.LogValue = deletedColumnInfo.LogChanges;
            column.UseInWhereClause = true;
        }

        /// <summary>
        /// Rows are equal only as the same instance.
        /// </summary>
        bool IEquatable<RowManager<TData>>.Equals(RowManager<TData> other) => ReferenceEquals(this, other);
    }
}
