/*
 * Resolves, for each business entity type, the helper that links it to its backing data-row type,
 * and uses that helper to fetch, list, create, materialize and resolve members of entities. The
 * one-parameter DataContextHelper<TEntity> finds the data type and reads, by reflection, the
 * Helper property of the closed two-parameter class, then stores the result lazily. The
 * two-parameter class keeps one static instance per entity/data pair and runs entity-type
 * inspection the first time Helper is read. It routes lookups through TableCache<TData> row
 * managers, which SafeInContext binds into a context. Entities are built by a static creator
 * delegate registered once, while query metadata is forwarded to PersistenceInfo<TData> and
 * EntityInfo<TEntity, TData>.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Jaltalia.ComponentModel;
using Jaltalia.Data.Interfaces;
using Jaltalia.Diagnostics;
using Jaltalia.Reflection;
using Jaltalia.PersistenceFramework.Linq;

namespace Jaltalia.PersistenceFramework.Internal
{
    /// <summary>
    /// Lets callers that know only TEntity reach the helper for its data type without naming TData
    /// as a type argument.
    /// </summary>
    internal static class DataContextHelper<TEntity> where TEntity : class, IBusinessEntity
    {
        /// <summary>
        /// Interface types are first mapped to an abstract type. If that mapping gives null, or
        /// EntityTypeInspector finds no data type, an invalid-cast error that names
        /// BusinessEntity&lt;,&gt; is thrown. Otherwise the two-parameter helper is closed over
        /// TEntity and the data type, and its static Helper property is read by reflection.
        /// </summary>
        private static IDataContextHelper<TEntity> CreateHelper()
        {
            Type type = typeof(TEntity);

            if (type.IsInterface)
            {
                type = type.InterfaceToAbstractType();
            }

            if (type == null)
            {
                throw ExceptionBuilder.InvalidCast(typeof(TEntity), typeof(BusinessEntity<,>));
            }

            var tableType = EntityTypeInspector.GetDataType(type);

            if (tableType == null)
            {
                throw ExceptionBuilder.InvalidCast(type, typeof(BusinessEntity<,>));
            }

            try
            {
                // The closed type uses typeof(TEntity), not the mapped abstract type.
                // MakeGenericType throws ArgumentException when the type arguments break the class
                // constraints, and the catch below rewraps that as an invalid cast with the inner
                // exception kept.
                return typeof(DataContextHelper<,>).MakeGenericType(typeof(TEntity), tableType).GetPropertyValue<IDataContextHelper<TEntity>>("Helper");
            }
            catch (ArgumentException ex)
            {
                throw ExceptionBuilder.InvalidCast(type, typeof(BusinessEntity<,>), ex);
            }
        }

        /// <summary>
        /// Stays null until Helper is first read. After that it holds the singleton of the matching
        /// two-parameter class.
        /// </summary>
        private static IDataContextHelper<TEntity> helper;

        internal static IDataContextHelper<TEntity> Helper 
        {
            get
            {
                // LazyInitializer stores only the first non-null result, so racing threads all get
                // the same stored instance. If CreateHelper throws, nothing is stored and the next
                // read tries again.
                return LazyInitializer.EnsureInitialized(ref helper, CreateHelper);
            }
        }

        /// <summary>
        /// Reading Helper forces type resolution and inspection. An unresolvable type surfaces as
        /// the exception from CreateHelper, not as false.
        /// </summary>
        internal static bool InspectEntityType()
        {
            return Helper != null;
        }
    }

    /// <summary>
    /// One instance exists per entity/data pair. It serves as the context helper, the query helper
    /// and the entity creator for TData, and nearly all its state lives in static caches keyed by
    /// TData or by the pair.
    /// </summary>
    internal sealed class DataContextHelper<TEntity, TData> : IDataContextHelper<TEntity>, IDataContextHelper, IEntityCreator<TData>
        where TEntity : class, IBusinessEntity<TData>
        where TData : class, new()
    {
        /// <summary>
        /// Built when the type is initialized, so the master flag set in the constructor is in
        /// place before any Helper read for this pair.
        /// </summary>
        private static readonly DataContextHelper<TEntity, TData> helper = new DataContextHelper<TEntity, TData>();
        /// <summary>
        /// Shared by every caller for this pair. It is assigned at most once, through
        /// CompareExchange, to either the row manager's factory or a fallback that always throws.
        /// </summary>
        private static Func<TData, DataContext, IAggregateRoot, TEntity> creatorDelegate;

        /// <summary>
        /// Only ever sets the flag to true. A pair whose entity is not an IMasterEntity leaves
        /// whatever value PersistenceInfo&lt;TData&gt;.IsMaster already holds.
        /// </summary>
        private DataContextHelper()
        {
            if (typeof(IMasterEntity).IsAssignableFrom(typeof(TEntity)))
            {
                PersistenceInfo<TData>.IsMaster = true;
            }
        }

        /// <summary>
        /// The flag is set only after inspection returns. If InspectBusinessEntityType throws, the
        /// flag stays false and the next Helper read runs inspection again.
        /// </summary>
        private DataContextHelper<TEntity, TData> EnsureInitialized()
        {
            if (!wasInitialized)
            {
                EntityTypeInspector.InspectBusinessEntityType<TEntity, TData>();

                wasInitialized = true;
            }

            return this;
        }

        /// <summary>
        /// False until EnsureInitialized has completed an entity-type inspection for this pair.
        /// </summary>
        private bool wasInitialized;

        /// <summary>
        /// Returns the singleton only after inspection has run, so callers can rely on the metadata
        /// it builds.
        /// </summary>
        internal static DataContextHelper<TEntity, TData> Helper 
        {
            get
            {
                return helper.EnsureInitialized();
            }
        }

        /// <summary>
        /// Builds an entity from data through the shared creator delegate, which is registered
        /// lazily on the first call.
        /// </summary>
        internal static TEntity CreateEntity(TData data, DataContext context, IAggregateRoot initRoot)
        {
            // The CreatorHelper constraint requires TEntity to derive from BusinessEntity<TEntity,
            // TData> and to have a public parameterless constructor. An interface or abstract
            // TEntity fails that check and gets the throwing fallback, so every later call raises
            // MemberAccessException.
            if (creatorDelegate == null)
            {
                // creating the helper registers the creator delegate.
                try
                {
                    // A type nested in a generic class carries the outer type parameters, so the
                    // open type takes three arguments: TEntity and TData for the outer class, then
                    // TEntity again as TConcreteEntity.
                    Activator.CreateInstance(typeof(CreatorHelper<>).MakeGenericType(typeof(TEntity), typeof(TData), typeof(TEntity)));
                }
                catch (ArgumentException)
                {
                    // fallback for when the object is not a BusinessEntity<>.
                    Interlocked.CompareExchange(ref creatorDelegate, (data, _, _2) => throw new MemberAccessException(InternalErrors.CannotCreateEntity.FormatWith(typeof(TEntity).GetShortTypeName())), null);
                }
            }

            // Once the delegate is set, later calls skip registration. When the fallback is
            // installed, this line throws for any input.
            return creatorDelegate(data, context, initRoot);
        }

        internal static bool InspectEntityType()
        {
            return Helper != null;
        }

        #region Materialize, Read, and Resolve statics

        /// <summary>
        /// Its constructor performs the registration and the instance itself is discarded. The
        /// generic constraint is what decides whether TEntity can be built directly.
        /// </summary>
        private sealed class CreatorHelper<TConcreteEntity> where TConcreteEntity : BusinessEntity<TConcreteEntity, TData>, TEntity, new()
        {
            public CreatorHelper()
            {
                // The null comparand means the first registration wins and later constructions
                // leave the existing delegate untouched.
                Interlocked.CompareExchange(ref creatorDelegate, RowManager<TData>.CreateNewEntity<TConcreteEntity>, null);
            }
        }

        /// <summary>
        /// Pushes one freshly read data object through the table cache under a write lock, then
        /// binds the resulting row into the context. An empty cache result gives null.
        /// SafeInContext reports a failure as a returned exception, which is rethrown here.
        /// </summary>
        private static TEntity Materialize(TData data, DataContextBase context, IAggregateRoot aggregateRoot)
        {
            IList<RowManager<TData>> rows;

            // The lock covers only the cache update. Binding into the context happens after the
            // lock is released. assumeCacheConsistent is false for this single incoming row.
            using (var lockState = TableCache<TData>.Lock(SlimLockState.Write))
            {
                rows = TableCache<TData>.UpdateCache(new TData[] { data }, null, assumeCacheConsistent: false);
            }

            if (rows.Count == 0)
            {
                return default;
            }

            Exception ex = rows[0].SafeInContext(context, aggregateRoot, out TEntity entity);

            if (ex != null)
            {
                throw ex;
            }

            return entity;
        }

        // Reads the next string value coming from the store into the given member.
        private static TData ReadData(TData data, DataMemberInfoBase<TData> member, IEnumerator<string> values)
        {
            // Each call consumes exactly one value. If the values run out before the table members
            // do, the internal LINQ error is raised. The same data instance is returned so that it
            // can serve as the Aggregate accumulator in MaterializeEntity.
            if (values.MoveNext())
            {
                member.ReadStringContent(data, values.Current);
            }
            else
            {
                throw ExceptionBuilder.InvalidOperation(InternalErrors.InternalLinqError);
            }

            return data;
        }

        /// <summary>
        /// Tries this entity's own info first. If that fails, every EntityInfo registered for TData
        /// is asked in turn, and the first non-null answer is returned. The result is null when
        /// none match.
        /// </summary>
        private static IMemberInfo ResolveMemberCore(string memberName)
        {
            IMemberInfo result = EntityInfo<TEntity, TData>.Instance.ResolveEntityMember(memberName);

            result ??= PersistenceInfo<TData>
                .EntityInfos
                .Select(info => info.ResolveEntityMember(memberName))
                .FirstOrDefault(member => member != null);

            return result;
        }
        #endregion

        #region IDataContextHelper<TEntity> Members

        /// <summary>
        /// Shows the short type name with its generic arguments, for diagnostics.
        /// </summary>
        public override string ToString()
        {
            return GetType().GetShortTypeNameWithParameters();
        }

        #region IInternalDataContextHelper Members

        public IDiscriminator Discriminator
        {
            get
            {
                return EntityInfo<TEntity, TData>.Discriminator;
            }
        }

        public ITableCache TableCache
        {
            get
            {
                return TableCache<TData>.Instance;
            }
        }

        public ITenantFieldInfo TenantField
        {
            get
            {
                return PersistenceInfo<TData>.TenantField;
            }
        }

        /// <summary>
        /// Loads the row by its key parts for the context's tenant, with bypassCache passed
        /// through. A missing row and a failed binding both end in EntityNotFound, and the binding
        /// exception itself is not passed on.
        /// </summary>
        public TEntity GetEntity(object[] keyParts, DataContextBase context, bool bypassCache)
        {
            Check.Context(context);

            RowManager<TData> entry = TableCache<TData>.LoadRow(keyParts, context.TenantInfo, bypassCache);

            if (entry != null && entry.SafeInContext(context, null, out TEntity entity) == null)
            {
                return entity;
            }

            throw ExceptionBuilder.EntityNotFound<TEntity>(PersistenceInfo<TData>.PrimaryKey.CreateKey(keyParts, context.TenantInfo));
        }

        /// <summary>
        /// Setup tables answer from their in-memory setup cache. Master entity types are listed in
        /// full with EntityKey.Any, but only in read-only contexts. Every other case throws
        /// SetupEntitiesOnly.
        /// </summary>
        public BusinessEntityList<TEntity> GetAll(DataContextBase context)
        {
            Check.Context(context);

            if (TableCache<TData>.Rows is SetupTableCache<TData> setupCache)
            {
                return setupCache.InContext<TEntity>(context);
            }

            if (typeof(IMasterEntity).IsAssignableFrom(typeof(TEntity)) && context.IsReadOnly)
            {
                // No key fields are passed here, so GetList receives an empty array.
                return GetList(EntityKey.Any, context);
            }

            throw ExceptionBuilder.InvalidOperation(InternalErrors.SetupEntitiesOnly);
        }

        /// <summary>
        /// Each key field must be a DataMemberInfoBase&lt;TData&gt;, because Cast throws
        /// InvalidCastException otherwise. The list is loaded without creating it anew or forcing a
        /// refresh. The `as` cast gives the FloatingReferenceRoot a null setup cache when the table
        /// is not setup-cached.
        /// </summary>
        public BusinessEntityList<TEntity> GetList(EntityKey key, DataContextBase context, params IMemberInfo[] keyFields)
        {
            Check.Argument(keyFields, nameof(keyFields));

            return keyFields
                .Cast<DataMemberInfoBase<TData>>()
                .DefineListKey()
                .LoadRowList(key, newList: false, mustRefresh: false, context)
                .InContext<TEntity>(context, new FloatingReferenceRoot(TableCache<TData>.Rows as ISetupCache));
        }

        /// <summary>
        /// Bulk form of GetList: every key's list is loaded in one call with isBulkLoading true,
        /// then each list is bound into the context.
        /// </summary>
        public IList<BusinessEntityList<TEntity>> GetLists(IList<EntityKey> keys, DataContextBase context, params IMemberInfo[] keyFields)
        {
            Check.Argument(keyFields, nameof(keyFields));

            var tableCacheLists = keyFields
                .Cast<DataMemberInfoBase<TData>>()
                .DefineListKey()
                .LoadRowLists(keys, newList: false, mustRefresh: false, context, isBulkLoading: true);

            try
            {
                // ToList forces all binding inside the try. A lazy Select would instead run after
                // BulkLoadFinished had already been called on the lists.
                return tableCacheLists.Select(list => list.InContext<TEntity>(context, new FloatingReferenceRoot(TableCache<TData>.Rows as ISetupCache))).ToList<BusinessEntityList<TEntity>>();
            }
            finally
            {
                // Runs even if binding throws, so every loaded list is told that bulk loading has
                // ended.
                foreach (var list in tableCacheLists)
                {
                    list.BulkLoadFinished();
                }
            }
        }

        /// <summary>
        /// Works in three passes: split keys into cache hits and misses, fetch the misses in one
        /// query unless the table has setup data, then build the result in the caller's order. Keys
        /// that are never found are left out.
        /// </summary>
        public IList<TEntity> GetList(ICollection<EntityKey> primaryKeys, DataContextBase context)
        {
            Check.Argument(primaryKeys, nameof(primaryKeys));
            Check.Context(context);

            // Revised keys in the caller's order, with duplicates kept, so repeated keys produce
            // repeated entities.
            List<EntityKey> sortedKeys = new List<EntityKey>(primaryKeys.Count);
            // One query parameter per distinct missing key.
            Dictionary<EntityKey, QueryObjectsParameter> remoteDataKeys = new Dictionary<EntityKey, QueryObjectsParameter>(primaryKeys.Count);
            Dictionary<EntityKey, RowManager<TData>> cachedData = new Dictionary<EntityKey, RowManager<TData>>(primaryKeys.Count);

            // True when setup data is present. Cache misses are then not queried and simply drop
            // out of the result.
            bool haveSetupData = TableCache<TData>.EnsureSetupLoaded();
            bool hasMetadata = PersistenceInfo<TData>.HasMetadata;
            // A single scratch object is reused for every key. SetAndReviseKey writes the key into
            // it and CreateQueryParameter reads it just afterwards, so those two calls must stay
            // in that order.
            TData keyData = new TData();
            var pk = PersistenceInfo<TData>.PrimaryKey;

            // Get cached records 
            foreach (EntityKey key in primaryKeys)
            {
                var revisedKey = pk.SetAndReviseKey(keyData, key);
                sortedKeys.Add(revisedKey);

                if (TableCache<TData>.TryGet(revisedKey, out RowManager<TData> entry))
                {
                    if (!cachedData.ContainsKey(revisedKey))
                    {
                        cachedData.Add(revisedKey, entry);
                    }
                }
                else
                {
                    if (!remoteDataKeys.ContainsKey(revisedKey))
                    {
                        remoteDataKeys.Add(revisedKey, pk.CreateQueryParameter(keyData, context.TenantInfo));
                    }
                }
            }

            // Get remote records.
            if (remoteDataKeys.Count > 0)
            {
                if (!haveSetupData)
                {
                    // query primary keys
                    new MultiEntityQuery<TData>(remoteDataKeys.Values).Execute();

                    // Collect the entities the query has cached.
                    foreach (EntityKey key in remoteDataKeys.Keys)
                    {
                        // Keys in remoteDataKeys were already revised in the first loop. Without
                        // metadata they are revised again before the cache lookup.
                        var revisedKey = hasMetadata ? key : pk.SetAndReviseKey(keyData, key);
                        if (TableCache<TData>.TryGet(revisedKey, out RowManager<TData> entry))
                        {
                            // A plain Add works here because each remote key missed the cache in
                            // the first loop and so is not yet in cachedData.
                            cachedData.Add(revisedKey, entry);
                        }
                    }
                }
            }

            ComponentModel.SortableBindingList<TEntity> result = new SortableBindingList<TEntity>();
            result.Suspend();

            // Build result based on caller-specified order.
            foreach (EntityKey key in sortedKeys)
            {
                // Example: for keys A, B, A where A is cached and B is not found remotely, the
                // result is [A, A]. Rows whose binding returns an exception are skipped without an
                // error.
                var revisedKey = hasMetadata ? key : pk.SetAndReviseKey(keyData, key);
                if (cachedData.TryGetValue(revisedKey, out RowManager<TData> entry) && entry.SafeInContext(context, null, out TEntity entity) == null)
                {
                    result.Add(entity);
                }
            }

            result.Resume();
            return result;
        }

        /// <summary>
        /// Each row's ItemArray is used as the key parts, so the column order must match the
        /// primary key order. The checks on the context happen in the GetList overload called
        /// below.
        /// </summary>
        public IList<TEntity> GetList(DataTable primaryKeys, DataContextBase context)
        {
            Check.Argument(primaryKeys, nameof(primaryKeys));

            List<EntityKey> keys = new List<EntityKey>(primaryKeys.Rows.Count);
            keys.Add(primaryKeys.AsEnumerable().Select(row => PersistenceInfo<TData>.PrimaryKey.CreateKey(row.ItemArray, context.TenantInfo)));

            return GetList(keys, context);
        }

        /// <summary>
        /// Tables without metadata have nothing to invalidate. An empty key list becomes null
        /// before it is passed on. Without key fields the whole table's rows are invalidated;
        /// otherwise only the row lists keyed by those fields are.
        /// </summary>
        public IEnumerable<IContextAwareController> Invalidate(IList<EntityKey> keys, IList<IMemberInfo> keyFields)
        {
            if (!PersistenceInfo<TData>.HasMetadata)
            {
                return Array.Empty<IContextAwareController>();
            }

            if (keys.IsNullOrEmpty())
            {
                keys = null;
            }

            if (keyFields.IsNullOrEmpty())
            {
                return TableCache<TData>.Rows.Invalidate(keys);
            }

            return keyFields
                .Cast<DataMemberInfoBase<TData>>()
                .DefineListKey()
                .InvalidateRowList(keys);
        }

        /// <summary>
        /// Returns false for a null context, a missing row or a failed binding. An
        /// ArgumentException from LoadRow, such as one caused by bad key parts, also becomes false,
        /// while other exceptions still propagate.
        /// </summary>
        public bool TryGetEntity(object[] keyParts, DataContextBase context, bool bypassCache, [MaybeNullWhen(false), NotNullWhen(true)] out TEntity entity)
        {
            entity = default;

            if (context == null)
            {
                return false;
            }

            try
            {
                RowManager<TData> entry = TableCache<TData>.LoadRow(keyParts, context.TenantInfo, bypassCache);

                return entry != null && entry.SafeInContext(context, null, out entity) == null;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// An entity already in the target context is returned as is. Otherwise its row is rebound
        /// into the context, and for an aggregated entity that happens under its aggregate root,
        /// which must first resolve in the target context.
        /// </summary>
        public bool TryGetEntity(TEntity entity, DataContextBase context, [MaybeNullWhen(false), NotNullWhen(true)] out TEntity result)
        {
            result = default;

            if (context == null || entity == null)
            {
                return false;
            }
            else if (entity.Context == context)
            {
                result = entity;
                return true;
            }

            IBusinessEntity root = null;

            // For an entity that is not IAggregated, root stays null and the row is bound without
            // a root.
            if (entity is IAggregated agg && !context.TryGet(agg.AggregateRoot, out root))
            {
                return false; // just to ensure the aggregate path exists in the context
            }

            if (entity.RowManager.SafeInContext(context, (IAggregateRoot)root, out result) != null)
            {
                return false;
            }

            // root is non-null only when the entity was IAggregated and its root resolved. The
            // root then loads its aggregate path for the rebound result.
            if (root != null)
            {
                root.LoadAggregatePath((IAggregated)result);
            }

            return true;
        }

        public bool TryGetEntity(IBusinessEntity entity, DataContextBase context, [MaybeNullWhen(false), NotNullWhen(true)] out IBusinessEntity result)
        {
            result = null;

            // A wrong entity type gives false instead of an exception.
            if (!(entity is TEntity containerEntity))
            {
                return false; // bad type
            }

            if (!TryGetEntity(containerEntity, context, out TEntity tableEntity))
            {
                return false;
            }

            result = tableEntity;

            return true;
        }
        #endregion

        #region IInternalDataContextHelper Members

        PseudoDeletedColumnInfo IDataContextHelper.DeletedColumnInfo
        {
            get
            {
                return PersistenceInfo<TData>.DeletedColumnInfo;
            }
        }

        bool IDataContextHelper.CanJoin(DatabaseDetails databaseDetails)
        {
            // `&&` binds tighter than `||`. The result is true when the logical database names
            // match, or when both databases are SQL Server and share a physical server name.
            return databaseDetails.Name == TableIdentifier.DatabaseName
                || databaseDetails.DatabaseType.IsSqlServer() 
                    && TableCache.DatabaseInfo.DatabaseType.IsSqlServer() 
                    && databaseDetails.PhysicalServerName == TableCache.DatabaseInfo.PhysicalServerName;
        }

        void IDataContextHelper.CopyPropertiesFrom<TSource>(IBusinessEntity entity, TSource source, CopyPropertiesOptions options)
        {
            // We can guarantee that we are linked to the right TBusinessEntity
            PropertyCopyHelper<TSource, TEntity>.CopyProperties(source, (TEntity)entity, options);
        }

        void IDataContextHelper.CopyPropertiesFrom<TSource>(IBusinessEntity entity, TSource source, CopyPropertiesOptions options, ICollection<string> exclusions)
        {
            // We can guarantee that we are linked to the right TBusinessEntity
            PropertyCopyHelper<TSource, TEntity>.CopyProperties(source, (TEntity)entity, options, exclusions);
        }

        void IDataContextHelper.CopyPropertiesTo<TTarget>(IBusinessEntity entity, TTarget target, CopyPropertiesOptions options)
        {
            // We can guarantee that we are linked to the right TBusinessEntity
            PropertyCopyHelper<TEntity, TTarget>.CopyProperties((TEntity)entity, target, options);
        }

        void IDataContextHelper.CopyPropertiesTo<TTarget>(IBusinessEntity entity, TTarget target, CopyPropertiesOptions options, ICollection<string> exclusions)
        {
            // We can guarantee that we are linked to the right TBusinessEntity
            PropertyCopyHelper<TEntity, TTarget>.CopyProperties((TEntity)entity, target, options, exclusions);
        }

        IBusinessEntity IDataContextHelper.CreateEntity(EntityKey key, DataContext context)
        {
            // For setup tables, the next auto-increment key is taken under a read lock on the
            // cache. An explicit key is applied afterwards, so the caller's value wins for any
            // field both steps set. The entity is then built through the creator delegate with no
            // aggregate root.
            TData data = PersistenceInfo<TData>.CreateData(null, context);

            if (TableCache<TData>.EnsureSetupLoaded())
            {
                // If we have auto-inc data and this is a setup object, force a lock on the cache and use auto increment behavior.
                using (TableCache<TData>.Lock(SlimLockState.Read))
                {
                    var autoIncKey = TableCache<TData>.GetNextAutoIncKey();
                    PersistenceInfo<TData>.SetAutoIncKey(autoIncKey, data);
                }
            }

            if (key != null)
            {
                PersistenceInfo<TData>.PrimaryKey.SetKey(data, key);
            }

            return DataContextHelper<TEntity, TData>.CreateEntity(data, context, null);
        }

        IMockQuery IDataContextHelper.CreateMockQuery(IEnumerable<IFieldInfo> keyFields, EntityKey key)
        {
            return new MockSubQuery<TEntity, TData>(keyFields, key);
        }

        IDataContextHelper IDataContextHelper.EnsureMetadataLoaded()
        {
            // Returns the helper itself so that calls can be chained once the metadata has loaded.
            PersistenceInfo<TData>.EnsureMetadataLoaded();

            return this;
        }

        AggregateTreeNode IDataContextHelper.FindAggregateNode(Type aggregated)
        {
            return EntityInfo<TEntity, TData>.FindAggregateNode(aggregated);
        }

        System.Collections.IList IDataContextHelper.GetAll(DataContextBase context)
        {
            return GetAll(context);
        }

        IBusinessEntity IDataContextHelper.GetEntity(object[] keyParts, DataContextBase context, bool bypassCache)
        {
            return GetEntity(keyParts, context, bypassCache);
        }

        System.Collections.IList IDataContextHelper.GetList(EntityKey key, DataContextBase context, params IMemberInfo[] keyFields)
        {
            return GetList(key, context, keyFields);
        }

        IBusinessEntity IDataContextHelper.MaterializeEntity(DataContextBase context, IEnumerable<string> fieldValues, IAggregateRoot aggregateRoot)
        {
            // Field values must arrive in DataMembers order, exactly one per member that exists in
            // the table. Example: with 3 such members, 2 values make ReadData throw, and 4 values
            // trip the MoveNext check below.
            var values = fieldValues.GetEnumerator();
            TData data = PersistenceInfo<TData>.DataMembers
                .Where(member => member.ExistsInTable)
                .Aggregate(new TData(), (data, member) => ReadData(data, member, values));

            if (values.MoveNext())
            {
                throw ExceptionBuilder.InvalidOperation(InternalErrors.InternalLinqError);
            }

            return Materialize(data, context, aggregateRoot);
        }

        string IDataContextHelper.GetIdentifier(bool includeDatabaseName)
        {
            // Without the database this gives "schema.table", for example "dbo.Orders". With it,
            // the physical database name is preferred, and a blank physical name falls back to the
            // identifier's logical name.
            if (!includeDatabaseName)
            {
                return TableIdentifier.SchemaName + "." + TableIdentifier.TableName;
            }

            string physicalDatabaseName = PersistenceInfo<TData>.TableInfo.DatabaseInfo.PhysicalDatabaseName;

            if (physicalDatabaseName.IsNullOrWhiteSpace())
            {
                physicalDatabaseName = TableIdentifier.DatabaseName;
            }

            return DataAccessContract.BuildElementName(physicalDatabaseName, TableIdentifier.SchemaName, TableIdentifier.TableName);
        }

        IMemberInfo IDataContextHelper.ResolveMember(string memberName)
        {
            // Metadata is loaded first so that DataMembers is populated before the lookup.
            PersistenceInfo<TData>.EnsureMetadataLoaded();

            // Lookup in database field collection.
            IMemberInfo result = PersistenceInfo<TData>.DataMembers.FirstOrDefault(m => m.ExistsInTable && m.MemberName == memberName);

            if (result != null)
            {
                return result;
            }

            // We didn't find the member in the database. Now check the other members.
            result = ResolveMemberCore(memberName);

            if (result != null)
            {
                return result;
            }

            // Example: "CustomerBinding" is retried as "Customer". The suffix check is ordinal and
            // case-sensitive. UnknownEntityProperty is thrown only after all three lookups return
            // null.
            if (memberName.EndsWith("Binding", StringComparison.Ordinal))
            {
                // try again, but without the 'Binding' suffix.
                result = ResolveMemberCore(memberName.Left(memberName.Length - "Binding".Length));
            }

            if (result != null)
            {
                return result;
            }
            
            throw ExceptionBuilder.InvalidOperation(InternalErrors.UnknownEntityProperty, memberName, typeof(TEntity).GetShortTypeName());
        }

        bool IDataContextHelper.TryGetEntity(object[] keyParts, DataContextBase context, bool bypassCache, [MaybeNullWhen(false), NotNullWhen(true)] out IBusinessEntity entity)
        {
            if (TryGetEntity(keyParts, context, bypassCache, out TEntity ent))
            {
                entity = ent;
                return true;
            }
            else
            {
                entity = null;
                return false;
            }
        }
        #endregion
        #endregion

        #region IEntityCreator<TData> Members
        IBusinessEntity IEntityCreator<TData>.CreateEntity(TData initData, DataContext context, IAggregateRoot initRoot)
        {
            // Routes to the shared static creator, so the result matches what CreateEntity
            // produces elsewhere.
            return DataContextHelper<TEntity, TData>.CreateEntity(initData, context, initRoot);
        }
        #endregion

        #region IQueryHelper Members
        IMemberInfo IQueryHelper.GetMemberInformation(string memberName)
        {
            return EntityInfo<TEntity, TData>.GetMemberInformation(memberName);
        }

        /// <summary>
        /// A single EntityKey argument is revised for the current tenant instead of being treated
        /// as one key part. Any other input builds a new key. Both paths use TenantManager's
        /// current tenant, not a context's tenant.
        /// </summary>
        public EntityKey CreateEntityKey(params object[] keyParts)
        {
            if (keyParts != null && keyParts.Length == 1 && keyParts[0] != null && keyParts[0] is EntityKey key)
            {
                return PersistenceInfo<TData>.PrimaryKey.ReviseKey(key, TenantManager.CurrentTenantInfo);
            }

            return PersistenceInfo<TData>.PrimaryKey.CreateKey(keyParts, TenantManager.CurrentTenantInfo);
        }

        EntityKey IQueryHelper.CreateEntityKey(EntityKey key)
        {
            // A null key passes through as null.
            if (key != null)
            {
                return PersistenceInfo<TData>.PrimaryKey.ReviseKey(key, TenantManager.CurrentTenantInfo);
            }

            return null;
        }

        IEnumerable<IFieldInfo> IQueryHelper.DatabaseFields
        {
            get
            {
                // OfType skips any data member that is not an IFieldInfo.
                return PersistenceInfo<TData>.DataMembers.OfType<IFieldInfo>();
            }
        }

        IEnumerable<IFieldInfo> IQueryHelper.PrimaryKeyFields
        {
            get 
            { 
                return PersistenceInfo<TData>.PrimaryKey.Cast<IFieldInfo>();
            }
        }

        public TableIdentifier TableIdentifier
        {
            get
            {
                return PersistenceInfo<TData>.TableInfo.Identifier;
            }
        }

        IFieldInfo IQueryHelper.AutoIncrementField
        {
            get
            {
                return PersistenceInfo<TData>.AutoIncField;
            }
        }

        Type IQueryHelper.EntityType
        {
            get { return typeof(TEntity); }
        }

        bool IQueryHelper.IsAggregated
        {
            get
            {
                return PersistenceInfo<TData>.IsAggregated;
            }
        }

        bool IQueryHelper.IsCaseSensitive
        {
            get
            {
                return PersistenceInfo<TData>.IsCaseSensitive;
            }
        }

        bool IQueryHelper.IsLocalizationTable
        {
            get
            {
                return PersistenceInfo<TData>.IsLocalizationTable;
            }
        }

        bool IQueryHelper.IsMaster
        {
            get
            {
                return PersistenceInfo<TData>.IsMaster;
            }
        }

        bool IQueryHelper.IsReadOnly
        {
            get
            {
                return EntityInfo<TEntity, TData>.IsReadOnly;
            }
        }

        bool IQueryHelper.IsSetup
        {
            get
            {
                return PersistenceInfo<TData>.IsSetup;
            }
        }

        bool IQueryHelper.IsTenantAware
        {
            get
            {
                return PersistenceInfo<TData>.IsTenantAware;
            }
        }

        bool IQueryHelper.HasTenantMember
        {
            get
            {
                return PersistenceInfo<TData>.HasTenantMember;
            }
        }

        bool IQueryHelper.IsTransactional
        {
            get
            {
                return PersistenceInfo<TData>.IsTransactional;
            }
        }

        ISequenceInfo IQueryHelper.SequenceInfo
        {
            get
            {
                // Sequence info is looked up by TEntity, not by the data type alone.
                return PersistenceInfo<TData>.GetSequenceInfo(typeof(TEntity));
            }
        }

        IEnumerable<IReferenceInfo> IQueryHelper.References
        {
            get
            {
                return EntityInfo<TEntity, TData>.ReferenceInfos;
            }
        }

        IEnumerable<IMemberInfo> IQueryHelper.EntityProperties
        {
            get
            {
                return EntityInfo<TEntity, TData>.EntityPropertyInfos;
            }
        }

        IEnumerable<IMemberInfo> IQueryHelper.AllMembers
        {
            get
            {
                return EntityInfo<TEntity, TData>.AllMembers;
            }
        }

        Type IQueryHelper.RootType
        {
            get { return EntityInfo<TEntity, TData>.RootType; }
        }

        Type IQueryHelper.InterfaceType
        {
            get { return EntityInfo<TEntity, TData>.Instance.InterfaceType; }
        }

        /// <summary>
        /// Columns are inner-joined to the database fields by comparing each column name with the
        /// field's DbFieldName, using ordinal, case-sensitive string equality. Columns that match
        /// no field keep their existing captions. useMemberNames chooses between the member name
        /// and the display name.
        /// </summary>
        void IQueryHelper.ApplyCaptions(DataTable table, bool useMemberNames)
        {
            Check.Argument(table, nameof(table));

            // Populate captions
            foreach (var column in table.Columns.Cast<DataColumn>().Join(((IQueryHelper)this).DatabaseFields, column => column.ColumnName, fieldInfo => ((IDbFieldInfo)fieldInfo).DbFieldName, (column, fieldInfo) => new { column, fieldInfo }))
            {
                column.column.Caption = useMemberNames ? column.fieldInfo.MemberName : column.fieldInfo.DisplayName;
            }
        }

        #endregion
    }
}
