/*
 * Contract for a data server backend connected to one configured database. It covers transactions,
 * metadata and sequence lookups, queries returning tables, XML or scalars, batched updates,
 * cancellation and record locking. CanBePooled reports whether an instance may be reused.
 */
using System;
using System.Xml;
using System.Data;
using System.Collections.Generic;

using Jaltalia.Locking;

using Jaltalia.Configuration.DataAccessServer;

#nullable enable

namespace Jaltalia.Data.Interfaces
{
    public interface IJaltaliaDbServer : IDisposable
    {
        bool CanBePooled { get; }

        IDbTransaction BeginTransaction();

        void ClearTransaction();

        void Connect(DatabaseConfigurationElement dbConfig, ApplicationConfigurationElement appConfig);

        string DatabaseName { get; }

        string DatabaseServerName { get; }

        DateTime DbNow { get; }

        int ExecuteNonQuery(string sqlCommand, object[]? sqlParameters, TimeSpan? commandTimeout);

        Dictionary<string, object?> ExecuteProcedure(string procedureName, object[]? procedureParameters, TimeSpan? commandTimeout);

        MetaTable GetMetaTable(string schemaName, string tableName);
 
        IList<string> GetSchemaNames(SchemaKind schemaKind);

        IList<string> GetSequenceNames(string schemaName);

        object GetSequenceValue(string schemaName, string sequenceName);

        /// <summary>
        /// Returns count values in one call, while GetSequenceValue returns a single untyped value.
        /// </summary>
        IList<long> GetSequenceValues(string schemaName, string sequenceName, int count);

        IList<string> GetTableNames(string schemaName);

        DataTable QueryData(QueryDataParameter query);

        /// <summary>
        /// The overloads differ in output: a DataTable, or rows written to an XmlWriter with an int
        /// result.
        /// </summary>
        int QueryData(QueryDataParameter query, XmlWriter writer);

        int QueryObjects(QueryObjectsParameter query, XmlWriter writer);

        object? QueryScalar(string sqlCommand, object[]? sqlParameters, TimeSpan? commandTimeout);

        int SessionId { get; }

        int UpdateData(UpdateDatabase changes, string userIdentifier, bool useTransaction);

        void Cancel();

        /// <summary>
        /// failedLocks is passed by ref, so an implementation may replace the caller's collection
        /// as well as fill it.
        /// </summary>
        bool TryAcquireLocks(string userIdentifier, string applicationName, string sessionId, TimeSpan lockTimeout, string databaseName, ICollection<LockKey> keys, ref ICollection<LockInfo> failedLocks);

        void ReleaseLocks(string sessionId, string databaseName, ICollection<LockKey> keys);

        void ListLocks(ListLocksRequest request, ICollection<LockInfo> lockInfos);

        int RefreshLocks(string sessionId, TimeSpan lockTimeout);
    }
}
