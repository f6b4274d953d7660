/*
 * Holds the process-wide state of the persistence layer: the registry of table caches, a lazily
 * loaded map of database details, and the data access and lock manager that most members forward
 * to. Reading DataAccess or LockManager first validates the field. An unset field throws in
 * runtime mode; outside runtime mode it triggers a call to FrameworkConfig.Initialize.
 * Invalidation and refresh skip aggregated tables. A database mapping can only be set before any
 * table registers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

using Jaltalia.ComponentModel;
using Jaltalia.Collections;
using Jaltalia.Data.Interfaces;
using Jaltalia.Locking;
using Jaltalia.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Jaltalia.Internal;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal static class DataCache
    {
        /// <summary>
        /// Keyed by the Identifier string of each table's identifier; RegisterTable rejects
        /// duplicates.
        /// </summary>
        private static readonly ConcurrentDictionary<string, ITableCache> knownTables = new();
        /// <summary>
        /// Null until the first GetDatabaseInfo, and reset to null by Clear(true), so the list is
        /// loaded again on next use.
        /// </summary>
        private static ConcurrentDictionary<string, DatabaseDetails>? knownDatabases;
        private static IPersistenceDataAccess? dataAccessInterface;
        private static IClientLockManager? lockManager;
        private static IDictionary<string, string>? databaseMapping;

        internal static IPersistenceDataAccess DataAccess
        {
            get
            {
                Validate(dataAccessInterface);
                return dataAccessInterface;
            }
            // Exchange publishes the new instance atomically to other threads.
            set => _ = Interlocked.Exchange(ref dataAccessInterface, value);
        }

        /// <summary>
        /// CancellationToken.None and other tokens that cannot be canceled use the data access as
        /// is; any other token gets the instance returned by WithCancellation.
        /// </summary>
        private static IPersistenceDataAccess GetDataAccess(CancellationToken cancellationToken) =>
            cancellationToken.CanBeCanceled ? DataAccess.WithCancellation(cancellationToken) : DataAccess;

        /// <summary>
        /// Never assigned, so it holds the default RuntimeTypeHandle that IsEmptyHandle compares
        /// against.
        /// </summary>
        internal static RuntimeTypeHandle EmptyTypeHandle { get; }

        internal static bool IsInitialized =>
            lockManager is not null && dataAccessInterface is not null;

        internal static IClientLockManager LockManager
        {
            get
            {
                Validate(lockManager);
                return lockManager;
            }
            set => lockManager = value;
        }

        internal static IDictionary<string, string>? DatabaseMapping
        {
            get => databaseMapping;
            set
            {
                // Once any table is registered, clearing the mapping is silently ignored and
                // setting a new one throws. Before that, null clears it and a non-null value is
                // copied, so later changes to the caller's dictionary have no effect.
                if (value == null && !knownTables.IsEmpty)
                    return;

                if (!knownTables.IsEmpty)
                    throw ExceptionBuilder.InvalidFrameworkUsage(InternalErrors.MappingImpossible);

                if (value == null)
                {
                    databaseMapping = null;
                    return;
                }

                databaseMapping = new Dictionary<string, string>(value);
            }
        }

        /// <summary>
        /// Builds the entry for a name missing from knownDatabases: names beginning with one of the
        /// listed prefixes become writable SQL Server entries, and all others become read-only
        /// Oracle entries.
        /// </summary>
        private static DatabaseDetails CreateUnitTestDbInfo(string databaseName)
        {
            bool isSql =
                databaseName.StartsWith("Sql", StringComparison.Ordinal) ||
                databaseName.StartsWith("Activation", StringComparison.Ordinal) ||
                databaseName.StartsWith("Dave", StringComparison.Ordinal) ||
                databaseName.StartsWith("Repair", StringComparison.Ordinal) ||
                databaseName.StartsWith("Filius", StringComparison.Ordinal);

            var isReadOnly = isSql == false;
            var dbType = isSql ? DatabaseType.SqlServer : DatabaseType.Oracle;

            return new DatabaseDetails(databaseName, isReadOnly, false, dbType, string.Empty, string.Empty);
        }

        private static string MapDatabase(string databaseName)
        {
            // Without a mapping, and for names not in it, the name is used unchanged; with a
            // mapping {"A" -> "B"}, "A" becomes "B".
            if (databaseMapping == null)
                return databaseName;

            if (databaseMapping.TryGetValue(databaseName, out var mappedName))
                return mappedName;

            return databaseName;
        }

        private static void LoadDatabases()
        {
            if (knownDatabases == null)
            {
                // Without a data access an empty map is used; otherwise the reported databases are
                // keyed by name, and a repeated name makes ToDictionary throw.
                var databases = dataAccessInterface == null
                   ? new ConcurrentDictionary<string, DatabaseDetails>()
                   : new ConcurrentDictionary<string, DatabaseDetails>(DataAccess.Databases.ToDictionary(db => db.Name));

                // CompareExchange keeps whichever map was published first when threads race, and
                // the others are discarded.
                _ = Interlocked.CompareExchange(ref knownDatabases, databases, null);
            }
        }

        private static void Validate(object? toValidate)
        {
            if (toValidate != null)
                return;

            // In runtime mode a missing component is an error; elsewhere the framework is
            // initialized with a LightweightDataAccess, a ZeroClientLockManager and a zero
            // timespan.
            if (EnvironmentHelper.IsRuntimeMode)
                throw ExceptionBuilder.InvalidOperation(InternalErrors.FrameworkNotInitialized);

            FrameworkConfig.Initialize(new Jaltalia.Data.LightweightDataAccess(), new ZeroClientLockManager(), TimeSpan.Zero);
        }

        /// <summary>
        /// Only tables with metadata and a non-empty cache count, and the HashSet removes repeated
        /// database names.
        /// </summary>
        internal static ICollection<string> AccessedDatabaseNames => knownTables.Values
            .Where(table => table.HasMetaData && table.Cache.Count > 0)
            .Select(table => table.Identifier.DatabaseName).ToHashSet();

        internal static IEnumerable<IContextAwareController> Invalidate() =>
            InvalidateCore(knownTables.Values);

        internal static IEnumerable<IContextAwareController> InvalidateSetupEntities() =>
            InvalidateCore(knownTables.Values.Where(table => table.IsSetup));

        internal static IEnumerable<IContextAwareController> InvalidateMasterEntities() =>
            InvalidateCore(knownTables.Values.Where(table => table.IsMaster));

        private static IEnumerable<IContextAwareController> InvalidateCore(IEnumerable<ITableCache> tables)
        {
            IList<IContextAwareController> toCollectGarbage = new List<IContextAwareController>();
            // Aggregated tables are skipped, and the controllers returned by each table's
            // Invalidate are gathered into one list for the caller.
            foreach (var table in tables.Where(t => !t.IsAggregated))
                ListExtensions.Add<IContextAwareController, IContextAwareController>(toCollectGarbage, table.Invalidate());

            return toCollectGarbage;
        }

        internal static void Clear(bool dropIndexes)
        {
            // Pooled work is suspended and the slim-lock timeout is shortened to ten seconds for
            // the duration; the finally block restores both even when clearing a table throws.
            PoolBoy.Suspend();
            var currentTimeout = SlimLockHelper.Timeout;

            try
            {
                SlimLockHelper.Timeout = TimeSpan.FromSeconds(10);

                RefreshHelper.Clear();

                foreach (var elem in knownTables.Values)
                {
                    elem.Clear(dropIndexes);
                }

                // Dropping indexes also forgets the database list, so the next GetDatabaseInfo
                // reloads it, and cleans up TablePersistenceInfo.
                if (dropIndexes)
                {
                    knownDatabases = null;
                    TablePersistenceInfo.Cleanup();
                }

                RefreshHelper.IsEnabled = true;

                EnvironmentHelper.CollectGarbage();
            }
            finally
            {
                SlimLockHelper.Timeout = currentTimeout;
                PoolBoy.Resume();
            }
        }

        internal static void CollectGarbage()
        {
            foreach (var table in knownTables.Values)
                table.CollectGarbage();
        }

        internal static void ContextUnexpectedDisposed(DataContext context)
        {
            if (context == null)
                return;

            foreach (var table in knownTables.Values)
                table.ContextUnexpectedDisposed(context);
        }

        internal static IContextAwareCache<TItem> CreateContextAwareCache<TItem>() where TItem : class, IDataContextAware
            => new ContextAwareCollection<TItem>();

        internal static DatabaseDetails GetDatabaseInfo(string databaseName)
        {
            LoadDatabases();
            // The name is mapped before the lookup, and an unknown name gets a synthesized entry
            // that is then cached for later calls.
            return knownDatabases!.GetOrAdd(MapDatabase(databaseName), CreateUnitTestDbInfo);
        }

        internal static object GetSequenceValue(string databaseName, string schemaName, string sequenceName) =>
            DataAccess.GetSequenceValue(databaseName, schemaName, sequenceName);

        internal static bool IsEmptyHandle(RuntimeTypeHandle handle) =>
            EmptyTypeHandle.Equals(handle);

        internal static ITableCache GetTable(string tableId) =>
            TryGetTable(tableId) ?? throw ExceptionBuilder.InvalidOperation(InternalErrors.ObjectUnregistered, tableId);

        internal static ITableCache? TryGetTable(string tableId)
        {
            _ = knownTables.TryGetValue(tableId, out var cache);
            return cache;
        }

        internal static void RefreshMasterEntities()
        {
            var masterTables =
                knownTables.Values.Where(table => table.IsMaster && !table.IsAggregated);

            // Lock information is fetched once for every accessed database and shared by all
            // master tables.
            var lockInfos = ListLocks(new(AccessedDatabaseNames));

            foreach (var masterTable in masterTables)
            {
                List<IContextAwareController> allContexts;

                // Controllers are copied under the table's read lock, so the refresh query runs on
                // a snapshot without holding that lock.
                using (masterTable.LockProvider.Lock(SlimLockState.Read))
                {
                    allContexts = ((System.Collections.IEnumerable)masterTable.Cache).Cast<IContextAwareController>().ToList();
                }

                RefreshQuery.Execute(allContexts, lockInfos);
            }
        }

        internal static void RefreshSetups()
        {
            var setupTables = knownTables.Values
                .Where(table => table.IsSetup && !table.IsAggregated && table.HasMetaData)
                .Select(table => (ISetupCache)table.Cache);

            // A single query collects the controllers of every setup cache and is executed once,
            // not once per table.
            var refreshQuery = new RefreshQuery(new(AccessedDatabaseNames));

            foreach (var setupCache in setupTables)
                setupCache.AddControllers(refreshQuery);

            refreshQuery.Execute();
        }

        internal static void RegisterTable(ITableCache table)
        {
            if (knownTables.TryAdd(table.Identifier.Identifier, table) == false)
                throw ExceptionBuilder.DuplicateTable(table.Identifier);
        }

        internal static IObjectQuery ExecuteQuery(IObjectQuery query)
        {
            Check.Argument(query, "query");

            var parameters = QueryExecutionHelper.PrepareQuery(query);

            // When PrepareQuery yields no parameters the data access is not called; the same query
            // object is returned either way.
            if (parameters.Count > 0)
            {
                DataAccess.QueryObjects(query.ObjectDeserializationCallback, query.MetadataCallback, parameters);
            }

            return query;
        }

        internal static int ExecuteNonQuery(string databaseName, string sqlCommand, IEnumerable<object?> sqlParameters) =>
            DataAccess.ExecuteNonQuery(databaseName, sqlCommand, sqlParameters.ToArray(), false);

        internal static void UpdateData(ICollection<UpdateDatabase> changes, string? lockId)
        {
            // This overload only rejects null; an empty change set is accepted and skipped below.
            Check.Argument(changes, "changes");

            if (changes.Count > 0)
            {
                DataAccess.UpdateData(changes, lockId);
            }
        }

        internal static void QueryData(Action<Stream> readerCallback, QueryDataParameter queryParameter, CancellationToken cancellationToken) =>
            GetDataAccess(cancellationToken).QueryDataStreamed(readerCallback, queryParameter);

        internal static T? QueryScalar<T>(string database, string sqlCommand, object?[] sqlParameters) =>
            DataAccess.QueryScalar<T>(database, sqlCommand, sqlParameters);

        [return: NotNullIfNotNull("key")]
        internal static LockInfo? GetLockInfo(LockKey? key) => LockManager.GetLockInfo(key);

        internal static ICollection<LockInfo> ListLocks(ListLocksRequest request) => LockManager.ListLocks(request);

        internal static void ReleaseLocks(ILockOwner lockOwner) =>
            LockManager.ReleaseLocks(lockOwner, null);

        /// <summary>
        /// On false, lockInfo is non-null and carries what the lock manager reported; on true it
        /// may be null.
        /// </summary>
        internal static bool TryAcquireLocks(ILockOwner lockOwner, TimeSpan lockTimeout,
            ICollection<LockKey> keys, [MaybeNullWhen(true)][NotNullWhen(false)] out ICollection<LockInfo>? lockInfo)
                => LockManager.TryAcquireLocks(lockOwner, lockTimeout, keys, out lockInfo);

    }
}
