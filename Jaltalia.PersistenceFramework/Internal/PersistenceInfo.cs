/*
 * Holds the persistence metadata for one data holder type: its mapped members, entity types, key,
 * table, sequence, aggregate and special-field roles. Registration overloads fill static slots,
 * several of them first-wins through Interlocked.CompareExchange. Guarded accessors call
 * EnsureInitialized first, which runs EntityTypeInspector.InspectDataHolderType once under the
 * shared inspector lock. Column metadata comes later: EnsureMetadataLoaded runs a SingleQuery
 * through DataCache, and MetadataArrived feeds each column to its member and validates the primary
 * key. Reset clears the metadata flags but keeps registrations, so the next EnsureMetadataLoaded
 * queries the database again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using Jaltalia.Data.Interfaces;
using Jaltalia.Diagnostics;
using Jaltalia.Internal;
using Jaltalia.Reflection;

namespace Jaltalia.PersistenceFramework.Internal;

/// <summary>
/// Each closed generic type has its own copy of every static field below, so registrations for one
/// data holder never mix with another's.
/// </summary>
internal static class PersistenceInfo<TData> where TData : class, new()
{
	/// <summary>
	/// Keyed by database field name; Add keeps the first member registered for a name and silently
	/// ignores later ones.
	/// </summary>
	private static readonly Dictionary<string, DataMemberInfoBase<TData>> dataMemberInfos = new(11);

	/// <summary>
	/// Several entity types may share this data holder; GetEntityInfo tells them apart through
	/// their discriminators.
	/// </summary>
	private static readonly List<IEntityInfo<TData>> entityInfos = new(1);

	/// <summary>
	/// Created lazily by the first sequence registration; while null, GetSequenceInfo returns null.
	/// </summary>
	private static Dictionary<RuntimeTypeHandle, SequenceInfo<TData>> sequenceInfos;

	/// <summary>
	/// Keyed by child type; a second child with the same type makes AddAggregateChild throw.
	/// </summary>
	private static ConcurrentDictionary<RuntimeTypeHandle, IAggregateInfo> aggregateChildren;

	/// <summary>
	/// When set, the type counts as aggregated and the root's master, setup and transactional flags
	/// replace this type's own.
	/// </summary>
	private static IAggregateInfo aggregateInfo;

	private static AutoIncrementInfo<TData> autoIncInfo;

	private static PrimaryKeyDefinition<TData> primaryKeyDefinition;

	private static RefreshInfo<TData> refreshInfo;

	private static TablePersistenceInfo<TData> tableInfo;
	private static ITenantFieldInfo<TData> tenantField;
	private static IIsAnonymizedMemberInfo<TData> isAnonymizedField;
	private static ISaltStringMemberInfo<TData> saltField;
	/// <summary>
	/// Set only by MetadataArrived for a column marked as pseudo-delete; stays null when the table
	/// has none.
	/// </summary>
	private static PseudoDeletedColumnInfo deletedColumnInfo;

	/// <summary>
	/// Set once the metadata query has run; with HasMetadata it forms the lock-free fast path of
	/// EnsureMetadataLoaded.
	/// </summary>
	private static bool wasMetadataRequested;

	private static bool isSetup;

	private static bool isMaster;

	/// <summary>
	/// Doubles as the initialization flag: it becomes non-null only after Initialize has returned.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private static Object syncRoot;

	#region Properties

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private static Object SyncRoot
	{
		// Every lock on SyncRoot therefore triggers type inspection first.
		get
		{
			EnsureInitialized();
			return syncRoot;
		}
	}

	#endregion

	#region Methods

	/// <summary>
	/// Double-checked locking: syncRoot is assigned after Initialize, so another thread cannot see
	/// initialization as done while inspection is still running.
	/// </summary>
	private static void EnsureInitialized()
	{
		if ( syncRoot == null ) {
			lock ( AssemblyInspector.SyncRoot ) {
				if ( syncRoot == null ) {
					Initialize();
					syncRoot = new Object();
				}
			}
		}
	}

	private static void Initialize()
	{
		EntityTypeInspector.InspectDataHolderType( typeof(TData).TypeHandle );
	}

	#endregion

	#region Package Methods

	/// <summary>
	/// Besides storing the member, checks whether it plays the tenant, anonymized-flag or salt
	/// role, each of which may be held by one member only.
	/// </summary>
	internal static void Add(DataMemberInfoBase<TData> memberInfo)
	{
		if ( dataMemberInfos.ContainsKey( memberInfo.DbFieldName ) ) {
			return;
		}

		dataMemberInfos.Add( memberInfo.DbFieldName, memberInfo );

		SetSingleField( ref tenantField, memberInfo, () => InternalErrors.DuplicateTenantField );
		SetSingleField( ref isAnonymizedField, memberInfo, () => InternalErrors.DuplicateIsAnonymizedField );
		SetSingleField( ref saltField, memberInfo, () => InternalErrors.DuplicateSaltField );
	}

	/// <summary>
	/// Does nothing when the member does not implement TFieldInfo. Otherwise stores it atomically
	/// if the slot is empty; adding the same instance again is accepted, but a different instance
	/// throws with both member names, e.g. two members implementing ITenantFieldInfo raise
	/// DuplicateTenantField.
	/// </summary>
	private static void SetSingleField<TFieldInfo>(ref TFieldInfo fieldInfo, DataMemberInfoBase<TData> memberInfo, Func<string> getErrorMessage)
		where TFieldInfo : class, IFieldInfo
	{
		if ( memberInfo is not TFieldInfo newInfo ) {
			return;
		}

		var oldInfo = Interlocked.CompareExchange( ref fieldInfo, newInfo, null );
		if ( oldInfo is null || oldInfo == newInfo ) {
			return;
		}

		var cause = getErrorMessage();
		throw ExceptionBuilder.InvalidOperation( cause, oldInfo.MemberName, newInfo.MemberName );
	}

	internal static void Add(IEntityInfo<TData> entityInfo)
	{
		lock ( entityInfos ) {
			entityInfos.Add( entityInfo );
		}
	}

	/// <summary>
	/// The first sequence registered for a business object type handle wins; later ones for that
	/// handle are ignored.
	/// </summary>
	internal static void Add(SequenceInfo<TData> sequenceInfo)
	{
		LazyInitializer.EnsureInitialized( ref sequenceInfos );

		if ( !sequenceInfos.ContainsKey( sequenceInfo.BusinessObjectTypeHandle ) ) {
			sequenceInfos.Add( sequenceInfo.BusinessObjectTypeHandle, sequenceInfo );
		}
	}

	/// <summary>
	/// The first table info wins and later ones are dropped without error, unlike primary key
	/// definitions, which throw.
	/// </summary>
	internal static void Add(TablePersistenceInfo<TData> tablePersistenceInfo)
	{
		Interlocked.CompareExchange( ref tableInfo, tablePersistenceInfo, null );
	}

	/// <summary>
	/// A second key definition throws MultiplePrimaryKeyInfos instead of being ignored.
	/// </summary>
	internal static void Add(PrimaryKeyDefinition<TData> keyDefinition)
	{
		if ( Interlocked.CompareExchange( ref primaryKeyDefinition, keyDefinition, null ) is not null ) {
			throw InvalidOperation( InternalErrors.MultiplePrimaryKeyInfos );
		}
	}

	internal static void Add(SetupPersistenceInfo<TData> setupPersistenceInfo)
	{
		// A null argument clears the setup flag again.
		isSetup = setupPersistenceInfo is not null;
	}

	internal static void Add(RefreshInfo<TData> refreshInformation)
	{
		Interlocked.CompareExchange( ref refreshInfo, refreshInformation, null );
	}

	internal static void Add(AutoIncrementInfo<TData> autoIncrementInfo)
	{
		Interlocked.CompareExchange( ref autoIncInfo, autoIncrementInfo, null );
	}

	internal static void Add(IAggregateInfo aggregateInformation)
	{
		Interlocked.CompareExchange( ref aggregateInfo, aggregateInformation, null );
	}

	internal static void AddAggregateChild(IAggregateInfo aggregateInformation)
	{
		LazyInitializer.EnsureInitialized( ref aggregateChildren );

		if ( !aggregateChildren.TryAdd( aggregateInformation.ChildType, aggregateInformation ) ) {
			// The exception names the child's table, not its type.
			throw ExceptionBuilder.DuplicateTable( aggregateInformation.ChildTable.Identifier );
		}
	}
	#endregion

	#region Properties
	internal static IAggregateInfo AggregateRootInfo
	{
		get
		{
			EnsureInitialized();

			return aggregateInfo;
		}
	}

	internal static ICollection<IAggregateInfo> AggregateChildInfo
	{
		get
		{
			EnsureInitialized();

			// Null, not an empty collection, when no child was registered.
			return aggregateChildren?.Values;
		}
	}

	/// <summary>
	/// Null when no auto-increment info exists; otherwise metadata is loaded first. Also null when
	/// the incrementor does not implement IFieldInfo.
	/// </summary>
	internal static IFieldInfo AutoIncField
	{
		get
		{
			EnsureInitialized();

			if ( autoIncInfo is null ) {
				return null;
			}

			EnsureMetadataLoaded();

			return autoIncInfo.Incrementor as IFieldInfo;
		}
	}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	internal static DatabaseDetails DatabaseInfo
	{
		// Does not call EnsureInitialized. If no table info exists yet, asks the type's own
		// PersistenceAttribute (not inherited ones) to create the framework info, which may
		// register it; without any, returns details built from empty names and the SqlServer type.
		get
		{
			if ( tableInfo is null ) {
				var persistenceAttribute = typeof(TData).GetCustomAttributes<PersistenceAttribute>( false ).FirstOrDefault();
				persistenceAttribute?.CreatePersistenceFrameworkInfo( typeof(TData), null );
			}

			// IsCaseSensitive and IsReadOnly read these details, so they also work for types
			// without table info.
			return tableInfo?.DatabaseInfo ?? new DatabaseDetails( String.Empty, true, true, DatabaseType.SqlServer, String.Empty, String.Empty );
		}
	}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	internal static IEnumerable<DataMemberInfoBase<TData>> DataMembers
	{
		get
		{
			EnsureInitialized();

			return dataMemberInfos.Values;
		}
	}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	internal static PseudoDeletedColumnInfo DeletedColumnInfo
	{
		get
		{
			EnsureMetadataLoaded();

			// Null when no column was marked as pseudo-delete.
			return deletedColumnInfo;
		}
	}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	internal static IList<IEntityInfo<TData>> EntityInfos
	{
		get
		{
			EnsureInitialized();

			return entityInfos;
		}
	}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	internal static Boolean HasMetadata
	{
		// Set by MetadataArrived and cleared by Reset.
		get;
		private set;
	}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	internal static Boolean HasAllRecords
	{
		// Set only for setup types by LastRecordArrived.
		get;
		private set;
	}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	internal static Boolean IsAggregated
	{
		get
		{
			EnsureInitialized();

			return aggregateInfo is not null;
		}
	}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	internal static Boolean IsCaseSensitive => DatabaseInfo.IsCaseSensitive;

	internal static Boolean IsLocalizationTable
	{
		get;
		set;
	}

	internal static Boolean IsMaster
	{
		get
		{
			EnsureInitialized();
			// The setter only matters for types that are not aggregated, since the root's flag
			// wins otherwise.
			return aggregateInfo?.IsRootMaster ?? isMaster;
		}
		set
		{
			isMaster = value;
		}
	}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	internal static Boolean IsReadOnly => DatabaseInfo.IsReadOnly;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	internal static Boolean IsSetup
	{
		get
		{
			EnsureInitialized();
			return aggregateInfo?.IsRootSetup ?? isSetup;
		}
	}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	internal static Boolean IsTransactional
	{
		get
		{
			EnsureInitialized();
			// Without an aggregate, a type is transactional exactly when it is neither master nor
			// setup.
			return aggregateInfo?.IsRootTransactional ?? ( !isMaster && !isSetup );
		}
	}

	/// <summary>
	/// Always false while TenantManager is disabled, even if a tenant member exists; otherwise true
	/// when this type has a tenant member or its aggregate root table is tenant-aware.
	/// </summary>
	internal static Boolean IsTenantAware
	{
		get
		{
			if ( !TenantManager.Enabled ) {
				return false;
			}

			if ( tenantField is not null ) {
				return true;
			}

			return aggregateInfo?.RootTable.IsTenantAware ?? false;
		}
	}

	internal static Boolean HasTenantMember => tenantField is not null;

	internal static Boolean IsView
	{
		get;
		set;
	}

	internal static Boolean HasUnlimitedLocks
	{
		get;
		set;
	}

	internal static Boolean HasNoLocks
	{
		get;
		set;
	}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	internal static PrimaryKeyDefinition<TData> PrimaryKey
	{
		// Loads metadata only when no key was registered, because MetadataArrived builds one from
		// the key members during validation; throws if there is still none.
		get
		{
			EnsureInitialized();

			if ( primaryKeyDefinition is null ) {
				EnsureMetadataLoaded();
			}

			if ( primaryKeyDefinition is null ) {
				throw InvalidOperation( InternalErrors.NoPrimaryKeyInfo );
			}

			return primaryKeyDefinition;
		}
	}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	internal static RefreshInfo<TData> RefreshInfo
	{
		get
		{
			// Types without a registered refresh info get a default one on first access.
			lock ( SyncRoot ) {
				refreshInfo ??= new RefreshInfo<TData>();
			}

			return refreshInfo;
		}
	}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	internal static TablePersistenceInfo<TData> TableInfo
	{
		get
		{
			EnsureInitialized();

			if ( tableInfo is null ) {
				// Unlike DatabaseInfo, this accessor throws instead of falling back.
				throw InvalidOperation( InternalErrors.NoTableInfo );
			}

			return tableInfo;
		}
	}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	internal static ITenantFieldInfo<TData> TenantField
	{
		get
		{
			EnsureInitialized();

			return tenantField;
		}
	}

	#endregion


	#region Package methods

	private static void CheckMetadata()
	{
		if ( !HasMetadata ) {
			throw InvalidOperation( InternalErrors.NoMetadataArrived );
		}
	}

	/// <summary>
	/// Always returns true or throws. Under the lock, metadata that already arrived through another
	/// query is accepted without a new query. If a query ran earlier but metadata never arrived, no
	/// new query is made and CheckMetadata throws.
	/// </summary>
	internal static Boolean EnsureMetadataLoaded()
	{
		if ( HasMetadata && wasMetadataRequested ) {
			return true;
		}

		lock ( SyncRoot ) {
			if ( !wasMetadataRequested ) {
				if ( HasMetadata ) {
					return true;
				}

				// Setup types load their rows with the metadata; every other type asks for the metadata only.
				var option = IsSetup
					? MetadataOption.IncludeMetadata
					: MetadataOption.OnlyMetadata;
				var query = new SingleQuery<TData>( option );
				// Storing the result is expected to deliver the table metadata to MetadataArrived;
				// CheckMetadata after the lock verifies it did.
				var queryResult = DataCache.ExecuteQuery( query );
				queryResult.StoreQueryResult();

				// Set only after the result is stored, so a failing query leaves the flag false
				// and the next call tries again.
				wasMetadataRequested = true;
			}
		}

		CheckMetadata();

		return true;
	}

	/// <summary>
	/// Skips abstract infos, keeps the first default-discriminator info as fallback, and lets a
	/// matching non-default info replace it. Example: A default, B matches, C matches: B replaces
	/// A, then C finds B already chosen and AmbiguousDiscriminator is thrown. Returns null when
	/// nothing fits.
	/// </summary>
	private static IEntityInfo<TData> GetEntityInfo(TData current)
	{
		IEntityInfo<TData> defaultInfo = null;

		foreach ( var info in entityInfos ) {
			if ( info.IsAbstract ) {
				continue;
			}

			if ( info.HasDefaultDiscriminator ) {
				defaultInfo ??= info;

				continue;
			}

			if ( !info.Discriminator.Matches( current ) ) {
				continue;
			}

			if ( defaultInfo is not null && !defaultInfo.HasDefaultDiscriminator ) {
				throw InvalidOperation( InternalErrors.AmbiguousDiscriminator );
			}

			defaultInfo = info;
		}

		return defaultInfo;
	}

	/// <summary>
	/// Strips a trailing "Data" from the type name for error messages, e.g. CustomerData becomes
	/// Customer.
	/// </summary>
	private static String GetObjectName()
	{
		var objectName = typeof(TData).Name;
		if ( objectName.EndsWith( "Data", StringComparison.Ordinal ) ) {
			objectName = objectName.Substring( 0, objectName.Length - "Data".Length );
		}

		return objectName;
	}

	private static Exception InvalidOperation(String cause)
	{
		return ExceptionBuilder.InvalidOperation( cause, GetObjectName() );
	}

	private static Exception InvalidOperation(String cause, String parameter)
	{
		return ExceptionBuilder.InvalidOperation( cause, GetObjectName(), parameter );
	}

	/// <summary>
	/// Collects the key members ordered by key index. When a key definition was registered earlier,
	/// the symmetric difference lists members found in only one of the two sets, joined with "+",
	/// and throws if any exist.
	/// </summary>
	private static void ValidatePrimaryKeyInfo()
	{
		CheckMetadata();

		IEnumerable<DataMemberInfoBase<TData>> keyInfos;
		lock ( SyncRoot ) {
			// The query is lazy: it runs later, when the key definition and the HashSet enumerate
			// it.
			keyInfos = dataMemberInfos.Values.Where( x => x.IsPrimaryKeyField ).OrderBy( x => x.PrimaryKeyFieldIndex );
		}

		lock ( SyncRoot ) {
			primaryKeyDefinition ??= new PrimaryKeyDefinition<TData>( keyInfos );
		}

		var invalidFields = new HashSet<DataMemberInfoBase<TData>>( keyInfos );
		invalidFields.SymmetricExceptWith( primaryKeyDefinition );

		if ( invalidFields.Count > 0 ) {
			throw InvalidOperation( InternalErrors.PrimaryKeyFieldMismatch, String.Join( "+", invalidFields.Select( f => f.DbFieldName ) ) );
		}
	}

	/// <summary>
	/// Members compare one by one; with no registered members any two non-null instances count as
	/// equal.
	/// </summary>
	internal static Boolean AreEqual(TData first, TData second)
	{
		if ( ReferenceEquals( first, second ) ) {
			return true;
		}

		if ( first is null || second is null ) {
			return false;
		}

		return dataMemberInfos.Values.All( member => member.EqualsValue( first, second, false ) );
	}

	/// <summary>
	/// A member-level three-way merge: a member takes the source value only where the target still
	/// equals the comparand. Example: target.Name equal to comparand.Name gets source.Name; a
	/// target Name already changed is kept.
	/// </summary>
	internal static void CompareAndExchangeValues(TData target, TData source, TData comparand)
	{
		foreach ( var member in dataMemberInfos.Values ) {
			if ( member.EqualsValue( target, comparand, false ) ) {
				member.CopyValue( source, target );
			}
		}
	}

	/// <summary>
	/// The comparison is ordinal and therefore case-sensitive.
	/// </summary>
	internal static void CheckTableName(String tableName)
	{
		var identifier = TableInfo.Identifier;
		if ( StringComparer.Ordinal.Equals( tableName, identifier.ToString() ) ) {
			return;
		}

		throw ExceptionBuilder.DataOutOfRange( InternalErrors.TableIdentifierDoesNotMatchQuery, tableName, identifier );
	}

	/// <summary>
	/// An ICloneable implementation wins; otherwise only registered members are copied, and the
	/// rest keep the values new TData gives them.
	/// </summary>
	internal static TData Clone(TData data)
	{
		if ( data is ICloneable cloneable ) {
			return (TData)cloneable.Clone();
		}

		var clone = new TData();
		foreach ( var mem in dataMemberInfos.Values ) {
			mem.CopyValue( data, clone );
		}

		return clone;
	}

	internal static TData CreateData(IAggregateRoot aggregateRoot, DataContext context)
	{
		EnsureMetadataLoaded();

		// A neutral-locked context takes the current tenant from TenantManager instead of its own.
		var tenantInfo = context.IsNeutralLocked ? TenantManager.CurrentTenantInfo : context.TenantInfo;
		// Tenant-aware rows cannot be created for the neutral tenant while the neutral lock is
		// held.
		if ( IsTenantAware && tenantInfo.IsNeutral && context.NeutralLockState == NeutralTenantLockState.Locked ) {
			throw ExceptionBuilder.InvalidFrameworkUsage( InternalErrors.TenantNeutralCannotCreate );
		}

		var newData = new TData();
		foreach ( var mem in dataMemberInfos.Values ) {
			mem.SetDefault( newData );
		}

		SetSpecialFields( newData, aggregateRoot, tenantInfo );

		return newData;
	}

	/// <summary>
	/// When no entity info fits, the exception lists every field with its database value to show
	/// why no discriminator matched.
	/// </summary>
	internal static Type GetBusinessEntityType(TData current)
	{
		lock ( SyncRoot ) {
			var typedInfo = GetEntityInfo( current );
			if ( typedInfo is not null ) {
				return typedInfo.EntityType;
			}
		}

		var dataInfo = new StringBuilder( InternalErrors.EntityTypeNotFound.FormatWith( TableInfo.Identifier.Identifier ) );
		foreach ( var mem in dataMemberInfos.Values ) {
			dataInfo.AppendLine().Append( mem.DbFieldName ).Append( " = " ).Append( mem.GetDbValue( current ) );
		}

		throw ExceptionBuilder.InvalidOperation( dataInfo.ToString() );
	}

	internal static DataMemberInfoBase<TData> GetMemberInfoForField(String dbFieldName)
	{
		EnsureInitialized();

		dataMemberInfos.TryGetValue( dbFieldName, out var info );

		if ( info is null ) {
			throw InvalidOperation( InternalErrors.FieldUnknown, dbFieldName );
		}

		return info;
	}

	/// <summary>
	/// Null for types that are not aggregated.
	/// </summary>
	internal static ISlimLockProvider GetRootLockProvider()
	{
		if ( !IsAggregated ) {
			return null;
		}

		return aggregateInfo.RootTable.LockProvider;
	}

	/// <summary>
	/// Looks for a sequence registered for the exact entity type, then falls back to one registered
	/// under the empty type handle.
	/// </summary>
	internal static SequenceInfo<TData> GetSequenceInfo(Type entityType)
	{
		EnsureInitialized();

		if ( sequenceInfos is null ) {
			return null;
		}

		if ( sequenceInfos.TryGetValue( entityType.TypeHandle, out var sequenceInfo ) ) {
			return sequenceInfo;
		}

		// Typeless access to sequences
		return sequenceInfos.TryGetValue( DataCache.EmptyTypeHandle, out sequenceInfo ) ? sequenceInfo : null;
	}

	/// <summary>
	/// An outdated row refreshes unless the type is aggregated. Otherwise setup and master types
	/// never refresh, transactional types only when auto-refresh is enabled and their refresh info
	/// allows it.
	/// </summary>
	internal static Boolean MustRefresh(RowManager<TData> rowManager)
	{
		// when the data is part of an aggregate, we update the entire aggregate
		if ( aggregateInfo is not null ) {
			return false;
		}

		if ( rowManager.IsOutdated ) {
			return true;
		}

		if ( isSetup ) {
			return false;
		}

		if ( isMaster || !FrameworkConfig.Cache.AutoRefreshTransactionalData ) {
			return false;
		}
		return !RefreshInfo.MustNeverRefresh;
	}

	internal static void Reset()
	{
		// Registrations such as the key definition and pseudo-delete column are kept; only the
		// metadata flags are cleared, so MetadataArrived processes the next metadata again.
		HasMetadata = wasMetadataRequested = HasAllRecords = false;
	}

	/// <summary>
	/// Returns 0 when there is no auto-increment info.
	/// </summary>
	internal static Int64 GetMaxUsedAutoIncKey(IEnumerable<RowManager<TData>> rows)
	{
		if ( autoIncInfo is null ) {
			return 0;
		}

		// We do not return detached rows
		var filteredRows = rows.Where( row => row.RowState != DataRowState.Detached );

		// Deleted rows still count only when several entity types share the table and the
		// incrementor is part of the key; with one entity info, PrimaryKey is not evaluated at
		// all.
		if ( entityInfos.Count <= 1 || !PrimaryKey.Contains( autoIncInfo.Incrementor ) ) {
			filteredRows = filteredRows.Where( row => row.RowState != DataRowState.Deleted );
		}

		return autoIncInfo.GetMaxUsedAutoIncKey( filteredRows );
	}

	internal static void SetAutoIncKey(Int64 value, TData newData)
	{
		autoIncInfo?.SetAutoIncKey( value, newData );
	}

	/// <summary>
	/// Returns the given type unchanged when no entity info belongs to it; otherwise writes that
	/// entity's default discriminator into the data.
	/// </summary>
	internal static Type SetDiscriminator(TData data, Type entityType)
	{
		var entityInfo = entityInfos.FirstOrDefault( info => info.EntityType == entityType );

		if ( entityInfo is not null ) {
			entityInfo.Discriminator?.SetDefault( data );
			return entityInfo.EntityType;
		}

		return entityType;
	}

	/// <summary>
	/// Returns the members whose SetSpecialFields reported true for this data.
	/// </summary>
	internal static IEnumerable<DataMemberInfoBase<TData>> SetSpecialFields(TData data, IAggregateRoot aggregateRoot, ITenantInfo tenantInfo)
	{
		// The ToList is required via LINQ lazy executiont otherwise the where clause below would never be executed when it comes to using the results (like sending field values as parameters).
		// The results of the lambda expression below are cached just by the call ToList() returns.
		return dataMemberInfos.Values
			.Where( info => info.SetSpecialFields( data, aggregateRoot, tenantInfo ) )
			.ToList();
	}

	internal static Boolean IsAnonymized(TData data)
	{
		// False when no member holds the anonymized-flag role.
		return isAnonymizedField != null && isAnonymizedField.IsAnonymized(data);
	}

	internal static String GetSalt(TData data)
	{
		// Null when no member holds the salt role.
		return saltField?.GetSalt(data);
	}

	internal static String GetOrCreateSalt<TEntity>(TEntity entity)
		where TEntity : BusinessEntity<TEntity, TData>, new()
	{
		return saltField?.GetOrCreateSalt<TEntity>(entity);
	}

	/// <summary>
	/// Only single-column keys are filled from a sequence; no sequence or a null sequence value
	/// returns false and leaves the key untouched.
	/// </summary>
	internal static Boolean TrySetKeyFromSequence(TData data, Type entityType)
	{
		var sequenceInfo = GetSequenceInfo( entityType );
		if ( PersistenceInfo<TData>.primaryKeyDefinition.Length == 1 && sequenceInfo is not null ) {
			var sequenceValue = sequenceInfo.GetNextValue();
			if ( sequenceValue is not null ) {
				PersistenceInfo<TData>.primaryKeyDefinition[0].SetKey( data, sequenceValue );
				return true;
			}
		}

		return false;
	}

	internal static void MetadataArrived(MetaTable metaTable)
	{
		CheckTableName( metaTable.Identifier.ToString() );

		lock ( SyncRoot ) {
			// Later arrivals are ignored until Reset clears HasMetadata.
			if ( HasMetadata ) {
				return;
			}

			if ( metaTable is null || metaTable.ColumnCount == 0 ) {
				var unitTestRunning = EnvironmentHelper.IsUnitTestRunning;
				var cause = unitTestRunning ? InternalErrors.TableNotFoundForUnitTest : InternalErrors.TableNotFound;
				throw InvalidOperation( cause, TableInfo.Identifier.ToString() );
			}

			HasMetadata = true;

			// Members get the fallback flag only for the system user on tables that log only
			// manual changes.
			var fallback = FrameworkConfig.IsSystemUser && metaTable.LogOnlyManualChanges;

			// Ensure TData all fields are mapped, otherwise PrimaryKey infos will not be set.
			foreach ( var mc in metaTable.Columns ) {
				if ( dataMemberInfos.TryGetValue( mc.Name, out var memberInfo ) ) {
					// Columns without a matching member are skipped here, except key columns,
					// which the check below rejects.
					memberInfo.MetadataArrived( mc, fallback );
				}

				if ( mc.IsPseudoDeleteColumn ) {
					deletedColumnInfo = new PseudoDeletedColumnInfo( mc );
				}
			}

			// HasMetadata is already true here, so the metadata check inside validation passes.
			ValidatePrimaryKeyInfo();

			// Every key column of the table must map to a member; the first unmapped one throws
			// KeyFieldUnknown with its column name.
			foreach ( var mc in metaTable.Columns.Where( mc => mc.PrimaryKeyIndex >= 0 ) ) {
				if ( !dataMemberInfos.TryGetValue( mc.Name, out var memberInfo ) ) {
					throw InvalidOperation( InternalErrors.KeyFieldUnknown, mc.Name );
				}
			}
		}
	}

	internal static void LastRecordArrived()
	{
		// Only setup types are marked as fully loaded.
		if ( IsSetup ) {
			HasAllRecords = true;
		}
	}

	internal static TData ReadXmlData(XmlReader reader)
	{
		CheckMetadata();

		var newData = default( TData );

		// An element without attributes yields null rather than an empty data holder.
		if ( reader.MoveToFirstAttribute() ) {
			// We need to ensure that read operation will not fail because of a missing value,
			// hence we provide a non-null data holder.
			newData = new TData();

			// When deserializing data holders indirectly (via WCF), the details of the previous item are available.
			// Hence we have to reset them to their default value.
			foreach ( var mem in dataMemberInfos.Values ) {
				if ( !mem.IsNullable ) {
					mem.SetDefault( newData );
				}
			}

			// Attributes without a matching member are skipped; the reader ends on the last
			// attribute.
			do {
				if ( dataMemberInfos.TryGetValue( reader.Name, out var memberInfo ) ) {
					memberInfo.ReadXmlContent( newData, reader );
				}
			} while ( reader.MoveToNextAttribute() );
		}

		return newData;
	}

	#endregion
}
