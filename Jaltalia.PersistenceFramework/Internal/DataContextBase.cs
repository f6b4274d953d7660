/*
 * Serves as the abstract base of data contexts for one tenant. It loads aggregate roots by key or
 * by existing entity instance, and it builds LINQ tables over them. Every lookup first checks that
 * the context is not disposing or disposed, then resolves a DataContextHelper for the entity type,
 * either the static generic helper or one found by Type at runtime. Derived classes supply the
 * state, change tracking and locking members. This base supplies the logging, the disposal checks,
 * the tenant-compatibility rules and the caller capture used for queries.
 */
namespace Jaltalia.PersistenceFramework.Internal {
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Data;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using Jaltalia.Annotations;
    using Jaltalia.Diagnostics;
    using Jaltalia.Internal;
    using Jaltalia.PersistenceFramework.Linq;
    using Jaltalia.Reflection;
    using Jaltalia.Serialization;

    public abstract class DataContextBase
    {
		#region Private Fields

		/// <summary>
		/// Shared by all contexts in the process and incremented atomically, so each instance gets
		/// a distinct identifier even when contexts are created on several threads; the first
		/// context gets 1.
		/// </summary>
		private static int idCounter;

		/// <summary>
		/// Assigned by the field initializer, which runs before the constructor body, so ToString
		/// can already use it when the constructor builds the logger.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly int identifier = Interlocked.Increment(ref idCounter);

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly JaltaliaLog logger;

		#endregion Private Fields

		#region Internal Constructors

		/// <summary>
		/// Rejects a null tenant info through Check.Argument before anything depends on it.
		/// </summary>
		internal DataContextBase(ITenantInfo tenantInfo) {
			Check.Argument(tenantInfo, nameof(tenantInfo));
			TenantInfo = tenantInfo;
			// Must follow the TenantInfo assignment, because ToString reads Tenant.DisplayName
			// through TenantInfo. The sealed ToString uses GetType(), so the logger name carries
			// the concrete derived type.
			logger = new JaltaliaLog(ToString());
		}

		#endregion Internal Constructors

		#region Public Properties

		public abstract int Count { get; }

		public abstract bool HasChanges { get; }

		public abstract DataContextState State { get; }

		/// <summary>
		/// Returns the tenant's read-only context, which need not be this instance.
		/// </summary>
		public ReadOnlyDataContext AsReadOnly => TenantInfo.ReadOnlyContext;

		/// <summary>
		/// Runs CheckWritable first, so a disposed context, or whatever a derived override rejects,
		/// throws before the cast. The cast itself throws InvalidCastException if this instance is
		/// not a DataContext.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public DataContext AsWritable {
			get {
				CheckWritable();
				return (DataContext) this;
			}
		}

		public int Identifier => identifier;

		/// <summary>
		/// Treats the Disposing state as disposed too, so CheckDisposed and the TryGet methods
		/// already refuse work while disposal is in progress.
		/// </summary>
		public bool IsDisposed {
			get {
				switch (State) {
					case DataContextState.Disposing:
					case DataContextState.Disposed:
						return true;
					default:
						return false;
				}
			}
		}

		/// <summary>
		/// Only Default, InCommit and ReadOnly are unlocked; every other state, including
		/// Disposing and Disposed, reports locked.
		/// </summary>
		public bool IsLocked {
			get {
				switch (State) {
					case DataContextState.Default:
					case DataContextState.InCommit:
					case DataContextState.ReadOnly:
						return false;
					default:
						return true;
				}
			}
		}

		public bool IsReadOnly => State == DataContextState.ReadOnly;

		/// <summary>
		/// Falls back to the shared DataContextBase log whenever the per-instance logger field is
		/// still null.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected internal JaltaliaLog Logger => logger ?? JaltaliaLog<DataContextBase>.Log;

		internal ITenantInfo TenantInfo { get; set; }
		public ITenant Tenant => TenantInfo.Tenant;

		/// <summary>
		/// The base getter follows the current thread's UI culture, and the base setter always
		/// throws ReadOnlyException; only an override can make the culture settable.
		/// </summary>
		public virtual CultureInfo UiCulture {
			get => CultureInfo.CurrentUICulture;
			set => throw new ReadOnlyException(InternalErrors.PropertyIsReadOnly.FormatWith(nameof(UiCulture), GetType()));
		}

		#endregion Public Properties

		#region Internal Methods

		internal void LogDebug(DataContextAction command) {
			Logger.Debug(command);
		}

		internal void LogDebug(DataContextAction command, string traceValue) {
			Logger.DebugFormat("{0} - {1}", command, traceValue);
		}

		/// <summary>
		/// Checks IsDebugEnabled before joining the trace strings, so the per-entity string
		/// building is skipped entirely when debug logging is off.
		/// </summary>
		internal void LogDebug(DataContextAction command, IEnumerable<IBusinessEntity> entities) {
			if (Logger.IsDebugEnabled) {
				LogDebug(command, GetTraceStrings(entities));
			}
		}

		internal void LogDebug(DataContextAction command, IDataContextAware item) {
			if (Logger.IsDebugEnabled && item != null) {
				LogDebug(command, item.TraceString);
			}
		}

		internal abstract bool AcquireLock(IAggregateRoot aggregateRoot, bool throwOnError);

		internal abstract void Add(IDataContextAware item);

		internal abstract void Deleted(IBusinessEntity entity);

		internal abstract bool Remove(IDataContextAware item);

		/// <summary>
		/// Returns its argument so callers can write "throw LogException(...)". A
		/// SilentAggregateException is logged at Info level; every other exception is logged at
		/// Error level.
		/// </summary>
		internal Exception LogException(Exception exception) {
			if (exception is SilentAggregateException) {
				Logger.Info(exception);
			}
			else {
				Logger.Error(exception);
			}

			return exception;
		}

		internal abstract void UnDeleted(IBusinessEntity entity);

		/// <summary>
		/// Casts each entity to IDataContextAware, so an entity without that interface throws
		/// InvalidCastException. For example, two entities with trace strings "A" and "B" give
		/// "A,B", and an empty sequence gives an empty string.
		/// </summary>
		internal static string GetTraceStrings(IEnumerable<IBusinessEntity> items) => string.Join(",", items.Select(entity => ((IDataContextAware) entity).TraceString));

		internal void CheckDisposed() {
			if (IsDisposed) {
				throw LogException(ExceptionBuilder.ObjectDisposed<DataContext>());
			}
		}

		/// <summary>
		/// Validates that the type implements IAggregateRoot before the lookup, so non-root types
		/// fail here rather than inside the helper.
		/// </summary>
		internal IDataContextHelper GetHelper(Type entityType) {
			CheckDisposed();

			Check.TypeIs<IAggregateRoot>(entityType);
			return DataContextHelper.GetHelper(entityType);
		}

		/// <summary>
		/// The checks run in a fixed order, and the first match wins. A disposed context or a null
		/// argument gives incompatible. The identical tenant info gives same tenant. A neutral
		/// context gives NeutralContext, even when the tested tenant info is also neutral. Only
		/// then does a neutral tested tenant give NeutralEntity.
		/// </summary>
		internal TenantCompatibility GetTenantCompatibility(ITenantInfo testTenantInfo) {
			if (IsDisposed) {
				return TenantCompatibility.IncompatibleTenant;
			}
			if (testTenantInfo == null) {
				return TenantCompatibility.IncompatibleTenant;
			}
			// Interface operands compare by reference here, so two distinct tenant-info objects
			// never count as the same tenant.
			if (testTenantInfo == TenantInfo) {
				return TenantCompatibility.SameTenant;
			}
			if (TenantInfo.IsNeutral) {
				return TenantCompatibility.NeutralContext;
			}
			if (testTenantInfo.IsNeutral) {
				return TenantCompatibility.NeutralEntity;
			}

			return TenantCompatibility.IncompatibleTenant;
		}

		/// <summary>
		/// The base runs the action at once on the calling thread; overrides may change when it
		/// runs.
		/// </summary>
		internal virtual void QueueAction(Action action) => action();

		#endregion Internal Methods

		#region Public Methods

		/// <summary>
		/// The base only rejects disposed or disposing contexts; derived contexts add their own
		/// write checks by overriding.
		/// </summary>
		public virtual void CheckWritable() {
			CheckDisposed();
		}

		[MayOmitBaseMethodCall]
		public virtual void Rollback(bool releaseLocks) {
		}

		/// <summary>
		/// Passes false, so a plain rollback keeps any acquired aggregate locks.
		/// </summary>
		public void Rollback() => Rollback(false);

		public sealed override string ToString() => $"{GetType().Name} #{identifier} ({Tenant.DisplayName})";

		#endregion Public Methods

		#region Get
		/// <summary>
		/// Maps an entity from any context to its counterpart in this one via FastInContext, after
		/// checking disposal and validating the entity.
		/// </summary>
		public IBusinessEntity Get(IBusinessEntity entity) {
			CheckDisposed();
			Check.Entity(entity);
			return entity.FastInContext(this);
		}

		public TEntity Get<TEntity>(TEntity entity) where TEntity : class, IBusinessEntity {
			CheckDisposed();
			return (TEntity) ((IBusinessEntity) JaltaliaAssert.IsNotNull(entity, nameof(entity))).FastInContext(this);
		}

		/// <summary>
		/// Uses the statically cached helper for TEntity. The final false asks for the entity
		/// without a refresh; the GetRefreshed overloads pass true.
		/// </summary>
		public TEntity Get<TEntity>(EntityKey key) where TEntity : class, IAggregateRoot {
			CheckDisposed();
			Check.Key(key);

			return DataContextHelper<TEntity>.Helper.GetEntity(key.Values, this, false);
		}

		public TEntity Get<TEntity>(params object[] keyParts) where TEntity : class, IAggregateRoot {
			CheckDisposed();
			Check.ArgumentList(keyParts, nameof(keyParts));

			return DataContextHelper<TEntity>.Helper.GetEntity(keyParts, this, false);
		}

		/// <summary>
		/// Validates the key before delegating; the disposal check then happens in the overload it
		/// calls.
		/// </summary>
		public IBusinessEntity Get(Type entityType, EntityKey key) {
			Check.Key(key);
			return Get(entityType, key.Values);
		}

		public IBusinessEntity Get(Type entityType, params object[] keyParts) {
			CheckDisposed();
			Check.ArgumentList(keyParts, nameof(keyParts));
			return GetHelper(entityType).GetEntity(keyParts, this, false);
		}
		#endregion

		#region GetRefreshed
		public TEntity GetRefreshed<TEntity>(EntityKey key) where TEntity : class, IMasterTransactionalEntity {
			CheckDisposed();
			Check.Key(key);

			return DataContextHelper<TEntity>.Helper.GetEntity(key.Values, this, true);
		}

		public TEntity GetRefreshed<TEntity>(params object[] keyParts) where TEntity : class, IMasterTransactionalEntity {
			CheckDisposed();
			Check.ArgumentList(keyParts, nameof(keyParts));

			return DataContextHelper<TEntity>.Helper.GetEntity(keyParts, this, true);
		}
		#endregion

		#region TryGet
		/// <summary>
		/// Never throws for a null or empty key or for a disposed context. It returns false with a
		/// null result instead, and the short-circuit skips the helper call.
		/// </summary>
		public bool TryGet<TEntity>([MaybeNullWhen(false), NotNullWhen(true)] out TEntity entity, params object[] keyParts) where TEntity : class, IAggregateRoot {
			entity = default;
			return !keyParts.IsNullOrEmpty() && !IsDisposed && DataContextHelper<TEntity>.Helper.TryGetEntity(keyParts, this, false, out entity);
		}

		public bool TryGet<TEntity>(EntityKey key, [MaybeNullWhen(false), NotNullWhen(true)] out TEntity entity) where TEntity : class, IAggregateRoot {
			entity = default;
			return key != null && !IsDisposed && DataContextHelper<TEntity>.Helper.TryGetEntity(key.Values, this, false, out entity);
		}

		public bool TryGet<TEntity>(TEntity entity, [MaybeNullWhen(false), NotNullWhen(true)] out TEntity result) where TEntity : class, IBusinessEntity {
			result = default;
			return entity != null && !IsDisposed && DataContextHelper<TEntity>.Helper.TryGetEntity(entity, this, out result);
		}

		public bool TryGet(IBusinessEntity entity, [MaybeNullWhen(false), NotNullWhen(true)] out IBusinessEntity result) {
			result = null;
			// The disposal check in GetHelper cannot fail here because of the preceding IsDisposed
			// test. A type that is not an aggregate root still makes Check.TypeIs throw, so this
			// TryGet can throw.
			return entity != null && !IsDisposed && GetHelper(entity.GetType()).TryGetEntity(entity, this, out result);
		}

		public bool TryGet(Type entityType, EntityKey key, [MaybeNullWhen(false), NotNullWhen(true)] out IBusinessEntity entity) {
			entity = null;
			return key != null && !IsDisposed && GetHelper(entityType).TryGetEntity(key.Values, this, false, out entity);
		}

		public bool TryGet(Type entityType, [MaybeNullWhen(false), NotNullWhen(true)] out IBusinessEntity entity, params object[] keyParts) {
			entity = null;
			return !keyParts.IsNullOrEmpty() && !IsDisposed && GetHelper(entityType).TryGetEntity(keyParts, this, false, out entity);
		}
		#endregion

		#region TryGetRefreshed
		public bool TryGetRefreshed<TEntity>([MaybeNullWhen(false), NotNullWhen(true)] out TEntity entity, params object[] keyParts) where TEntity : class, IMasterTransactionalEntity {
			entity = default;
			return !keyParts.IsNullOrEmpty() && !IsDisposed && DataContextHelper<TEntity>.Helper.TryGetEntity(keyParts, this, true, out entity);
		}

		public bool TryGetRefreshed<TEntity>(EntityKey key, [MaybeNullWhen(false), NotNullWhen(true)] out TEntity entity) where TEntity : class, IMasterTransactionalEntity {
			entity = default;
			return key != null && !IsDisposed && DataContextHelper<TEntity>.Helper.TryGetEntity(key.Values, this, true, out entity);
		}

		public bool TryGetRefreshed(Type entityType, EntityKey key, [MaybeNullWhen(false), NotNullWhen(true)] out IBusinessEntity entity) {
			entity = null;
			return key != null && !IsDisposed && GetHelper(entityType).TryGetEntity(key.Values, this, true, out entity);
		}
		#endregion

		#region GetList

		/// <summary>
		/// Returns every instance of a type, but only for setup entities, or for master entities
		/// when this context is read-only; all other cases throw InvalidOperationException.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public IList GetList(Type entityType) {
			CheckDisposed();
			Check.Argument(entityType, nameof(entityType));

			// For example, an ISetupEntity type passes in any context, while an IMasterEntity type
			// passes only when State is ReadOnly.
			if (typeof(ISetupEntity).IsAssignableFrom(entityType) ||
			    (IsReadOnly && typeof(IMasterEntity).IsAssignableFrom(entityType))) {
				return GetHelper(entityType).GetAll(this);
			}

			throw ExceptionBuilder.InvalidOperation(InternalErrors.SetupEntitiesOnly);
		}

		public IList<TEntity> GetList<TEntity>(IList<TEntity> entities) where TEntity : class, IBusinessEntity {
			CheckDisposed();
			Check.Argument(entities, nameof(entities));

			// Keeps the input order and maps each entity into this context. The result is a new
			// binding list, so changes to it do not affect the argument list.
			return entities.Select(e => ((IBusinessEntity) e).FastInContext(this)).Cast<TEntity>().ToBindingList();
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public IList<TEntity> GetList<TEntity>(ICollection<EntityKey> primaryKeys) where TEntity : class, IAggregateRoot {
			CheckDisposed();
			Check.Argument(primaryKeys, nameof(primaryKeys));

			return DataContextHelper<TEntity>.Helper.GetList(primaryKeys, this);
		}
		#endregion

		#region GetTable
		public IQueryable<TEntity> GetTable<TEntity>() where TEntity : class, IAggregateRoot {
			try {
				// Frame 1 is the method that called GetTable, and it is handed to the queryable as
				// the query's caller.
				return GetTableCore<TEntity>(new StackFrame(1).GetMethod(), default, default(int?), default(TimeSpan?));
			}
			catch {
				throw;
			}
		}

		public IQueryable<TEntity> GetTable<TEntity>(CancellationToken cancellationToken) where TEntity : class, IMasterTransactionalEntity {
			try {
				return GetTableCore<TEntity>(new StackFrame(1).GetMethod(), cancellationToken, default(int?), default(TimeSpan?));
			}
			catch {
				throw;
			}
		}

		public IQueryable<TEntity> GetTable<TEntity>(TimeSpan timeout) where TEntity : class, IMasterTransactionalEntity {
			try {
				return GetTableCore<TEntity>(new StackFrame(1).GetMethod(), default, default(int?), timeout);
			}
			catch {
				throw;
			}
		}

		public IQueryable<TEntity> GetTable<TEntity>(int maxStringLength) where TEntity : class, IMasterTransactionalEntity {
			try {
				return GetTableCore<TEntity>(new StackFrame(1).GetMethod(), default, maxStringLength, default(TimeSpan?));
			}
			catch {
				throw;
			}
		}

		public IQueryable<TEntity> GetTable<TEntity>(Type derivedEntityType) where TEntity : class, IMasterTransactionalEntity {
			try {
				var method = new StackFrame(1).GetMethod();

				// A null derived type, or one equal to TEntity, takes the direct generic path with
				// no reflection.
				if ((derivedEntityType ?? typeof(TEntity)) == typeof(TEntity)) {
					return GetTableCore<TEntity>(method, default, default(int?), default(TimeSpan?));
				}

				Check.TypeIs<TEntity>(derivedEntityType);
				// Calls GetTableCore by reflection with the derived type as its generic argument.
				// The resulting queryable is returned as IQueryable<TEntity> through the
				// covariance of IQueryable<out T>.
				return this.InvokeGeneric<IQueryable<TEntity>>(nameof(GetTableCore), new[] { derivedEntityType }, method, null, null, null);
			}
			catch {
				throw;
			}
		}

		public IQueryable<TEntity> GetTable<TEntity>(
			CancellationToken cancellationToken,
			int? maxStringLength,
			Type derivedEntityType,
			TimeSpan? timeout) where TEntity : class, IMasterTransactionalEntity {
			try {
				var method = new StackFrame(1).GetMethod();

				if ((derivedEntityType ?? typeof(TEntity)) == typeof(TEntity)) {
					return GetTableCore<TEntity>(method, cancellationToken, maxStringLength, timeout);
				}

				Check.TypeIs<TEntity>(derivedEntityType);
				return this.InvokeGeneric<IQueryable<TEntity>>(nameof(GetTableCore), new[] { derivedEntityType }, method, cancellationToken, maxStringLength, timeout);
			}
			catch {
				throw;
			}
		}

		private IQueryable<TEntity> GetTableCore<TEntity>(MethodBase caller, CancellationToken cancellationToken, int? maxStringLength, TimeSpan? timeout) where TEntity : class, IAggregateRoot {
			// Holds the AssemblyInspector lock while the queryable is created, so creation is
			// serialized with any other code that locks the same root. Every table is created with
			// the Select intention.
			lock (AssemblyInspector.SyncRoot) {
				return Queryable<TEntity>.Create(this, DataContextHelper<TEntity>.Helper, caller, LinqQueryIntention.Select, maxStringLength, cancellationToken, timeout);
			}
		}

		#endregion
	}
}
