/*
 * Declares the contracts of the data-access layer: the WCF service contract that clients call, a
 * persistence interface for database access, and small contracts for update containers, update
 * scripts, XML round-tripping and query parameters. The service contract does not allow sessions,
 * so every call carries its own context. Most operations take userIdentifier and applicationName
 * first, and every operation except Cancel declares FaultDetail faults. Query, procedure and
 * update calls accept a cancellationId string, which the one-way Cancel also takes. The lock calls
 * take a sessionId, and UpdateData takes a sessionIdForReleaseLocks.
 */
using Jaltalia.Data.Internal;
using Jaltalia.Diagnostics;
using Jaltalia.Locking;
using Jaltalia.ServiceModel;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.IO;
using System.Linq.Expressions;
using System.ServiceModel;
using System.Threading;
using System.Xml;

namespace Jaltalia.Data.Interfaces
{
    /// <summary>
    /// Collects DataTable objects through Add. The contract offers no way to read them back, so
    /// through it a container can only be filled.
    /// </summary>
    public interface IUpdateDatabaseContainer
    {
        void Add(DataTable table);
    }

    /// <summary>
    /// Runs one script file per Execute call and returns an int result. It extends IDisposable, so
    /// whoever creates an executor must dispose it.
    /// </summary>
    public interface IUpdateScriptExecutor : IDisposable
    {
        int Execute(FileInfo script);
    }

    /// <summary>
    /// Implementations of this interface perform actual database access.
    /// </summary>
    public interface IPersistenceDataAccess
    {
        IList<DatabaseDetails> Databases { get; }
        /// <summary>
        /// Results come through callbacks rather than a return value: objectDeserializationCallback
        /// is given XmlReader instances and metadataCallback is given MetaTable descriptions for
        /// the supplied parameters.
        /// </summary>
        void QueryObjects(
            Action<XmlReader> objectDeserializationCallback,
            Action<MetaTable> metadataCallback,
            ICollection<QueryObjectsParameter> parameters);

        object GetSequenceValue(string databaseName, string schemaName, string sequenceName);

        /// <summary>
        /// skipTransaction is optional, so a caller that omits it passes false.
        /// </summary>
        int ExecuteNonQuery(
            string databaseName,
            string sqlCommand,
            object[] sqlParameters,
            bool skipTransaction = false);

        /// <summary>
        /// Applies a batch of UpdateDatabase changes and returns an int. sessionIdForReleaseLocks
        /// names a lock session of the same kind as the sessionId used by the lock operations of
        /// the service contract.
        /// </summary>
        int UpdateData(ICollection<UpdateDatabase> changes, string sessionIdForReleaseLocks);

        /// <summary>
        /// The queries are a params array, so a single query can be passed without building an
        /// array. The result goes to readerCallback as a Stream instead of being returned.
        /// </summary>
        void QueryDataStreamed(
            Action<Stream> readerCallback,
            params QueryDataParameter[] queries);

        /// <summary>
        /// Generic form of a scalar query: the caller chooses T, while the service contract's
        /// QueryScalar returns object.
        /// </summary>
        T QueryScalar<T>(string database, string sqlCommand, object[] sqlParameters);

        /// <summary>
        /// Returns an IPersistenceDataAccess tied to the given token, so cancellation can be added
        /// without a token parameter on every other method.
        /// </summary>
        IPersistenceDataAccess WithCancellation(CancellationToken token);
    }

    /// <summary>
    /// A read and write pair for custom XML round-tripping, shaped like IXmlSerializable but
    /// without GetSchema.
    /// </summary>
    public interface IJaltaliaXmlSerializable
    {
        void ReadXml(XmlReader reader);

        void WriteXml(XmlWriter writer);
    }

    /// <summary>
    /// The ServiceContract attribute is required by WCF.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.NotAllowed, Namespace = "http://jaltalia.example/DataAccess")]
    public interface IJaltaliaServerManager
    {
        /// <summary>
        /// Single-query counterpart of QueryDataSet: one database and one command go in and one
        /// DataTable comes out. It takes a row limit and an optional command timeout.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Jaltalia.ServiceModel.FaultDetail))]
        DataTable QueryData(
            string userIdentifier,
            string applicationName,
            string databaseName,
            string sqlCommand,
            int maxRecordCount,
            object[] sqlParameters,
            TimeSpan? commandTimeout);

        [OperationContract]
        [FaultContract(typeof(Jaltalia.ServiceModel.FaultDetail))]
        DataSet QueryDataSet(
            string userIdentifier,
            string applicationName,
            ICollection<QueryDataParameter> parameters,
            string cancellationId);

        /// <summary>
        /// QueryDataStreamed and QueryObjects both return a Stream and take a DataAccessXmlVersion,
        /// so the stream is produced in the format version the caller names.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Jaltalia.ServiceModel.FaultDetail))]
        Stream QueryDataStreamed(
            string userIdentifier,
            string applicationName,
            ICollection<QueryDataParameter> parameters,
            string cancellationId,
            DataAccessXmlVersion version);

        [OperationContract]
        [FaultContract(typeof(Jaltalia.ServiceModel.FaultDetail))]
        int ExecuteNonQuery(
            string userIdentifier,
            string applicationName,
            string databaseName,
            string sqlCommand,
            object[] sqlParameters,
            TimeSpan? commandTimeout,
            string cancellationId,
            bool skipTransaction = false);

        /// <summary>
        /// Returns a dictionary keyed by string, so callers look up each result value by name
        /// rather than by position.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Jaltalia.ServiceModel.FaultDetail))]
        Dictionary<string, object> ExecuteProcedure(
            string userIdentifier,
            string applicationName,
            string databaseName,
            string procedureName,
            object[] procedureParameters,
            TimeSpan? commandTimeout,
            string cancellationId);

        [OperationContract]
        [FaultContract(typeof(Jaltalia.ServiceModel.FaultDetail))]
        object GetSequenceValue(
            string userIdentifier,
            string applicationName,
            string databaseName,
            string schemaName,
            string sequenceName);

        /// <summary>
        /// Plural form of GetSequenceValue: it takes a count and returns a list of long values,
        /// while the single call returns object.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Jaltalia.ServiceModel.FaultDetail))]
        IList<long> GetSequenceValues(
           string userIdentifier,
           string applicationName,
           string databaseName,
           string schemaName,
           string sequenceName,
           int count);

        /// <summary>
        /// Gets the current date/time from the database referred to by "databaseName".
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Jaltalia.ServiceModel.FaultDetail))]
        DateTime GetDbNow(
            string userIdentifier,
            string applicationName,
            string databaseName);

        [OperationContract]
        [FaultContract(typeof(Jaltalia.ServiceModel.FaultDetail))]
        SystemKind GetSystemKind(
            string userIdentifier,
            string applicationName);

        [OperationContract]
        [FaultContract(typeof(Jaltalia.ServiceModel.FaultDetail))]
        object QueryScalar(
            string userIdentifier,
            string applicationName,
            string databaseName,
            string sqlCommand,
            object[] sqlParameters,
            TimeSpan? commandTimeout,
            string cancellationId);

        [OperationContract]
        [FaultContract(typeof(Jaltalia.ServiceModel.FaultDetail))]
        string GetDatabaseServerName(
            string userIdentifier,
            string applicationName,
            string databaseName);

        [OperationContract]
        [FaultContract(typeof(Jaltalia.ServiceModel.FaultDetail))]
        Stream QueryObjects(
            string userIdentifier,
            string applicationName,
            ICollection<QueryObjectsParameter> parameters,
            string cancellationId,
            DataAccessXmlVersion version);

        /// <summary>
        /// Takes only a length and no database or command, unlike the other stream-returning
        /// operations.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Jaltalia.ServiceModel.FaultDetail))]
        Stream QueryDummyData(
            string userIdentifier,
            string applicationName,
            int length);

        [OperationContract]
        [FaultContract(typeof(Jaltalia.ServiceModel.FaultDetail))]
        IList<DatabaseDetails> GetDatabases(
            string userIdentifier,
            string applicationName);

        [OperationContract]
        [FaultContract(typeof(Jaltalia.ServiceModel.FaultDetail))]
        IList<string> GetSchemaNames(
            string userIdentifier,
            string applicationName,
            string databaseName,
            SchemaKind schemaKind,
            bool forceFreshData);

        [OperationContract]
        [FaultContract(typeof(Jaltalia.ServiceModel.FaultDetail))]
        IList<string> GetTableNames(
            string userIdentifier,
            string applicationName,
            string databaseName,
            string schemaName,
            bool forceFreshData);

        [OperationContract]
        [FaultContract(typeof(Jaltalia.ServiceModel.FaultDetail))]
        IList<string> GetSequenceNames(
            string userIdentifier,
            string applicationName,
            string databaseName,
            string schemaName,
            bool forceFreshData);

        /// <summary>
        /// forceFreshTable is the table-level counterpart of the forceFreshData flag on the
        /// name-listing operations above.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Jaltalia.ServiceModel.FaultDetail))]
        MetaTable GetMetaTable(
            string userIdentifier,
            string applicationName,
            string databaseName,
            string schemaName,
            string tableName,
            bool forceFreshTable);

        [OperationContract]
        [FaultContract(typeof(Jaltalia.ServiceModel.FaultDetail))]
        int UpdateData(
            string userIdentifier,
            string applicationName,
            ICollection<UpdateDatabase> changes,
            string sessionIdForReleaseLocks,
            string cancellationId);

        /// <remarks>
        /// Oneway contracts cannot return exceptions.
        /// </remarks>
        [OperationContract(IsOneWay = true)]
        void Cancel(string userIdentifier, string applicationName, string cancellationId);

        [OperationContract]
        [FaultContract(typeof(Jaltalia.ServiceModel.FaultDetail))]
        IList<JaltaliaDeploymentFileInfo> GetDependentFiles(
            string userIdentifier, string applicationName);

        [OperationContract]
        [FaultContract(typeof(Jaltalia.ServiceModel.FaultDetail))]
        Stream DownloadFile(
            string userIdentifier,
            string applicationName,
            JaltaliaDeploymentFileInfo fileInfo,
            StreamOptions options);

        /// <summary>
        /// TryAcquireLocks and ReleaseLocks name an explicit set of LockKey values under a
        /// sessionId. RefreshLocks takes only the sessionId and a timeout, with no keys.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Jaltalia.ServiceModel.FaultDetail))]
        ICollection<LockInfo> TryAcquireLocks(
            string userIdentifier,
            string applicationName,
            string sessionId,
            TimeSpan lockTimeout,
            ICollection<LockKey> keys);

        [OperationContract]
        [FaultContract(typeof(Jaltalia.ServiceModel.FaultDetail))]
        void ReleaseLocks(
            string userIdentifier,
            string applicationName,
            string sessionId,
            ICollection<LockKey> keys);

        [OperationContract]
        [FaultContract(typeof(Jaltalia.ServiceModel.FaultDetail))]
        ICollection<LockInfo> ListLocks(
            string userIdentifier,
            string applicationName,
            ListLocksRequest request);

        /// <returns>Number of locks refreshed.</returns>
        [OperationContract]
        [FaultContract(typeof(Jaltalia.ServiceModel.FaultDetail))]
        int RefreshLocks(
            string userIdentifier,
            string applicationName,
            string sessionId,
            TimeSpan lockTimeout);

        /// <summary>
        /// Archive operations address a file by archiveName plus a filePath. Listing takes a path,
        /// a fileMask and a recursive switch instead.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Jaltalia.ServiceModel.FaultDetail))]
        ArchiveFileInfo ArchiveGetFileInfo(
            string userIdentifier,
            string applicationName,
            string archiveName,
            string filePath);

        [OperationContract]
        [FaultContract(typeof(Jaltalia.ServiceModel.FaultDetail))]
        Stream ArchiveDownloadStream(
            string userIdentifier,
            string applicationName,
            string archiveName,
            string filePath);

        /// <summary>
        /// Unlike its neighbours it takes one request object with no separate userIdentifier or
        /// applicationName, so any such data must travel inside UploadArchiveFileRequest.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Jaltalia.ServiceModel.FaultDetail))]
        void ArchiveUploadStream(UploadArchiveFileRequest request);

        [OperationContract]
        [FaultContract(typeof(Jaltalia.ServiceModel.FaultDetail))]
        void ArchiveDeleteFile(
            string userIdentifier,
            string applicationName,
            string archiveName,
            string filePath);

        [OperationContract]
        [FaultContract(typeof(Jaltalia.ServiceModel.FaultDetail))]
        IEnumerable<ArchiveFileInfo> ArchiveListFiles(
            string userIdentifier,
            string applicationName,
            string archiveName,
            string path,
            string fileMask,
            bool recursive);

        /// <summary>
        /// Also takes a single request object rather than userIdentifier and applicationName
        /// parameters.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Jaltalia.ServiceModel.FaultDetail))]
        bool IsLogonValid(IsLogonValidRequest request);

    }

    /// <summary>
    /// Represents a parameter in a 'QueryData' statement.
    /// </summary>
    public interface IQueryParameter
    {
        string DatabaseName { get; }
    }

    /// <summary>
    /// Represents a parameter in a 'QueryData' statement that specifies 
    /// a certain table or view.
    /// </summary>
    public interface IQueryTableParameter
    {
        /// <summary>
        /// Both SchemaName and TableName can be set, unlike DatabaseName on IQueryParameter, which
        /// can only be read.
        /// </summary>
        string SchemaName { get; set; }
        string TableName { get; set; }
    }

}
