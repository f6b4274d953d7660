/*
 * Serves each operation by wrapping a lambda in Invoke, which logs the call with its parameters
 * through MethodLogger and turns non-fatal exceptions into faults. Database work borrows a pooled
 * server through DbServerPoolManager.GetServer or WithServer and disposes the wrapper before
 * returning. ExecuteNonQuery and ExecuteProcedure ask for a transaction and return through
 * wrapper.Commit. Lock, archive, deployment and logon calls go to managers held in static fields
 * or static classes; the lock manager is built from configuration on first use. Each call gets its
 * own instance (PerCall), so all shared state lives in those static fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Jaltalia.Configuration.DataAccessServer;
using Jaltalia.Data.Interfaces;
using Jaltalia.Data.Server.Deployment;
using Jaltalia.Data.Server.Diagnostics;
using Jaltalia.Diagnostics;
using Jaltalia.Locking;
using Jaltalia.Security;
using Jaltalia.ServiceModel;

namespace Jaltalia.Data.Server
{
	/// <summary>
	/// The data access service: each operation hands its work to the pooled database servers, the
	/// query serializers, the metadata dictionary, the configured lock manager, the archive, the
	/// deployment or the logon manager. Every call is logged, and its errors reach the client as
	/// <see cref="FaultException{FaultDetail}"/>.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
	public sealed class JaltaliaServerManager : IJaltaliaServerManager
	{
		/// <summary>
		/// One logger for the whole class, handed to MethodLogger.Get in Invoke and Cancel.
		/// </summary>
		private static readonly JaltaliaLog logger = new JaltaliaLog(typeof(JaltaliaServerManager));
		/// <summary>
		/// Lazy defers reading the configuration and creating the lock manager until the first lock
		/// call, and in its default thread mode builds one instance even when concurrent calls
		/// race; a failing cast surfaces inside that first call's Invoke and so reaches the client
		/// as a fault.
		/// </summary>
		private static readonly Lazy<ILockManager> lockManager = new Lazy<ILockManager>(() => (ILockManager)JaltaliaServerConfigurationSection.Settings.CreateLockManager());
		/// <summary>
		/// Shared by all calls; DownloadFile uses this instance, while GetDependentFiles calls a
		/// static method of the class instead.
		/// </summary>
		private static readonly DeploymentManager deploymentManager = new DeploymentManager();

		/// <summary>
		/// Reads one table through WithServer without a cancellation id, so this query cannot be
		/// reached by Cancel and its fault carries no id; the arguments after the lambda are only
		/// for the log.
		/// </summary>
		public DataTable QueryData(string userIdentifier, string applicationName, string databaseName, string sqlCommand, int maxRecordCount, object[] sqlParameters, TimeSpan? commandTimeout)
			=> Invoke(ServerMethod.QueryData, null, () => WithServer(databaseName, applicationName, server => server.QueryData(new QueryDataParameter
			{
				DatabaseName = databaseName, SqlCommand = sqlCommand, MaxRecordCount = maxRecordCount, Parameters = sqlParameters, CommandTimeout = commandTimeout,
			})), userIdentifier, applicationName, databaseName, sqlCommand, maxRecordCount, sqlParameters, commandTimeout);

		/// <summary>
		/// Logged as QueryData; runs each query on its own pooled server, disposed before the next
		/// query starts, and collects the tables in order in one DataSet.
		/// </summary>
		public DataSet QueryDataSet(string userIdentifier, string applicationName, ICollection<QueryDataParameter> parameters, string cancellationId)
			=> Invoke(ServerMethod.QueryData, cancellationId, () =>
			{
				var result = new DataSet();
				foreach (var query in parameters)
				{
					// false asks for no transaction; the cancellation id is passed so that Cancel,
					// which looks active servers up by that id, can reach this query.
					using (var wrapper = DbServerPoolManager.GetServer(query.DatabaseName, applicationName, false, cancellationId))
					{
						var table = wrapper.Server.QueryData(query);
						// A second result of the same name gets a numbered one, as the set allows a name once.
						if (result.Tables.Contains(table.TableName))
							table.TableName += result.Tables.Count;
						// Example: with 'T' and 'X' already in the set, a second 'T' is renamed
						// 'T2', as the table count is 2.
						result.Tables.Add(table);
					}
				}
				return result;
			}, userIdentifier, applicationName, parameters, cancellationId);

		/// <summary>
		/// Logged as SerializeObjects. The stream is only created inside Invoke, so only errors
		/// raised while creating it go through the fault conversion; anything raised while the
		/// caller reads it later does not.
		/// </summary>
		public Stream QueryDataStreamed(string userIdentifier, string applicationName, ICollection<QueryDataParameter> parameters, string cancellationId, DataAccessXmlVersion version)
			=> Invoke(ServerMethod.SerializeObjects, cancellationId, () => IsRemoteCall
				? new QuerySerializerStream(userIdentifier, applicationName, parameters, cancellationId, version)
				: QuerySerializer.Serialize(userIdentifier, applicationName, parameters, cancellationId, version),
				userIdentifier, applicationName, parameters, cancellationId, version);

		/// <summary>
		/// Same path as QueryDataStreamed, for object queries, and logged as QueryObjects.
		/// </summary>
		public Stream QueryObjects(string userIdentifier, string applicationName, ICollection<QueryObjectsParameter> parameters, string cancellationId, DataAccessXmlVersion version)
			=> Invoke(ServerMethod.QueryObjects, cancellationId, () => IsRemoteCall
				? new QuerySerializerStream(userIdentifier, applicationName, parameters, cancellationId, version)
				: QuerySerializer.Serialize(userIdentifier, applicationName, parameters, cancellationId, version),
				userIdentifier, applicationName, parameters, cancellationId, version);

		/// <summary>
		/// Returns a DummyStream of the requested length without touching a database.
		/// </summary>
		public Stream QueryDummyData(string userIdentifier, string applicationName, int length)
			=> Invoke(ServerMethod.QueryDummyData, null, () => new DummyStream(length), userIdentifier, applicationName, length);

		/// <summary>
		/// With skipTransaction false the wrapper is requested with a transaction and the count is
		/// returned through wrapper.Commit; with true no transaction is asked for and the count is
		/// returned as is.
		/// </summary>
		public int ExecuteNonQuery(string userIdentifier, string applicationName, string databaseName, string sqlCommand, object[] sqlParameters, TimeSpan? commandTimeout, string cancellationId, bool skipTransaction = false)
			=> Invoke(ServerMethod.ExecuteNonQuery, cancellationId, () =>
			{
				using (var wrapper = DbServerPoolManager.GetServer(databaseName, applicationName, !skipTransaction, cancellationId))
				{
					var result = wrapper.Server.ExecuteNonQuery(sqlCommand, sqlParameters, commandTimeout);
					// Commit is reached only when ExecuteNonQuery did not throw; an exception
					// skips it and leaves the wrapper to its Dispose.
					return skipTransaction ? result : wrapper.Commit(result);
				}
			}, userIdentifier, applicationName, databaseName, sqlCommand, sqlParameters, commandTimeout, cancellationId, skipTransaction);

		/// <summary>
		/// Always requests a transaction and passes the procedure's output dictionary through
		/// wrapper.Commit before returning it.
		/// </summary>
		public Dictionary<string, object> ExecuteProcedure(string userIdentifier, string applicationName, string databaseName, string procedureName, object[] procedureParameters, TimeSpan? commandTimeout, string cancellationId)
			=> Invoke(ServerMethod.ExecuteProcedure, cancellationId, () =>
			{
				using (var wrapper = DbServerPoolManager.GetServer(databaseName, applicationName, true, cancellationId))
				{
					return wrapper.Commit(wrapper.Server.ExecuteProcedure(procedureName, procedureParameters, commandTimeout));
				}
			}, userIdentifier, applicationName, databaseName, procedureName, procedureParameters, commandTimeout, cancellationId);

		/// <summary>
		/// A read without a transaction, but unlike the WithServer reads it carries the
		/// cancellation id into the pool.
		/// </summary>
		public object QueryScalar(string userIdentifier, string applicationName, string databaseName, string sqlCommand, object[] sqlParameters, TimeSpan? commandTimeout, string cancellationId)
			=> Invoke(ServerMethod.QueryScalar, cancellationId, () =>
			{
				using (var wrapper = DbServerPoolManager.GetServer(databaseName, applicationName, false, cancellationId))
				{
					return wrapper.Server.QueryScalar(sqlCommand, sqlParameters, commandTimeout);
				}
			}, userIdentifier, applicationName, databaseName, sqlCommand, sqlParameters, commandTimeout, cancellationId);

		/// <summary>
		/// GetSequenceValue and GetSequenceValues are both logged as ServerMethod.GetSequenceValue.
		/// </summary>
		public object GetSequenceValue(string userIdentifier, string applicationName, string databaseName, string schemaName, string sequenceName)
			=> Invoke(ServerMethod.GetSequenceValue, null, () => WithServer(databaseName, applicationName, server => server.GetSequenceValue(schemaName, sequenceName)),
				userIdentifier, applicationName, databaseName, schemaName, sequenceName);

		public IList<long> GetSequenceValues(string userIdentifier, string applicationName, string databaseName, string schemaName, string sequenceName, int count)
			=> Invoke(ServerMethod.GetSequenceValue, null, () => WithServer(databaseName, applicationName, server => server.GetSequenceValues(schemaName, sequenceName, count)),
				userIdentifier, applicationName, databaseName, schemaName, sequenceName, count);

		/// <summary>
		/// The time comes from the server's DbNow, not from this machine's clock.
		/// </summary>
		public DateTime GetDbNow(string userIdentifier, string applicationName, string databaseName)
			=> Invoke(ServerMethod.GetDbNow, null, () => WithServer(databaseName, applicationName, server => server.DbNow), userIdentifier, applicationName, databaseName);

		public string GetDatabaseServerName(string userIdentifier, string applicationName, string databaseName)
			=> Invoke(ServerMethod.GetDatabaseServerName, null, () => WithServer(databaseName, applicationName, server => server.DatabaseServerName), userIdentifier, applicationName, databaseName);

		/// <summary>
		/// Reads configuration only; a missing system kind gives the enum's default value.
		/// </summary>
		public SystemKind GetSystemKind(string userIdentifier, string applicationName)
			=> Invoke(ServerMethod.GetSystemKind, null, () => JaltaliaServerConfigurationSection.Settings.SystemKind.GetValueOrDefault(), userIdentifier, applicationName);

		/// <summary>
		/// Answered from the configured database collection for the application; no server is
		/// borrowed.
		/// </summary>
		public IList<DatabaseDetails> GetDatabases(string userIdentifier, string applicationName)
			=> Invoke(ServerMethod.GetDatabases, null, () => DatabaseConfigurationElementCollection.GetDatabases(applicationName), userIdentifier, applicationName);

		/// <summary>
		/// forceFreshData true asks a pooled server directly; false answers from MetaDictionary
		/// instead, without borrowing a server here.
		/// </summary>
		public IList<string> GetSchemaNames(string userIdentifier, string applicationName, string databaseName, SchemaKind schemaKind, bool forceFreshData)
			=> Invoke(ServerMethod.GetSchemaNames, null, () => forceFreshData
				? WithServer(databaseName, applicationName, server => server.GetSchemaNames(schemaKind))
				: MetaDictionary.GetMetaDatabase(databaseName).GetSchemaNames(applicationName, schemaKind),
				userIdentifier, applicationName, databaseName, schemaKind, forceFreshData);

		/// <summary>
		/// Unlike GetSchemaNames, forceFreshData is always passed down to the meta schema, which
		/// decides whether to reread.
		/// </summary>
		public IList<string> GetTableNames(string userIdentifier, string applicationName, string databaseName, string schemaName, bool forceFreshData)
			=> Invoke(ServerMethod.GetTableNames, null, () => MetaDictionary.GetMetaDatabase(databaseName).GetMetaSchema(schemaName).GetTableNames(applicationName, forceFreshData),
				userIdentifier, applicationName, databaseName, schemaName, forceFreshData);

		public IList<string> GetSequenceNames(string userIdentifier, string applicationName, string databaseName, string schemaName, bool forceFreshData)
			=> Invoke(ServerMethod.GetSequenceNames, null, () => MetaDictionary.GetMetaDatabase(databaseName).GetMetaSchema(schemaName).GetSequenceNames(applicationName, forceFreshData),
				userIdentifier, applicationName, databaseName, schemaName, forceFreshData);

		/// <summary>
		/// forceFreshTable is passed down to the meta schema in the same way.
		/// </summary>
		public MetaTable GetMetaTable(string userIdentifier, string applicationName, string databaseName, string schemaName, string tableName, bool forceFreshTable)
			=> Invoke(ServerMethod.GetMetaTable, null, () => MetaDictionary.GetMetaDatabase(databaseName).GetMetaSchema(schemaName).GetMetaTable(tableName, applicationName, forceFreshTable),
				userIdentifier, applicationName, databaseName, schemaName, tableName, forceFreshTable);

		/// <summary>
		/// Each database's changes are written in a transaction of their own; after all of them, the
		/// locks of the given session are released.
		/// </summary>
		public int UpdateData(string userIdentifier, string applicationName, ICollection<UpdateDatabase> changes, string sessionIdForReleaseLocks, string cancellationId)
			=> Invoke(ServerMethod.UpdateData, cancellationId, () =>
			{
				int result = 0;
				foreach (var change in changes)
				{
					using (var wrapper = DbServerPoolManager.GetServer(change.DatabaseName, applicationName, false, cancellationId))
					{
						// Each database gets its own wrapper, disposed before the next; example:
						// changes to two databases returning 3 and 5 give 8.
						result += wrapper.Server.UpdateData(change, userIdentifier, true);
					}
				}
				// An exception in any database ends the loop before this point, so the release is
				// skipped and the error becomes a fault; a null or empty session id also skips it.
				if (!string.IsNullOrEmpty(sessionIdForReleaseLocks))
					lockManager.Value.ReleaseLocks(applicationName, sessionIdForReleaseLocks, null);
				return result;
			}, userIdentifier, applicationName, changes, sessionIdForReleaseLocks, cancellationId);

		/// <summary>
		/// One-way: a cancellation that finds nothing running, or fails, is only logged.
		/// </summary>
		public void Cancel(string userIdentifier, string applicationName, string cancellationId)
		{
			// Logs through MethodLogger directly instead of Invoke, so no error ever reaches the
			// client as a fault.
			using (var log = MethodLogger.Get(ServerMethod.Cancel, logger, userIdentifier, applicationName, cancellationId))
			{
				try
				{
					// Logs false when no active server has this id or TryCancel returns false; &&
					// skips TryCancel in the first case.
					log.LogResult(DbServerPoolManager.TryGetActiveServer(cancellationId, out var entry) && entry.TryCancel(cancellationId));
				}
				catch (Exception exception) when (!exception.IsFatal())
				{
					// A non-fatal error is only logged as a warning; fatal ones pass through.
					log.LogWarning(exception);
				}
			}
		}

		public IList<JaltaliaDeploymentFileInfo> GetDependentFiles(string userIdentifier, string applicationName)
			=> Invoke(ServerMethod.GetDependentFiles, null, () => DeploymentManager.GetDependentFiles(applicationName), userIdentifier, applicationName);

		/// <summary>
		/// Uses the shared deploymentManager instance rather than a static call.
		/// </summary>
		public Stream DownloadFile(string userIdentifier, string applicationName, JaltaliaDeploymentFileInfo fileInfo, StreamOptions options)
			=> Invoke(ServerMethod.DownloadFile, null, () => deploymentManager.DownloadFile(applicationName, fileInfo, options), userIdentifier, applicationName, fileInfo, options);

		public ICollection<LockInfo> TryAcquireLocks(string userIdentifier, string applicationName, string sessionId, TimeSpan lockTimeout, ICollection<LockKey> keys)
			=> Invoke(ServerMethod.TryAcquireLock, null, () => lockManager.Value.TryAcquireLocks(userIdentifier, applicationName, sessionId, lockTimeout, keys),
				userIdentifier, applicationName, sessionId, lockTimeout, keys);

		/// <summary>
		/// Uses the Action overload of Invoke, so the logged result is null.
		/// </summary>
		public void ReleaseLocks(string userIdentifier, string applicationName, string sessionId, ICollection<LockKey> keys)
			=> Invoke(ServerMethod.ReleaseLocks, () => lockManager.Value.ReleaseLocks(applicationName, sessionId, keys), userIdentifier, applicationName, sessionId, keys);

		public ICollection<LockInfo> ListLocks(string userIdentifier, string applicationName, ListLocksRequest request)
			=> Invoke(ServerMethod.ListLocks, null, () => lockManager.Value.ListLocks(request), userIdentifier, applicationName, request);

		public int RefreshLocks(string userIdentifier, string applicationName, string sessionId, TimeSpan lockTimeout)
			=> Invoke(ServerMethod.RefreshLocks, null, () => lockManager.Value.RefreshLocks(applicationName, sessionId, lockTimeout), userIdentifier, applicationName, sessionId, lockTimeout);

		public ArchiveFileInfo ArchiveGetFileInfo(string userIdentifier, string applicationName, string archiveName, string filePath)
			=> Invoke(ServerMethod.ArchiveGetFileInfo, null, () => JaltaliaArchiveManager.GetFileInfo(applicationName, archiveName, filePath), userIdentifier, applicationName, archiveName, filePath);

		public Stream ArchiveDownloadStream(string userIdentifier, string applicationName, string archiveName, string filePath)
			=> Invoke(ServerMethod.ArchiveDownloadStream, null, () => JaltaliaArchiveManager.DownloadStream(applicationName, archiveName, filePath), userIdentifier, applicationName, archiveName, filePath);

		/// <summary>
		/// Only the request's identifying fields are logged, not the request itself.
		/// </summary>
		public void ArchiveUploadStream(UploadArchiveFileRequest request)
			=> Invoke(ServerMethod.ArchiveUploadStream, () => JaltaliaArchiveManager.UploadStream(request), request.UserIdentifier, request.ApplicationName, request.ArchiveName, request.FilePath);

		public void ArchiveDeleteFile(string userIdentifier, string applicationName, string archiveName, string filePath)
			=> Invoke(ServerMethod.ArchiveDeleteFile, () => JaltaliaArchiveManager.DeleteFile(applicationName, archiveName, filePath), userIdentifier, applicationName, archiveName, filePath);

		/// <summary>
		/// ToList forces the listing inside Invoke's try, so errors from any deferred enumeration
		/// become faults and the logged result is the full list.
		/// </summary>
		public IEnumerable<ArchiveFileInfo> ArchiveListFiles(string userIdentifier, string applicationName, string archiveName, string path, string fileMask, bool recursive)
			=> Invoke(ServerMethod.ArchiveListFiles, null, () => JaltaliaArchiveManager.ListFiles(applicationName, archiveName, path, fileMask, recursive).ToList(),
				userIdentifier, applicationName, archiveName, path, fileMask, recursive);

		/// <summary>
		/// Checked by LogonManager with the request's domain, user name and password.
		/// </summary>
		public bool IsLogonValid(IsLogonValidRequest request)
			=> Invoke(ServerMethod.IsLogonValid, null, () => LogonManager.IsLogonValid(request.Domain, request.UserName, request.Password), request);

		/// <summary>
		/// Over WCF a query result is streamed while it is produced; in-process it is written to
		/// memory before it is returned.
		/// </summary>
		private static bool IsRemoteCall => OperationContext.Current != null;

		/// <summary>
		/// Borrows a server with the two-argument GetServer and no cancellation id; action's result
		/// is returned after the wrapper is disposed, whether action returned or threw.
		/// </summary>
		private static T WithServer<T>(string databaseName, string applicationName, Func<IJaltaliaDbServer, T> action)
		{
			using (var wrapper = DbServerPoolManager.GetServer(databaseName, applicationName))
			{
				return action(wrapper.Server);
			}
		}

		/// <summary>
		/// Adapts the Action to a Func returning null, so void operations share the logging and
		/// fault path, always without a cancellation id.
		/// </summary>
		private static void Invoke(ServerMethod method, Action action, params object[] parameters)
			=> Invoke<object>(method, null, () => { action(); return null; }, parameters);

		/// <summary>
		/// MethodLogger.Get receives the parameters for the log; LogResult is given the action's
		/// value and its return is passed back to the caller.
		/// </summary>
		private static T Invoke<T>(ServerMethod method, string cancellationId, Func<T> action, params object[] parameters)
		{
			using (var log = MethodLogger.Get(method, logger, parameters))
			{
				try
				{
					return log.LogResult(action());
				}
				catch (Exception exception) when (!exception.IsFatal())
				{
					// Fatal exceptions, as judged by IsFatal, pass through unchanged; others are
					// filtered by the log and replaced by a fault that carries the cancellation
					// id.
					throw ExceptionConverter.GetFaultException(log.FilterException(exception), true, cancellationId);
				}
			}
		}
	}
}
