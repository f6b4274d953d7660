using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Immutable;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Jaltalia.Data.Interfaces;
using Jaltalia.Events;
using Jaltalia.Gui;
using Jaltalia.Internal;
using Jaltalia.Locking;
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.PersistenceFramework.Internal.Helpers;
using Jaltalia.PersistenceFramework.Validation;
using JetBrains.Annotations;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

namespace Jaltalia.PersistenceFramework
{
    /// <summary>
    /// The DataContext is the core of the persistance framework. Besides being the entry point for all handled type information, it manages all
    /// created business entity instances and tracks their lifecycle.
    /// </summary>
    [PublicAPI]
    public sealed class DataContext : DataContextBase, IDisposable, ILockOwner, IUpdateDatabaseContainer, IEnumerable<IDataContextAware>
    {
        #region Fields

        // ReSharper disable NotAccessedField.Local
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [UsedImplicitly]
        private readonly StackTrace creationStack;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [UsedImplicitly]
        private CultureInfo uiCulture;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [UsedImplicitly]
        private Guid lockIdentifier;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [UsedImplicitly]
        // ReSharper restore NotAccessedField.Local
        private ChangeLog changes;

        private bool hasChangesCache;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DataContextState state;

        private Action<DataContextAction, int> progressNotifier;
        /// <summary>
        /// This counts only entities without unlimited locks. It is reset to zero whenever the
        /// locks are released.
        /// </summary>
        private int entityLockCount;
        private IList<IAggregateRoot> delayedEntityLocks;
        private ISet<IAggregateRoot> aggregatesWithChanges; // Warning: if this list is modified, please call CleanupAggregatesWithChanges!
        private event Action delayedNotifications;
        /// <summary>
        /// This lock is static, so it is shared by all contexts.
        /// </summary>
        private static readonly ISlimLockProvider notificationLock = SlimLockHelper.CreateDefaultLockProvider("DataContext");

        private readonly int creationThreadId = Environment.CurrentManagedThreadId;
        private readonly List<IPropertyUpdateLock> updateLocks = new List<IPropertyUpdateLock>();

        #endregion

        #region Properties and Events

        /// <summary>
        /// Provides a read-only data context for data which is shared between all tenants.
        /// </summary>
        public static ReadOnlyDataContext Neutral
        {
            [DebuggerStepThrough]
            get { return TenantManager.NeutralInfo.ReadOnlyContext; }
        }

        /// <summary>
        /// Provides a read-only data context for the current tenant.
        /// </summary>
        public static ReadOnlyDataContext ReadOnly
        {
            [DebuggerStepThrough]
            get { return TenantManager.CurrentTenantInfo.ReadOnlyContext; }
        }

        /// <summary>
        /// Creates and registrates a new data context instance which is linked to the current tenant.
        /// </summary>
        public DataContext()
            : this(TenantManager.CurrentTenantInfo)
        {
        }

        /// <summary>
        /// Creates and registrates a new data context instance for the given tenant ID.
        /// </summary>
        /// <param name="tenantId">The identifier of the tenant for whom the data context should be created.</param>
        public DataContext(string tenantId)
            : this(TenantManager.GetTenantInfo(tenantId))
        {
        }

        /// <summary>
        /// Creates and registrates a data context instance for the given tenant ID.
        /// </summary>
        /// <param name="tenantId">The identifier of the tenant for whom the data context should be created.</param>
        public DataContext(long tenantId)
            : this(TenantManager.GetTenantInfo(tenantId))
        {
        }

        /// <summary>
        /// Creates and registrates a data context instance for the given tenant.
        /// </summary>
        /// <param name="tenant">The tenant for whom the context should be created.</param>
        /// <remarks> This constructor should only be used with care. If possible -default- and string/long constructor should be prefered.
        /// Using this constructor may break many things if the tenant manager is not correctly set before for hand. </remarks>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public DataContext(ITenant tenant)
            : this(TenantManager.GetTenantInfo(tenant))
        {
        }

        /// <summary>
        /// Creates a data context instance for the given tenant information.
        /// </summary>
        /// <param name="tenantInfo">The tenant information the context is linked to.</param>
        private DataContext(ITenantInfo tenantInfo)
            : base(tenantInfo)
        {
            Bag = new DataContextBag(this);
            // Capturing a stack trace is costly, so it is only done when error logging is on. It
            // is used in the leak report of the finalizer and in the locks-exceeded exception.
            creationStack = Logger.IsErrorEnabled ? new StackTrace() : null;
            ThrowSilentAggregateExceptionOnCommit = FrameworkConfig.ThrowSilentAggregateExceptionOnCommit;
        }

        /// <summary>
        /// Called by the garbage collector when a DataContext object identified as garbage has been collected. If the context
        /// still holds informations about locks, they are released and an error is logged.
        /// </summary>
        ~DataContext()
        {
            Dispose(disposing: false);
        }

        #endregion

        #region IDisposable implementation

        /// <summary>
        /// Releases all memory held for business entities within this context. 
        /// </summary>
        public void Dispose()
        {
            // Since this class implements a finalizer, this object will be
            // finalized if Dispose hasn't been called before the object is garbage collected.
            Dispose(disposing: true);

            // Tell .NET that it shouldn't finalize this object any more.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Internal method to release resources.
        /// </summary>
        /// <param name="disposing">True if the Dispose() method is trying to dispose of this instance; false if the
        /// finalizer is calling Dispose().</param>
        private void Dispose(bool disposing)
        {
            // Both Dispose and the finalizer may call this, so a second call returns at once.
            if (IsDisposed)
            {
                return;
            }

            if (disposing)
            {
                DataContextTracer.ContextDisposed(this);

                // The write lock excludes holders of the read lock from NotificationLock, so
                // disposal cannot run while a commit is sending entity notifications. IsDisposed
                // is checked again inside the lock because another thread may have finished
                // disposing while this one waited.
                using (notificationLock.Lock(SlimLockState.Write))
                {
                    if (IsDisposed)
                    {
                        return;
                    }

                    SetState(DataContextState.Disposing);

                    Changes = null;

                    InternalReleaseLocks();
                }

                Bag.Dispose();

                // The state is assigned directly instead of through SetState, so no queued delayed
                // actions run on a disposed context.
                state = DataContextState.Disposed;
                // The Changes getter recreates a log on any access, so a log created while the bag
                // was disposed is dropped again here.
                Changes = null;
                hasChangesCache = false;

                LogDebug(DataContextAction.Disposed);
            }
            else
            {
                // For safing some states
                state = DataContextState.Disposed;

                // Not safe cleanup to prevent memory leaks
                string creationStackDesc = "unknown";
                if (creationStack != null)
                {
                    try
                    {
                        creationStackDesc = creationStack.ToString();
                    }
                    catch (Exception e)
                    {
                        LogException(e);
                    }
                }

                // creationStack is only captured when error logging is enabled, so the description
                // stays "unknown" otherwise.
                LogException(ExceptionBuilder.InvalidOperation("Context {0} unexpected disposed - CreationStack: {1}", Identifier, creationStackDesc));

                DataCache.ContextUnexpectedDisposed(this);

                try
                {
                    InternalReleaseLocks();
                }
                catch (Exception e)
                {
                    LogException(e);
                }
            }
        }

        #endregion

        /// <summary>
        /// Performs the opposite operation of <see cref="Commit(bool)"/>. Any changes not committed to the database will
        /// be lost and will be completely undone. All locks will be released, so incompleted editing will be removed.
        /// </summary>
        public void Clear()
        {
            // Release all locks
            InternalReleaseLocks();

            // At first recreate the change log to trigger changed for all entities in the next step (not intended)
            Changes = null;

            // Clear the bag while no event are fired
            Bag.Dispose();
            // The old bag is disposed before the new one is created, so no entity of the old bag
            // remains in this context.
            Bag = new DataContextBag(this);

            hasChangesCache = false;
        }

        #region ILockOwner implementation

        /// <summary>
        /// Gets or sets weather <see cref="LockFailed"/> event is suppressed or not.
        /// </summary>
        public bool SuppressLockFailedEvent { get; set; }

        /// <summary>
        /// Gets an unique identifier for the lock owner.
        /// </summary>
        string ILockOwner.SessionId
        {
            get { return GetLockString(true); }
        }

        /// <summary>
        /// Occurs when a notification about failed locks is about to be raised. This event is only raised if <see cref="SuppressLockFailedEvent"/> is set to False.
        /// </summary>
        public static event EventHandler<LockFailedEventArgs> LockFailed;

        #endregion

        #region Context properties

        /// <summary>
        /// Gets or sets whether silent aggregate exceptions are thrown on commit.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ThrowSilentAggregateExceptionOnCommit { get; set; }

        internal DataContextBag Bag { get; private set; }

        internal ChangeLog Changes
        {
            get
            {
                if (changes == null)
                {
                    // Two threads can race to create the log. CompareExchange lets only the first
                    // one in, and the other new instance is dropped. The getter never returns
                    // null, so setting Changes to null only means a fresh log is created on the
                    // next access.
                    Interlocked.CompareExchange(ref changes, new ChangeLog(this), null);
                }

                return changes;
            }
            private set
            {
                CheckForInvalidThreadAccess();
                changes = value;
            }
        }

        /// <summary>
        /// Gets the number of items held by this context.
        /// </summary>
        public sealed override int Count
        {
            get { return Bag.Count; }
        }

        internal string LockString
        {
            get { return GetLockString(false); }
        }

        /// <summary>
        /// Gets the current state of the context.
        /// </summary>
        public sealed override DataContextState State
        {
            get { return state; }
        }

        /// <summary>
        /// Gets whether the context holds any changes.
        /// </summary>
        public sealed override bool HasChanges
        {
            get
            {
                switch (state)
                {
                    case DataContextState.Disposed:
                    case DataContextState.Disposing:
                    case DataContextState.ReadOnly:
                        return false;
                    case DataContextState.InCommit:
                    case DataContextState.Committed:
                    case DataContextState.InRollback:
                        return hasChangesCache;
                    case DataContextState.Default:
                        // Only in the Default state is the change log asked and the answer stored
                        // in hasChangesCache. The other states read that cache, so the answer
                        // stays the same while the log is reset during commit or rollback. The
                        // field is read here, not the Changes property, so asking never creates a
                        // log. When ForceHasChanges is true, the cache is not updated.
                        return ForceHasChanges || (hasChangesCache = changes != null && changes.HasChanges);
                    default:
                        throw ExceptionBuilder.SwitchClauseDefaultError(state);
                }
            }
        }

        /// <summary>
        /// Gets or sets the speed options of this context.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public DataContextSpeedOptions SpeedOptions { get; set; }

        /// <summary>
        /// Gets or sets whether the context should report changes regardless of the tracked changes.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ForceHasChanges
        {
            get { return Bag.ForceHasChanges; }
            set { Bag.ForceHasChanges = value; }
        }

        /// <summary>
        /// Gets or sets the UI culture of this context. Changing it notifies all localized fields of the held entities.
        /// </summary>
        public override CultureInfo UiCulture
        {
            get { return uiCulture ?? base.UiCulture; }
            set
            {
                // This compares against the effective culture, so setting the instance already in
                // use does nothing. Setting null falls back to the base culture.
                if (ReferenceEquals(value, UiCulture))
                {
                    return;
                }

                uiCulture = value;

                foreach (IBusinessEntity entity in this.OfType<IBusinessEntity>())
                {
                    // A PropertyChanged event is raised for every localized field of every held
                    // entity, so that bindings read them again in the new culture.
                    foreach (IDbFieldInfo fieldInfo in ((IGuiEditable)entity).GetAllMembers().OfType<IDbFieldInfo>().Where(info => info.IsLocalized))
                    {
                        entity.FirePropertyChanged(fieldInfo.MemberName);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets whether entity locks are collected and acquired later by <see cref="DispatchDelayedEntityLocks"/>.
        /// </summary>
        public bool UseDelayedEntityLocks
        {
            get { return delayedEntityLocks != null; }
            set
            {
                if (value == UseDelayedEntityLocks)
                {
                    return;
                }

                if (value)
                {
                    delayedEntityLocks = new List<IAggregateRoot>();
                    return;
                }

                try
                {
                    DispatchDelayedEntityLocks();
                }
                finally
                {
                    // Keep failed locks for a later attempt
                    if (!(delayedEntityLocks?.Any() ?? false))
                    {
                        delayedEntityLocks = null;
                    }
                }
            }
        }

        internal int DelayedEntityLockCount
        {
            // Zero is reported both when delayed locks are off and when none are waiting.
            get { return delayedEntityLocks?.Count ?? 0; }
        }

        internal ICollection<Type> BulkEntityTypes { get; } = new List<Type>();

        internal int BulkSize { get; private set; }

        internal int BulkParallelism { get; private set; }

        internal bool BulkSplitAggregates { get; private set; }

        internal bool BulkAcquireLocks { get; private set; }

        /// <summary>
        /// Gets whether the neutral tenant has been locked for this context.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool IsNeutralLocked
        {
            // Only a context whose tenant is neutral can report a neutral lock.
            get { return NeutralLockState != default(NeutralTenantLockState) && TenantInfo.IsNeutral; }
        }

        internal NeutralTenantLockState NeutralLockState { get; private set; }

        internal ISet<IAggregateRoot> AggregatesWithChanges
        {
            // This is built lazily from the bag. A null field means it is computed again on the
            // next access.
            get { return aggregatesWithChanges ?? (aggregatesWithChanges = GetAggregatesWithChanges()); }
        }

        #endregion

        #region Implementation of IUpdateDatabaseContainer

        void IUpdateDatabaseContainer.Add(DataTable table)
        {
            EntityHelper.CreateEntities(table, this);
        }
        #endregion

        #region IEnumerable<IBusinessEntity> implementation

        /// <summary>
        /// Gets an enumerator which will return all entities held by this context.
        /// </summary>
        /// <returns>Enumerator which provides access to all entities held by this context.</returns>
        public IEnumerator<IDataContextAware> GetEnumerator()
        {
            return Bag.GetAll().GetEnumerator();
        }

        /// <summary>
        /// Gets an enumerator which will return all entities held by this context.
        /// </summary>
        /// <returns>Enumerator which provides access to all entities held by this context.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Creates an returns a new instance for the given value of <typeparamref name="TEntity"/>.
        /// </summary>
        /// <typeparam name="TEntity">Type of entity to be created.</typeparam>
        /// <param name="key">Primary key of the entity to be created.</param>
        /// <returns>New instance of the given type.</returns>
        public TEntity New<TEntity>(EntityKey key)
            where TEntity : BusinessEntityBase, IAggregateRoot, new()
        {
            Check.Key(key);

            return (TEntity) CreateInstance(typeof(TEntity), key.Values);
        }

        /// <summary>
        /// Creates ad returns a new instance for the given value of <typeparamref name="TEntity"/>.
        /// </summary>
        /// <typeparam name="TEntity">Type of entity to be created.</typeparam>
        /// <param name="keyParts">Parts of the primary key of the entity to be created.</param>
        /// <returns>New instance of the given type.</returns>
        public TEntity New<TEntity>(params object[] keyParts)
            where TEntity : BusinessEntityBase, IAggregateRoot, new()
        {
            return (TEntity) CreateInstance(typeof(TEntity), keyParts);
        }

        /// <summary>
        /// Creates an returns a new instance for the given value of <paramref name="entityType"/>.
        /// </summary>
        /// <param name="entityType">Type of entity to be created.</param>
        /// <param name="key">Primary key of the entity to be created.</param>
        /// <returns>New instance of the given type.</returns>
        public IBusinessEntity New(Type entityType, EntityKey key)
        {
            Check.Key(key);

            return CreateInstance(entityType, key.Values);
        }

        /// <summary>
        /// Creates ad returns a new instance for the given value of <paramref name="entityType"/>.
        /// </summary>
        /// <param name="entityType">Type of entity to be created.</param>
        /// <param name="keyParts">Parts of the primary key of the entity to be created.</param>
        /// <returns>New instance of the given type.</returns>
        public IBusinessEntity New(Type entityType, params object[] keyParts)
        {
            return CreateInstance(entityType, keyParts);
        }

        /// <summary>
        /// Retrieves a list of all available <see cref="ISetupEntity">setup entities</see> of the given type.
        /// </summary>
        /// <typeparam name="TEntity">Type of entities which should be returned.</typeparam>
        /// <returns>List of all produced entities of the requested type.</returns>
        public BusinessEntityList<TEntity> GetList<TEntity>()
            where TEntity : class, ISetupEntity
        {
            CheckDisposed();

            return DataContextHelper<TEntity>.Helper.GetAll(this);
        }

        #endregion

        #region Internal methods

        #region Implementation of DataContextBase

        internal sealed override bool AcquireLock(IAggregateRoot aggregateRoot, bool throwOnError)
        {
            CheckDisposed();

            // Bulk entities are reported as locked without a lock being taken, unless
            // EnableBulkCommit was called with shouldAcquireLocks.
            if (IsBulkEntity(aggregateRoot) && !BulkAcquireLocks)
            {
                // Don't acquire the lock yet it will be acquired by the bulk handling later on
                return true;
            }

            bool result = AcquireLock(new[] { aggregateRoot }, throwOnError);

            if (result)
            {
                LogDebug(DataContextAction.LockAcquired, aggregateRoot);
            }

            return result;
        }

        internal sealed override void Add(IDataContextAware item)
        {
            CheckDisposed();

            if (item is IRowManagerControlled rowManagerControlled)
            {
                TenantCompatibility tenantCompatibility = GetTenantCompatibility(rowManagerControlled.Controller.TenantInfo);

                switch (tenantCompatibility)
                {
                    case TenantCompatibility.NeutralEntity:
                        // No adjustments are needed here.
                        break;
                    case TenantCompatibility.UnaccessibleEntity:
                        throw ExceptionBuilder.InvalidOperation(InternalErrors.InternalFrameworkError);
                    case TenantCompatibility.IncompatibleTenant:
                        throw ExceptionBuilder.InvalidOperation(InternalErrors.TenantSystemInternalError);
                    // A neutral context adopts the tenant of the first tenant-specific entity it
                    // receives. After the neutral tenant is locked, it keeps the neutral tenant.
                    case TenantCompatibility.NeutralContext:
                        // The context takes over the tenant of the entity.
                        if (!IsNeutralLocked)
                        {
                            TenantInfo = rowManagerControlled.Controller.TenantInfo;
                        }

                        break;
                    default:
                        break;
                }
            }

            // Bag.Add returns false for an item that is already held, so repeated adds are not
            // logged.
            if (Bag.Add(item))
            {
                LogDebug(DataContextAction.Added, item);
            }
        }

        internal bool AddUpdateLock(IPropertyUpdateLock propertyUpdateLock)
        {
            // Duplicates are detected with Equals. A duplicate is not added, and false is
            // returned.
            if (updateLocks.Any(updateLock => propertyUpdateLock.Equals(updateLock)))
            {
                return false;
            }

            updateLocks.Add(propertyUpdateLock);
            return true;
        }

        internal void ChangesUndone(IBusinessEntity businessEntity)
        {
            Changes.ChangesUndone(businessEntity);
        }

        internal sealed override void Deleted(IBusinessEntity entity)
        {
            if (IsDisposed)
            {
                return; // If the context has been removed, we can ignore changes events
            }

            Check.Entity(entity);

            // An entity is only marked as deleted in the bag if it was actually removed from it.
            if (Remove(entity))
            {
                Bag.Deleted(entity);
            }
        }

        internal sealed override void QueueAction(Action action)
        {
            // Actions pile up in the delegate and run together in the order they were added once
            // the context is neither locked nor disposed.
            delayedNotifications += action;

            ExecuteDelayedActions();
        }

        internal sealed override bool Remove(IDataContextAware item)
        {
            if (IsDisposed)
            {
                return false;
            }

            Check.Item(item);

            bool result = Bag.Remove(item);

            if (result)
            {
                LogDebug(DataContextAction.Removed, item);
            }

            return result;
        }

        internal void RemoveUpdateLock(IPropertyUpdateLock propertyUpdateLock)
        {
            updateLocks.Remove(propertyUpdateLock);
        }

        internal sealed override void UnDeleted(IBusinessEntity entity)
        {
            if (IsDisposed)
            {
                return; // If the context has been removed, we can ignore changes events
            }

            Check.Entity(entity);

            if (Bag.UnDeleted(entity))
            {
                LogDebug(DataContextAction.Added, entity);
            }
        }

        #endregion

        #region Proxies/Extensions for DataContextBag

        internal static IDisposable NotificationLock()
        {
            return notificationLock.Lock(SlimLockState.Read);
        }

        #endregion

        #endregion

        #region Private methods

        private bool AcquireLock(ICollection<IAggregateRoot> entitiesToLock, bool throwOnError)
        {
            CheckDisposed();

            entitiesToLock = entitiesToLock.Where(item => !item.HasNoLocks).ToList();

            if (!entitiesToLock.Any())
            {
                return true; // Nothing to lock any more
            }

            int currentLocks = entityLockCount;

            // Build next lock stack state
            entityLockCount += entitiesToLock.Count(entity => !entity.HasUnlimitedLocks);

            // The exception carries the creation stack, which is null unless error logging was on
            // when the context was created.
            if (entityLockCount > FrameworkConfig.MaxEntityLockCount)
            {
                // Note: The lock count is not back to its previous value at this stage; but probably the context will be redesigned soon, so be it.
                throw ExceptionBuilder.LocksExceeded(creationStack);
            }

            // The warning is logged only when this call crosses the threshold. For example, with a
            // warning count of 500, going from 498 to 501 logs once. A later call starting at 501
            // does not log again.
            if (currentLocks < FrameworkConfig.EntityLockWarningCount && entityLockCount >= FrameworkConfig.EntityLockWarningCount)
            {
                Logger.WarnFormat(InternalMessages.ExcessiveLocksUsage, entityLockCount, FrameworkConfig.EntityLockWarningCount - 1, new StackTrace(), creationStack);
            }

            // In delayed mode the entities are counted now but locked only by
            // DispatchDelayedEntityLocks. This call therefore reports success without holding any
            // lock yet.
            if (UseDelayedEntityLocks)
            {
                delayedEntityLocks.Add(entitiesToLock);
                return true;
            }

            IDictionary<IAggregateRoot, LockInfo> lockFailed = AcquireLockCore(entitiesToLock);

            if (throwOnError)
            {
                FireIfLocksFailed(lockFailed);
                ThrowIfLocksFailed(lockFailed);
            }
            // With throwOnError false, failed locks give a false result without raising
            // LockFailed.
            return !lockFailed.Any();
        }

        private IDictionary<IAggregateRoot, LockInfo> AcquireLockCore(ICollection<IAggregateRoot> entitiesToLock)
        {
            // This makes sure a lock identifier exists before DataCache records this context as
            // the lock owner.
            GetLockString(true);

            var entityLockKeys = entitiesToLock.Select(entity => new LockKey(entity.TableIdentifier, entity.Key.ToString())).ToList();

            if (DataCache.TryAcquireLocks(this, FrameworkConfig.Timeouts.EntityLockDuration, entityLockKeys, out var lockFailed))
            {
                return ImmutableDictionary<IAggregateRoot, LockInfo>.Empty;
            }

            // Unregister all failed locks from global lock count
            entityLockCount -= lockFailed.Count;

            // The failed LockKeys are mapped back to their entities by key equality of table
            // identifier and key string.
            return entityLockKeys // Get all lock keys
                .Join(lockFailed, // Join with items which are messed up
                      entityLockKey => entityLockKey, // Pass the lock keys as parameter 1
                      failedLock => failedLock.Key, // Pass failed locks as parameter 2
                      (_, failedLock) => failedLock) // Pass failed locks as 3rd parameter
                .Join(entitiesToLock, // Join with the entities
                      failedLock => failedLock.Key, // Pass failed locks as parameter 1
                      entity => new LockKey(entity.TableIdentifier, entity.Key.ToString()), // Pass entities as parameter 2
                      (failedLock, entity) => new { entity, failedLock }) // Create pairs
                .ToDictionary(item => item.entity, item => item.failedLock); // Create dictionary
        }

        private void FireIfLocksFailed([NotNull] IDictionary<IAggregateRoot, LockInfo> failedLocks)
        {
            if (!failedLocks.Any() || SuppressLockFailedEvent)
            {
                return;
            }

            LockFailed?.Invoke(this, new LockFailedEventArgs(failedLocks));
        }

        private void ThrowIfLocksFailed([NotNull] IDictionary<IAggregateRoot, LockInfo> failedLocks)
        {
            if (!failedLocks.Any())
            {
                return;
            }

            var firstFailedLock = failedLocks.First();
            throw LogException(ExceptionBuilder.LockFailed(firstFailedLock.Value, firstFailedLock.Key));
        }

        private void CheckTransaction(string pendingError)
        {
            CheckDisposed();

            // This rejects commands issued while a property change is still in progress, and
            // commands issued inside another commit or rollback.
            if (!Changes.IsStepComplete || updateLocks.Count != 0)
            {
                throw LogException(ExceptionBuilder.InRowChangingEvent(pendingError));
            }

            if (state != DataContextState.Default)
            {
                throw LogException(ExceptionBuilder.InvalidOperation(InternalErrors.NestedTransactionalCommands));
            }
        }

        [DebuggerStepThrough]
        private IBusinessEntity CreateInstance([NotNull] Type entityType, [CanBeNull] params object[] keyParts)
        {
            CheckWritable();

            // Even for setup entities, first a tenant-unaware instance is created, since entity has not been created yet
            IDataContextHelper helper = GetHelper(entityType);

            EntityKey key = null;
            // With null or empty key parts, the helper is called with a null key.
            if (keyParts != null && keyParts.Length > 0)
            {
                Check.Key(key = helper.CreateEntityKey(keyParts));
            }

            IBusinessEntity entity = helper.CreateEntity(key, this);

            Add(entity);

            return entity;
        }

        private void ExecuteDelayedActions()
        {
            if (IsDisposed || IsLocked)
            {
                return; // Supress notifications if the context is locked for performance reasons
            }

            // The exchange takes the pending actions out before invoking them, so each queued
            // action runs at most once.
            Interlocked.Exchange(ref delayedNotifications, null)?.Invoke();
        }

        internal string GetLockString(bool enforceCreation)
        {
            // Guid.Empty means that no locks were taken. In that case GetLockString(false) returns
            // null, which is how InternalReleaseLocks knows there is nothing to release. The
            // identifier is created on first demand only.
            if (lockIdentifier.Equals(Guid.Empty))
            {
                if (enforceCreation)
                {
                    lockIdentifier = GuidGenerator.SequentialGuid();
                }
                else
                {
                    return null;
                }
            }

            // The "N" format gives 32 hexadecimal digits without hyphens.
            return lockIdentifier.ToString("N", CultureInfo.InvariantCulture);
        }

        private void LockNewEntities(IList<IBusinessEntity> changedEntities)
        {
            // Create locks for all added items
            var addedEntities = changedEntities // For all entities
                .OfType<IAggregateRoot>() // which are aggregate roots
                .Where(entity => ((BusinessEntityBase)entity).GetRowState() == DataRowState.Added && !IsBulkEntity(entity)) // and have been added, but which are not actual bulk entity types subject to bulk locking
                .ToList(); // into list for lock acquiring -> creates entities with datarow = null, must be accessed again in loop as db values are not cached
            if (addedEntities.Count > 0)
            {
                AcquireLock(addedEntities, true);
            }
        }

        private IList<IBusinessEntity> InternalCommit(bool releaseLocks)
        {
            var commitList = Bag.GetChangesForCommit();

            // With nothing to commit, the forced flag is still cleared and locks are still
            // released if requested.
            if (commitList.Count == 0)
            {
                ForceHasChanges = false;

                if (releaseLocks)
                {
                    InternalReleaseLocks();
                }

                return commitList;
            }

            // When locks are kept after the commit, newly added aggregate roots are locked first
            // so they stay held afterwards. Bulk entities are left to the bulk handling.
            if (!releaseLocks)
            {
                LockNewEntities(commitList);
            }

            try
            {
                // When releasing, the lock string is passed to UpdateChanges. After success, only
                // the local count and identifier are reset below, and DataCache.ReleaseLocks is
                // not called.
                Bag.UpdateChanges(commitList, releaseLocks ? GetLockString(false) : null);
                ForceHasChanges = false;
            }
            catch (JaltaliaDbException ex)
            {
                // Database errors without record information are rethrown unchanged. Those with a
                // record are wrapped as a commit failure.
                if (ex.Record == UpdateRecordInformation.Empty)
                {
                    throw;
                }

                throw ExceptionBuilder.CommitFailed(ex);
            }
            catch (AggregateException ex)
            {
                // For an AggregateException, only the first inner JaltaliaDbException that carries
                // a record is wrapped. Otherwise the aggregate is rethrown as it is.
                JaltaliaDbException dbEx = ex.InnerExceptions.OfType<JaltaliaDbException>().FirstOrDefault();
                if (dbEx == null || dbEx.Record == UpdateRecordInformation.Empty)
                {
                    throw;
                }

                throw ExceptionBuilder.CommitFailed(dbEx);
            }

            if (releaseLocks)
            {
                entityLockCount = 0;
                lockIdentifier = Guid.Empty;
            }

            return commitList;
        }

        private bool InternalReleaseLocks()
        {
            if (GetLockString(false).IsNullOrEmpty())
            {
                // There is nothing to release if no locks exist
                return false;
            }

            DataCache.ReleaseLocks(this);
            lockIdentifier = Guid.Empty;
            entityLockCount = 0;

            return true;
        }

        private void InternalRollback()
        {
            // The bag is rolled back first, and then the change log and the cache are discarded.
            Bag.Rollback();
            Changes = null;
            hasChangesCache = false;
        }

        #endregion

        #region Internal proxies

        internal void CheckForInvalidThreadAccess()
        {
            if (FrameworkConfig.LogThreadAccessForContext &&
                creationThreadId != Environment.CurrentManagedThreadId &&
                Logger.IsWarnEnabled)
            {
                // This only logs a warning, and only when LogThreadAccessForContext is set. The
                // access itself is never blocked.
                Logger.WarnFormat("Invalid thread access - Owner: {0} - Current: {1} - Stack: {2}", creationThreadId, Environment.CurrentManagedThreadId, new StackTrace(fNeedFileInfo: true));
            }
        }
        #endregion

        #region Transaction handling

        public bool TryValidate(
            [MaybeNullWhen(true), NotNullWhen(false)] out IDictionary<IBusinessEntity, IDictionary<string, IImmutableList<Exception>>> errors)
        {
            // The entities are copied into an array first, so validation that adds or removes
            // entities does not disturb the loop. Only BusinessEntityBase instances are validated.
            IBusinessEntity[] entities = this.OfType<BusinessEntityBase>().ToList().Cast<IBusinessEntity>().ToArray();
            errors = null;
            foreach (var entity in entities)
            {
                if (!((BusinessEntityBase)entity).TryValidate(
                    EntityValidationAction.CommittingEntity,
                    shouldValidateReadOnlyProperties: true,
                    out var entityErrors))
                {
                    if (errors == null)
                    {
                        errors = new Dictionary<IBusinessEntity, IDictionary<string, IImmutableList<Exception>>>();
                    }

                    errors.Add(entity, entityErrors);
                }
            }

            // errors stays null when every entity is valid, so true comes with a null dictionary.
            return errors == null;
        }
        
        /// <summary>
        /// Finally stores all changes made through all serviced entities which are still handled by this context. This operation may throw
        /// exceptions in case of locking failures.
        /// </summary>
        /// <param name="releaseLocks">Determines if locks should be released or not.</param>
        /// <exception cref="JaltaliaException">Any kind of errors while updating the entities or trying to create child entities.</exception>
        public void Commit(bool releaseLocks)
        {
            using (WaitCursorOperation.Create(null))
            {
                var action = releaseLocks ? DataContextAction.CommitFinal : DataContextAction.CommitTemporary;

                CheckTransaction(InternalErrors.CannotCommit);

                // Delayed locks are dispatched before the save point and before the state changes.
                // If any of them fail, the exception leaves the context in Default with nothing
                // changed, and the failed entities stay queued for another attempt.
                DispatchDelayedEntityLocks();

                // The save point must be created before the state changes to InCommit, because
                // CreateSavePoint runs CheckTransaction, which throws for any state other than
                // Default.
                var savePoint = CreateSavePoint();
                SetState(DataContextState.InCommit);

                try
                {
                    // Log changes
                    LogDebug(DataContextAction.PrepareCommit);

                    IList<IBusinessEntity> entities;
                    try
                    {
                        // The list that is returned is passed on to CommitEvent and to the entity
                        // notifications.
                        entities = InternalCommit(releaseLocks);
                    }
                    catch (Exception ex)
                    {
                        LogException(ex);
                        // The rollback to the save point runs in the InRollback state. The state
                        // is then set back to Default before CommitFailedEvent is published, so
                        // handlers see a usable context. The outer finally sets Default once more,
                        // which changes nothing.
                        SetState(DataContextState.InRollback);
                        Bag.Rollback(savePoint);
                        SetState(DataContextState.Default);
                        // Subscribers are notified before the original exception is rethrown.
                        EventAggregator.Instance.GetEvent<CommitFailedEvent>().Publish(new CommitFailedEventPayload(this, ex));
                        throw;
                    }

                    // From here on, we'll stop logging all our activity without explicit reactivation
                    Changes = null;
                    hasChangesCache = false;

                    // In the Committed state, HasChanges returns the cache that was just cleared,
                    // so handlers of CommitEvent see no pending changes.
                    SetState(DataContextState.Committed);

                    try
                    {
                        EventAggregator.Instance.GetEvent<CommitEvent>().Publish(new CommitEventPayload(this, action, entities));
                    }
                    finally
                    {
                        // Entity notifications sit in the finally block, so entities are notified
                        // even when a CommitEvent subscriber throws. They run under the read side
                        // of NotificationLock to keep Dispose out.
                        if (entities.Count == 0)
                        {
                            LogDebug(action);
                        }
                        else
                        {
                            LogDebug(action, entities);

                            // Each committed entity is notified in commit order.
                            using (NotificationLock())
                            {
                                foreach (var entity in entities)
                                {
                                    entity.OnDataContextNotification(action, this);
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // Returning to Default through SetState also runs the actions that were queued
                    // during the commit.
                    SetState(DataContextState.Default);
                }

                // Committed is only raised when the commit and all notifications finished without
                // an exception, and only after the state is back to Default.
                var eventHandler = Committed;
                eventHandler?.Invoke(this, new DataContextNotificationEventArgs(this, action));
            }
        }

        /// <summary>
        /// Raised after all entity notifications have been dispatched (OnDataContextNotification has been called for each entity)
        /// and the context has returned to its default state.
        /// </summary>
        /// <remarks>Be careful not to subscribe any event handlers to this event that might be something like first chance exception handlers which just log intra-commit exceptions and swallow them. The purpose of raising this event is to indicate commit finished and we are no longer within its scope.
        /// </remarks>
        public event EventHandler<DataContextNotificationEventArgs> Committed;

        /// <summary>
        /// Creates a new savepoint which holds information about all pending changes. Disposing the savepoint without having done
        /// a rollback will cease all changes made since the savepoint was created.
        /// </summary>
        /// <returns>The created save point.</returns>
        public SavePoint CreateSavePoint()
        {
            CheckTransaction(InternalErrors.CannotCreateSavePoint);
            // The state and the update-lock rules of CheckTransaction also apply to creating save
            // points.
            return Changes.CreateSavePoint();
        }

        /// <summary>
        /// Allows to dispatch all processings applied to the context within the implicit transaction created for this operation. This operation
        /// releases any resource which may have been pending to create read-only queries. If any operation within the transaction fails,
        /// all changes made since start of the transaction are reverted, so the context is produced back to its original state before the
        /// function was called.
        /// </summary>
        /// <param name="action">Action for which all changes should be executed in same transaction.</param>
        public void ExecuteTransacted(Action action)
        {
            Check.Argument(action, nameof(action));
            CheckDisposed();

            // A save point is only taken when CheckTransaction would allow one. Nested inside a
            // commit, a rollback or a property change, none is created, and a failing action is
            // not undone here. The enclosing operation is left to handle it.
            SavePoint savePoint = Changes.IsStepComplete && updateLocks.Count == 0 && state == DataContextState.Default
                ? CreateSavePoint()
                : null;

            try
            {
                action();
            }
            catch
            {
                if (savePoint != null)
                {
                    // Only changes made since this call are undone. The exception is then
                    // rethrown.
                    Bag.Rollback(savePoint);
                }

                throw;
            }
        }

        /// <summary>
        /// Returns a collection of all entities which have changes.
        /// </summary>
        /// <returns>ICollection of entities which have changes.</returns>
        public IEnumerable<IBusinessEntity> GetChangedEntities()
        {
            return Bag.GetChangedEntities();
        }

        /// <summary>
        /// Locks the neutral tenant. This operation locks the neutral tenant's read-only context and creation of new neutral entities within this
        /// tenant. Once this operation has been called, read-only access to the neutral context as well as the retrieval, creation and locking
        /// of neutral entities will cause a <see cref="JaltaliaException"/>.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public void LockNeutralTenant(bool allowCreationOfTenantAwareEntities = false)
        {
            // The field is checked rather than the Changes property, so that this check does not
            // create a change log itself. The lock is only possible on an empty neutral context
            // that has never recorded changes and is not locked yet.
            if (!TenantManager.Enabled || !TenantInfo.IsNeutral || Bag.Count > 0 || changes != null || IsNeutralLocked)
            {
                throw ExceptionBuilder.InvalidOperation(InternalErrors.ContextNeutralLockImpossible);
            }

            // allowCreationOfTenantAwareEntities selects which of the two locked states is stored.
            // The lock is never lifted in this class.
            NeutralLockState = allowCreationOfTenantAwareEntities
                ? NeutralTenantLockState.LockedWithCreate
                : NeutralTenantLockState.Locked;
        }

        /// <summary>
        /// Refreshes all entities held by this context. Storage updates will not be reloaded if entities have changes.
        /// </summary>
        /// <exception cref="JaltaliaException">Invalid data context state.</exception>
        public void Refresh()
        {
            // The refresh is logged even when the state check below rejects it.
            LogDebug(DataContextAction.Refresh);
            CheckTransaction(InternalErrors.CannotRefresh);
            Bag.Refresh();
        }

        /// <summary>
        /// Rolls back all changes, so the context is resetted to the state of the last commit or creation.
        /// </summary>
        /// <param name="releaseLocks">Determines if locks should be released or not.</param>
        /// <exception cref="JaltaliaException">Invalid data context state.</exception>
        public sealed override void Rollback(bool releaseLocks)
        {
            LogDebug(DataContextAction.Rollback);
            CheckTransaction(InternalErrors.CannotRollback);

            // HasChanges has to be read before the state becomes InRollback. In that state it
            // returns only the cached value and does not re-read the change log.
            var hadChanges = HasChanges;

            SetState(DataContextState.InRollback);
            try
            {
                if (hadChanges)
                {
                    InternalRollback();
                }

                // The forced flag is cleared even when nothing was rolled back.
                ForceHasChanges = false;

                // Bag.LockReleased and clearing the delayed locks only happen when locks actually
                // existed.
                if (releaseLocks && InternalReleaseLocks())
                {
                    Bag.LockReleased();
                    // Entities still waiting for a delayed lock are dropped together with the
                    // released locks.
                    delayedEntityLocks?.Clear();
                }
            }
            finally
            {
                // The state returns to Default even when releasing locks throws.
                SetState(DataContextState.Default);
            }
        }

        /// <summary>
        /// Rollsback all changes which were made since the given savepoint was created on this context.
        /// </summary>
        /// <param name="savePoint">Savepoint from which all pending changes should be rolled.</param>
        /// <exception cref="JaltaliaException">Invalid data context state.</exception>
        public void Rollback(SavePoint savePoint)
        {
            LogDebug(DataContextAction.SavePointRollback);
            CheckTransaction(InternalErrors.CannotRollback);
            // A null save point is rejected only after the state check.
            Check.Argument(savePoint, nameof(savePoint));

            // Rolling back to a save point that is no longer valid is refused before the state
            // changes.
            if (!savePoint.IsValid)
            {
                throw ExceptionBuilder.InvalidOperation(InternalErrors.InvalidSavePoint);
            }

            // This method does not check if any changes has happened, since the savepoint may hold information about deleted items, which haven't
            // been restored so far
            SetState(DataContextState.InRollback);

            try
            {
                Bag.Rollback(savePoint);
            }
            finally
            {
                SetState(DataContextState.Default);
            }
        }

        /// <summary>
        /// Enables the bulk commit mode for all entities of type <typeparamref name="TEntity" />.
        /// </summary>
        /// <typeparam name="TEntity">Type of entities for which bulk commit should be enabled.</typeparam>
        /// <param name="bulkSize"> Number of entities which should be committed within one commit operation </param>
        /// <param name="progressNotification"> Progress notification action. </param>
        public void EnableBulkCommit<TEntity>(int bulkSize = 1000, int bulkParallelism = 4, Action<DataContextAction, int> progressNotification = null, bool shouldSplitAggregates = false, bool shouldAcquireLocks = false)
            where TEntity : IBusinessEntity
        {
            // Both overloads share the same checks and defaults.
            EnableBulkCommit(new[] { typeof(TEntity) }, bulkSize, bulkParallelism, progressNotification, shouldSplitAggregates, shouldAcquireLocks);
        }

        /// <summary>
        /// Enables the bulk commit mode for all entities of the types in <paramref name="bulkEntityTypes" />.
        /// </summary>
        /// <param name="bulkEntityTypes"> Entity types for which bulk commit should be enabled. </param>
        /// <param name="bulkSize"> Number of entities which should be committed within one commit operation </param>
        /// <param name="progressNotification"> Progress notification action. </param>
        public void EnableBulkCommit(ICollection<Type> bulkEntityTypes, int bulkSize = 1000, int bulkParallelism = 4,
            Action<DataContextAction, int> progressNotification = null, bool shouldSplitAggregates = false, bool shouldAcquireLocks = false)
        {
            Check.Argument(bulkEntityTypes, "bulkEntityTypes");

            // All types are validated before any bulk setting is changed, so an invalid list
            // leaves the context untouched.
            Type nonBusinessEntityType = bulkEntityTypes.FirstOrDefault(type => !typeof(IBusinessEntity).IsAssignableFrom(type));
            if (nonBusinessEntityType != null)
            {
                throw ExceptionBuilder.MissingInterface<IBusinessEntity>(nonBusinessEntityType);
            }

            // EnableBulkCommit fails if any bulk type is already registered, including types added
            // through TryAddBulkEntityType. Calling TryAddBulkEntityType after EnableBulkCommit is
            // allowed.
            if (BulkEntityTypes.Any())
            {
                throw ExceptionBuilder.InvalidOperation(InternalErrors.CannotCallEnableBulkCommitTwice);
            }

            // Zero or a negative size is rejected.
            if (bulkSize <= 0)
            {
                throw ExceptionBuilder.InvalidOperation(InternalErrors.BulkSizeMustBePositive);
            }

            BulkEntityTypes.Add(bulkEntityTypes);
            BulkParallelism = bulkParallelism;
            BulkSize = bulkSize;
            progressNotifier = progressNotification;
            BulkSplitAggregates = shouldSplitAggregates;
            BulkAcquireLocks = shouldAcquireLocks;
        }

        /// <summary>
        /// Adds the specified entity type to the list of bulk entities which are allowed to be updated using the bulk lock functionality.
        /// </summary>
        /// <param name="bulkEntityType">Type which implements <see cref="IBusinessEntity"/>.</param>
        /// <returns>True if the type has been added; false if it was already registered.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool TryAddBulkEntityType(Type bulkEntityType)
        {
            Check.Argument(bulkEntityType, nameof(bulkEntityType));

            if (!typeof(IBusinessEntity).IsAssignableFrom(bulkEntityType))
            {
                throw ExceptionBuilder.MissingInterface<IBusinessEntity>(bulkEntityType);
            }

            // Registering the same type twice returns false and leaves the list unchanged.
            if (BulkEntityTypes.Contains(bulkEntityType))
            {
                return false;
            }

            BulkEntityTypes.Add(bulkEntityType);
            return true;
        }

        /// <summary>
        /// Sends all aggregated entities (stored within delayed lock list) for lock acquiring, in case <see cref="UseDelayedEntityLocks"/> is activated.
        /// </summary>
        public void DispatchDelayedEntityLocks()
        {
            // A null list, which means delayed locks are off, and an empty list both return
            // without doing anything.
            if (delayedEntityLocks.IsNullOrEmpty())
            {
                return;
            }

            // The list is cleared and then refilled with only the failed entities. A later
            // dispatch, or switching UseDelayedEntityLocks off, retries just those before the
            // exception is thrown.
            IDictionary<IAggregateRoot, LockInfo> lockFailed = AcquireLockCore(delayedEntityLocks);
            delayedEntityLocks.Clear();

            if (lockFailed.Any())
            {
                // Only the entities whose locks failed go back into the list.
                delayedEntityLocks.Add(lockFailed.Keys);
                FireIfLocksFailed(lockFailed);
                ThrowIfLocksFailed(lockFailed);
            }
        }

        #endregion

        #region Implementation of setter for context state

        /// <summary>
        /// Sets the context state to the value given.
        /// </summary>
        /// <param name="newState">State which should be set.</param>
        internal void SetState(DataContextState newState)
        {
            // The state is set before the delayed actions run, so they run only once it is no
            // longer locked.
            state = newState;

            // Some actions should be delayed after a state has returned to the default state, like firing notifications
            ExecuteDelayedActions();
        }

        #endregion

        #region Bulk helpers
        /// <summary>
        /// The cheap Any() check comes first. A child entity counts as a bulk entity when its
        /// aggregate root's type is registered, even if its own type is not.
        /// </summary>
        internal bool IsBulkEntity(IBusinessEntity entity) => BulkEntityTypes.Any() && entity != null && IsBulkEntityCore(entity);
        private bool IsBulkEntityCore(IBusinessEntity entity) =>
            BulkEntityTypes.Any(type => type.IsAssignableFrom(entity.GetType())) || entity is IAggregated aggregated && BulkEntityTypes.Any(type => type.IsAssignableFrom(aggregated.AggregateRoot.GetType()));

        internal void DoNotifyBulkProgress(DataContextAction action, int count) => progressNotifier?.Invoke(action, count);

        #endregion

        #region BusinessEntityBase service members

        /// <summary>
        /// Both the entity and the member are compared by reference.
        /// </summary>
        internal bool IsChanging(IBusinessEntity entity, IMemberInfo memberInfo) => updateLocks.Any(item => item.Entity == entity && item.MemberInfo == memberInfo);

        #endregion

        #region Private member aggregation

        internal void CleanupAggregatesWithChanges()
        {
            aggregatesWithChanges = null;
        }

        /// <summary>
        /// The set contains each root with changes plus the roots of changed children, so a root
        /// appears once even with several changed children. It is cached until
        /// CleanupAggregatesWithChanges resets it.
        /// </summary>
        private ISet<IAggregateRoot> GetAggregatesWithChanges()
        {
            var allItems = Bag.GetAll();

            // Only aggregate roots that report changes themselves are collected here.
            var aggregateRootsWithChanges = allItems.OfType<IAggregateRoot>().Where(item => item.HasChanges).ToHashSet();

            // Changed children add their roots, and the set ignores roots that are already
            // present.
            foreach (var childWithChanges in allItems.OfType<IAggregated>().Where(item => item.HasChanges))
            {
                aggregateRootsWithChanges.Add(childWithChanges.AggregateRoot);
            }

            return aggregateRootsWithChanges;
        }
        #endregion
    }
}
