/*
 * Implements the shared part of a database-server session on top of an ADO.NET provider factory.
 * Connect builds one connection, a data adapter and two commands, the main Command and a separate
 * metadata command, and every later call reuses them. Each query or update takes the same path:
 * start the log timer, let SqlParser prepare Command, run it through InvokeWithErrorHandler, log
 * the SQL with its duration, then reset the parser's command. Results come back as DataTables,
 * scalars, parameter dictionaries, or XML written by the data serializer, which polls the cancel
 * flag. Derived classes supply dialect SQL, session ids, lock providers and error hooks.
 */
using Jaltalia.Configuration.DataAccessServer;
using Jaltalia.Data.Interfaces;
using Jaltalia.Data.Internal;
using Jaltalia.Data.Server.Internal;
using Jaltalia.Data.Server.Locking;
using Jaltalia.Annotations;
using Jaltalia.Diagnostics;
using Jaltalia.Locking;
using Jaltalia.ServiceModel;
using Jaltalia.Xml;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;

namespace Jaltalia.Data.Server
{
	/// <summary>
	/// All public calls share one Command whose text and parameters are overwritten per call, so
	/// calls are meant to run one after another, and Connect must come before any of them.
	/// </summary>
	public abstract class JaltaliaDbServerBase : IDisposable, IJaltaliaDbServer
	{
		private readonly IDataToXmlSerializer dataSerializer;
		/// <summary>
		/// Metadata cache for the configured database, fetched in Connect by database name.
		/// ApplyConstraints, UpdateData and QueryObjects read table definitions from it, and
		/// ExecuteProcedure evicts cached procedure parameters from it.
		/// </summary>
		private MetaDatabase dataDictionary;
		private DbDataAdapter adapter;
		/// <summary>
		/// Second command used only for column metadata lookups, so reading a table definition does
		/// not overwrite the text and parameters of Command. It joins transactions together with
		/// Command in BeginTransaction.
		/// </summary>
		private DbCommand metaCommand;

		private string dbServerName;
		private string fullName;
		private string applicationName;
		private bool caseSensitive;
		private bool readOnly;
		/// <summary>
		/// Handed to every DbMetaTable built in GetMetaTableCore.
		/// </summary>
		private string pseudoDeleteColumnName;
		private readonly DbProviderFactory factory;
		private LockProviderBase lockProvider;
		/// <summary>
		/// Started by StartLogTimer and stopped by LogMethodDuration or LogSql when they write a
		/// duration.
		/// </summary>
		private readonly MultipleStopwatch stopwatch = new MultipleStopwatch();

		// all flags up to and including Nullable
		private const DataTableConstraints allTableConstraints = DataTableConstraints.NullCheck
			| (DataTableConstraints.NullCheck - 1);

		/// <summary>
		/// Read once through LockProvider and cached there.
		/// </summary>
		protected abstract LockProviderBase LockProviderCore { get; }

		/// <summary>
		/// Logger is first named after the concrete type; Connect replaces it once the session id
		/// is known. The serializer gets a lambda rather than the flag's value, so it sees
		/// WasCanceled change during a long write, for example after Cancel.
		/// </summary>
		internal JaltaliaDbServerBase(
			DbProviderFactory factory,
			SqlParserBase sqlParser,
			ICollection<Type> lobTypes,
			Func<DbTableSerializer, int, bool, DbFieldSerializer> createFieldSerializer,
			Func<DbDataReader, int, TimeSpan> getTimeSpan)
		{
			Logger = new JaltaliaLog(GetType().Name);
			this.factory = factory;
			SqlParser = sqlParser;
			this.dataSerializer = new DataToXmlSerializer(
				lobTypes,
				createFieldSerializer,
				getTimeSpan,
				() => WasCanceled);
		}

		/// <summary>
		/// Lets the provider tell ExecuteProcedure whether a failure came from a procedure whose
		/// parameter list no longer matches the cached one. A true result triggers one retry with
		/// fresh parameters.
		/// </summary>
		protected abstract bool WasProcedureChanged(Exception exception);

		protected abstract string DatabaseServerNameCore { get; }

		/// <summary>
		/// False before Connect, after Dispose (Connection is null), or when the connection is no
		/// longer Open.
		/// </summary>
		public virtual bool CanBePooled => Connection != null && Connection.State == ConnectionState.Open;

		public abstract object GetSequenceValue(string schemaName, string sequenceName);
		public abstract string GetSequenceValuesSql(string schemaName, string sequenceName, int count);

		public int SessionId { get; private set; }

		public string DatabaseName { get; private set; }

		/// <summary>
		/// Asked from the server on first read and cached. A null result from
		/// DatabaseServerNameCore is not cached, so it would be asked for again on the next read.
		/// </summary>
		public string DatabaseServerName
		{
			get
			{
				if (dbServerName == null)
				{
					dbServerName = DatabaseServerNameCore;
				}
				return dbServerName;
			}
		}

		public abstract DateTime DbNow { get; }

		protected abstract string GetSchemaNamesSql(SchemaKind schemaKind);

		protected abstract string TableNamesCommand { get; }

		protected abstract void SetSequenceNamesSql(string schemaName);

		protected abstract void SetParameterValue(DbParameter parameter, object value, MetaTable metaTable, string columnName);

		protected SqlParserBase SqlParser { get; }

		protected DbConnection Connection { get; private set; }

		protected DbCommand Command { get; private set; }

		protected JaltaliaLog Logger { get; private set; }

		/// <summary>
		/// Guards the write entry points ExecuteNonQuery and UpdateData. readOnly comes from the
		/// application configuration given to Connect, so it is false before Connect.
		/// </summary>
		private void CheckWriteAccess()
		{
			if (readOnly)
			{
				throw new ReadOnlyException(ServerErrors.WriteAccessNotAllowed.FormatWith(DatabaseName, applicationName));
			}
		}

		/// <summary>
		/// Runs whatever Command currently holds, so callers must have prepared it. The timeout
		/// switch is scoped to the using block and is disposed whether the call succeeds or throws.
		/// ExecuteProcedure uses this for both its first try and its retry.
		/// </summary>
		internal int CallExecuteNonQueryCore(TimeSpan? commandTimeout)
		{
			using (Command.SwitchTimeout(commandTimeout))
			{
				BeforeExecuteCommand(Command);

				return InvokeWithErrorHandler(Command, c => c.ExecuteNonQuery(), "ExecuteNonQuery");
			}
		}

		[MayOmitBaseMethodCall]
		protected virtual void HandleDatabaseException(Exception exception)
		{
		}

		[MayOmitBaseMethodCall]
		protected virtual void BeforeQueryObject(QueryObjectsParameter query)
		{
		}

		[MayOmitBaseMethodCall]
		protected virtual void BeforeExecuteCommand(DbCommand command)
		{
		}

		/// <summary>
		/// Wraps every database call. On failure it logs the command text and parameters, lets the
		/// subclass react through HandleDatabaseException, then rethrows the original exception
		/// with its stack trace. For an adapter input there is no command in hand, so the main
		/// Command, which is the adapter's SelectCommand, is logged instead.
		/// </summary>
		private TResult InvokeWithErrorHandler<TInput, TResult>(TInput input, Func<TInput, TResult> callback, string methodName)
		{
			try
			{
				return callback(input);
			}
			catch (Exception exception)
			{
				var cmd = input is DbCommand command ? command : Command;
				Logger.ErrorFormat(exception, "Fehler bei {0}({1})\r\nParameters: {2}", methodName, cmd.CommandText, cmd.Parameters.ParametersToString());
				HandleDatabaseException(exception);
				throw;
			}
		}

		/// <summary>
		/// Starts timing only when a later log call will write the duration: at info level, or at
		/// debug level for the per-statement timing in UpdateData. Each start is matched by a Stop
		/// in LogMethodDuration or LogSql under the same level checks.
		/// </summary>
		private void StartLogTimer(bool forDebugging)
		{
			if (Logger.IsInfoEnabled || (forDebugging && Logger.IsDebugEnabled))
			{
				stopwatch.Start();
			}
		}

		private void LogMethodDuration(string method)
		{
			if (Logger.IsInfoEnabled)
			{
				LogMethodDuration(method, new object[0]);
			}
		}

		private void LogMethodDuration(string method, string argument)
		{
			if (Logger.IsInfoEnabled)
			{
				LogMethodDuration(method, new object[] { argument });
			}
		}

		private void LogMethodDuration(string method, string argument1, string argument2)
		{
			if (Logger.IsInfoEnabled)
			{
				LogMethodDuration(method, new object[] { argument1, argument2 });
			}
		}

		/// <summary>
		/// With arguments, method is used as a composite format string. For example, "GetTableNames
		/// - SchemaName: '{0}'" with "dbo" logs "GetTableNames - SchemaName: 'dbo' - Duration: …".
		/// Without arguments the text is appended literally, so braces in it are not interpreted.
		/// </summary>
		private void LogMethodDuration(string method, object[] arguments)
		{
			if (!Logger.IsInfoEnabled)
			{
				return;
			}

			var builder = new StringBuilder();

			if (arguments.IsNullOrEmpty())
			{
				builder.Append(method);
			}
			else
			{
				builder.AppendFormat(CultureInfo.InvariantCulture, method, arguments);
			}

			builder.Append(" - Duration: ");
			builder.Append(stopwatch.Stop().ToString());

			Logger.Info(builder.ToString());
		}

		private void LogSql(string method, bool writeExecutionDuration)
		{
			LogSql(method, null, writeExecutionDuration, false);
		}

		private void LogSql(string method, object result)
		{
			LogSql(method, result, writeExecutionDuration: true, forDebugging: false);
		}

		private void LogSql(string method, object result, bool writeExecutionDuration, bool forDebugging)
		{
			// Returns early unless info is on, or the call is for debugging and debug is on.
			// forDebugging also picks Debug over Info for the write below.
			if (!Logger.IsInfoEnabled)
			{
				if (!(forDebugging && Logger.IsDebugEnabled))
				{
					return;
				}
			}

			const int defaultCapacity = 50;
			const int defaultParamterCapacity = 20;

			// This is only a capacity estimate. For example, method "QueryData" (9 chars), 30
			// chars of SQL, two parameters and a duration give 50 + 9 + 30 + 20 × 3 = 149; the
			// builder grows if the text is longer.
			var builder = new StringBuilder(defaultCapacity + method.Length + Command.CommandText.Length + (defaultParamterCapacity * (Command.Parameters.Count + (writeExecutionDuration ? 1 : 0))));
			builder.Append(method);
			builder.WriteCommandText(Command.CommandText);
			builder.WriteParameters(Command.Parameters);
			builder.WriteResult(result);

			// The stopwatch is stopped only when the caller asks for a duration. The "- in" log of
			// ExecuteProcedure passes false, so the timer keeps running until the "- out" log.
			if (writeExecutionDuration)
			{
				builder.Append(" - Duration: ");
				builder.Append(stopwatch.Stop().ToString());
			}

			if (forDebugging)
			{
				Logger.Debug(builder.ToString());
			}
			else
			{
				Logger.Info(builder.ToString());
			}
		}

		/// <summary>
		/// Order matters here. The commands must exist before SqlParser is pointed at Command and
		/// before ConnectCore opens the connection. fullName and the logger can only be built after
		/// ConnectCore returns the session id. The connection string goes through the provider's
		/// builder so ConnectCore can remove the password before logging a failure.
		/// </summary>
		public void Connect(DatabaseConfigurationElement dbConfig, ApplicationConfigurationElement appConfig)
		{
			if (dbConfig == null)
			{
				throw new ArgumentNullException(nameof(dbConfig));
			}
			if (appConfig == null)
			{
				throw new ArgumentNullException(nameof(appConfig));
			}

			StartLogTimer(false);

			DatabaseName = dbConfig.Name;
			caseSensitive = dbConfig.CaseSensitive;
			applicationName = appConfig.Name;
			readOnly = appConfig.ReadOnly;
			dataDictionary = MetaDictionary.GetMetaDatabase(DatabaseName);
			pseudoDeleteColumnName = dbConfig.PseudoDeleteColumnName;

			var builder = factory.CreateConnectionStringBuilder().IsNotNull(nameof(factory) + "." + nameof(factory.CreateConnectionStringBuilder) + "()");
			builder.ConnectionString = dbConfig.ConnectionString;

			Connection = factory.CreateConnection().IsNotNull(nameof(factory) + "." + nameof(factory.CreateConnection) + "()");
			adapter = factory.CreateDataAdapter().IsNotNull(nameof(factory) + "." + nameof(factory.CreateDataAdapter) + "()");
			Command = Connection.CreateCommand();
			metaCommand = Connection.CreateCommand();
			// The adapter reads through the same Command that SqlParser prepares, so QueryData
			// only has to prepare Command before Fill.
			adapter.SelectCommand = Command;
			SqlParser.Command = Command;
			SqlParser.DataDictionary = dataDictionary;

			SessionId = ConnectCore(builder, dbConfig, appConfig, Command, metaCommand);

			fullName = $"{GetType().Name} ({DatabaseName} - {applicationName} - {SessionId})";
			SqlParser.LoggerName = $"{SqlParser.LoggerName} ({DatabaseName} - {applicationName} - {SessionId})";

			// Recreated so every later log line carries type, database, application and session id
			// from ToString.
			Logger = new JaltaliaLog(this.ToString());
			LogMethodDuration(nameof(Connect));
		}

		/// <summary>
		/// Fills a disconnected DataTable from the prepared Command. The query's constraint flags
		/// decide which schema details are loaded and kept.
		/// </summary>
		public DataTable QueryData(QueryDataParameter query)
		{
			if (query == null)
			{
				throw new ArgumentNullException(nameof(query));
			}

			StartLogTimer(false);
			PrepareQueryData(query);

			DataTable result = new DataTable();
			// A null limit means unlimited. Zero or a negative limit reads only the column schema,
			// so MaxRecordCount 0 returns an empty table that still has its columns.
			int maxRecordCount = query.MaxRecordCount ?? int.MaxValue;
			var constraints = query.GetConstraints();

			using (Command.SwitchTimeout(query.CommandTimeout))
			{
				BeforeExecuteCommand(Command);

				if (maxRecordCount <= 0)
				{
					InvokeWithErrorHandler(
						adapter,
						a => a.FillSchema(result, SchemaType.Mapped),
						"Adapter.FillSchema");
				}
				else
				{
					// Schema is loaded before the data only when a flag in the mask of NullCheck
					// and all lower flags is requested, since Fill alone does not set keys,
					// lengths or nullability. If NullCheck were the bit 8, the mask would be 8 | 7
					// = 15, covering bits 1, 2, 4 and 8.
					if ((constraints & allTableConstraints) != 0)
					{
						InvokeWithErrorHandler(
							adapter,
							a => a.FillSchema(result, SchemaType.Mapped),
							"Adapter.FillSchema");
					}

					InvokeWithErrorHandler(
						adapter,
						a => a.Fill(0, maxRecordCount, result),
						"Adapter.Fill");
				}

				// A table that must carry data but has no readable columns is refused instead of
				// being returned empty.
				if (constraints.HasFlag(DataTableConstraints.RequiresData) && result.Columns.Count == 0)
				{
					throw new UnauthorizedAccessException(ServerErrors.UpdatesNotAllowed);
				}

				// Skipped only for ExcludeMetadata. IncludeMetadata and OnlyMetadata both get the
				// DateTime mode change and the constraints from the data dictionary.
				if (query.MetadataOption != MetadataOption.ExcludeMetadata)
				{
					AdjustDateTimeColumns(result);
					ApplyConstraints(result, query.SqlCommand, query.GetConstraints());
				}

				result.RemoveConstraints(constraints);

				LogSql(nameof(QueryData), result.Rows.Count);
				// Every query path calls ResetCommand only after logging, because LogSql reads the
				// prepared text and parameters from Command.
				SqlParser.ResetCommand();

				return result;
			}
		}

		private void PrepareQueryData(QueryDataParameter query)
		{
			SqlParser.PrepareCommand(query.SqlCommand, CommandType.Text, query.Parameters);
		}

		/// <summary>
		/// DateTime columns store values as Unspecified kind, so they keep the clock time read from
		/// the database instead of being tagged local or UTC.
		/// </summary>
		private static void AdjustDateTimeColumns(DataTable table)
		{
			foreach (var dataColumn in table.Columns.OfType<DataColumn>())
			{
				if (dataColumn.DataType == typeof(DateTime))
				{
					dataColumn.DateTimeMode = DataSetDateTime.Unspecified;
				}
			}
		}

		/// <summary>
		/// Works only when SqlParser finds one schema and table in the SQL; otherwise the table is
		/// returned as filled. Column rules apply only when primary keys are requested and
		/// TrySetPrimaryKey succeeds, so MaxLengths, DefaultValues and NullCheck have no effect on
		/// their own.
		/// </summary>
		private void ApplyConstraints(DataTable dataTable, string sqlCommand, DataTableConstraints constraints)
		{
			if (!SqlParser.TryGetTableName(sqlCommand, out string schemaName, out string tableName))
			{
				return;
			}

			MetaTable metaTable = dataDictionary.GetMetaSchema(schemaName).GetMetaTable(tableName, applicationName, false, this);

			// The table name and extended properties record which database, schema and table the
			// rows came from.
			dataTable.TableName = metaTable.TableIdentifier;
			dataTable.ExtendedProperties["DatabaseName"] = DatabaseName;
			dataTable.ExtendedProperties["SchemaName"] = schemaName;
			dataTable.ExtendedProperties["TableName"] = tableName;

			if (constraints.HasFlag(DataTableConstraints.PrimaryKeys) && TrySetPrimaryKey(dataTable, metaTable))
			{
				foreach (MetaColumn metaColumn in metaTable.Columns)
				{
					DataColumn dataColumn = dataTable.Columns[metaColumn.Name];

					if (dataColumn != null)
					{
						// A length is set only on string columns that have none yet, and only when
						// the dictionary knows a positive length.
						if (constraints.HasFlag(DataTableConstraints.MaxLengths) && dataColumn.DataType == typeof(string) && dataColumn.MaxLength <= 0 && metaColumn.Length > 0)
						{
							try
							{
								dataColumn.MaxLength = metaColumn.Length;
							}
							catch (ArgumentException)
							{
								// Existing data is longer; the column stays unlimited.
							}
						}

						if (constraints.HasFlag(DataTableConstraints.DefaultValues) && !metaColumn.DefaultValue.IsNullOrEmpty())
						{
							try
							{
								dataColumn.DefaultValue = metaColumn.DefaultValue;
							}
							catch (ArgumentException exception)
							{
								Logger.InfoFormat(exception, ServerErrors.ErrorWhileSettingDefaultValue, metaColumn.DefaultValue, DatabaseName, schemaName, tableName, sqlCommand);
							}
							catch (FormatException exception)
							{
								Logger.InfoFormat(exception, ServerErrors.ErrorWhileSettingDefaultValue, metaColumn.DefaultValue, DatabaseName, schemaName, tableName, sqlCommand);
							}
						}

						if (constraints.HasFlag(DataTableConstraints.NullCheck))
						{
							try
							{
								dataColumn.AllowDBNull = metaColumn.IsNullable;
							}
							catch (DataException)
							{
								// Rows already hold nulls; the column keeps allowing them.
							}
						}

						// Set for every matched column, whatever constraint flags were requested.
						dataColumn.ExtendedProperties["LogChanges"] = (int)metaColumn.LogChanges;
						// Server-generated columns are flagged IsCalculated, made nullable and
						// have AutoIncrement turned off. Rows added on the client then need no
						// value for them, and the DataTable does not generate one.
						if (dataColumn.AutoIncrement || metaColumn.IsCalculated)
						{
							dataColumn.ExtendedProperties["IsCalculated"] = true;
							dataColumn.AutoIncrement = false;
							dataColumn.AllowDBNull = true;
						}
					}
				}
			}
		}

		public object QueryScalar(string sqlCommand) => QueryScalar(sqlCommand, null, null);

		public object QueryScalar(string sqlCommand, object[] sqlParameters) => QueryScalar(sqlCommand, sqlParameters, null);

		/// <summary>
		/// A DBNull result becomes null through ReviseScalarValue, so callers see null both for no
		/// row and for a NULL value.
		/// </summary>
		public object QueryScalar(string sqlCommand, object[] sqlParameters, TimeSpan? commandTimeout)
		{
			StartLogTimer(false);

			SqlParser.PrepareCommand(sqlCommand, CommandType.Text, sqlParameters);
			object result;

			using (Command.SwitchTimeout(commandTimeout))
			{
				BeforeExecuteCommand(Command);

				result = ReviseScalarValue(InvokeWithErrorHandler(Command, c => c.ExecuteScalar(), "ExecuteScalar"));
			}

			LogSql(nameof(QueryScalar), result);
			SqlParser.ResetCommand();

			return result;
		}

		/// <summary>
		/// This public path applies the read-only check. ConnectCore calls ExecuteNonQueryCore
		/// directly, so the initialization command still runs for read-only applications.
		/// </summary>
		public int ExecuteNonQuery(string sqlCommand, object[] sqlParameters, TimeSpan? commandTimeout)
		{
			CheckWriteAccess();
			return ExecuteNonQueryCore(sqlCommand, sqlParameters, commandTimeout);
		}

		private int ExecuteNonQueryCore(string sqlCommand, object[] sqlParameters, TimeSpan? commandTimeout)
		{
			StartLogTimer(false);

			SqlParser.PrepareCommand(sqlCommand, CommandType.Text, sqlParameters);
			int result = CallExecuteNonQueryCore(commandTimeout);

			LogSql(nameof(ExecuteNonQueryCore), result);
			SqlParser.ResetCommand();

			return result;
		}

		/// <summary>
		/// Returns every parameter of the executed command by name, with DBNull turned into null,
		/// so output and return values come back together with the inputs.
		/// </summary>
		public Dictionary<string, object> ExecuteProcedure(string procedureName, object[] procedureParameters, TimeSpan? commandTimeout)
		{
			StartLogTimer(false);

			// Sybase erlaubt zwar das Aufruf-Schema "p;1()", aber Oracle dann *nicht*!
			// ODBCControl (in Ocean) schickt aber "ExpressionType=StoredProcedure", aber "CommandText=ProcName()" (i.e. String.Empty für Parameter)
			// und Oracle stellt sich dann quer. "p;1()" zeigt, dass es mit Sybase ohne Probs klappt.
			// "p()" geht *überall* (ok, *mit* Sybase).

			if (!procedureName.IsNullOrEmpty() && procedureName.EndsWith("()", StringComparison.Ordinal))
			{
				// Strips a trailing empty argument list, so "MyProc()" becomes "MyProc", because
				// the command runs as a stored procedure by name.
				procedureName = procedureName.Left(procedureName.Length - 2);
			}

			SqlParser.PrepareCommand(procedureName, CommandType.StoredProcedure, procedureParameters);
			LogSql(nameof(ExecuteProcedure) + " - in", false);

			Dictionary<string, object> result;
			try
			{
				CallExecuteNonQueryCore(commandTimeout);
			}
			catch (Exception exception)
			{
				// Only a procedure-changed failure is retried, and only once. The cached
				// parameters are dropped so PrepareCommand builds a new collection; a second
				// failure propagates.
				if (!WasProcedureChanged(exception))
				{
					throw;
				}

				dataDictionary.RemoveProcedureParameters(Command);

				// prepare the command with the new parameter collection
				SqlParser.PrepareCommand(procedureName, CommandType.StoredProcedure, procedureParameters);

				CallExecuteNonQueryCore(commandTimeout);
			}
			result = new Dictionary<string, object>(Command.Parameters.Count);

			foreach (var parameter in Command.Parameters.OfType<DbParameter>())
			{
				result.Add(parameter.ParameterName, ReviseScalarValue(parameter.Value));
			}

			LogSql(nameof(ExecuteProcedure) + " - out", true);
			SqlParser.ResetCommand();

			return result;
		}

		/// <summary>
		/// The read-only check comes before the null check, so a read-only application gets
		/// ReadOnlyException even for null changes. CdcManager.LogChanges runs only after all
		/// tables were written; an exception skips it and also skips ResetCommand.
		/// </summary>
		public int UpdateData(UpdateDatabase changes, string userIdentifier, bool useTransaction)
		{
			CheckWriteAccess();

			if (changes == null)
			{
				throw new ArgumentNullException(nameof(changes));
			}

			StartLogTimer(false);
			// Generated INSERT, UPDATE and DELETE text is assigned to Command directly, so the
			// command type is set here instead of through PrepareCommand.
			Command.CommandType = CommandType.Text;
			int result;

			using (Command.SwitchTimeout(changes.CommandTimeout))
			{
				result = UpdateDataCore(changes, userIdentifier, useTransaction);
			}

			CdcManager.LogChanges(changes, userIdentifier);
			SqlParser.ResetCommand();
			LogMethodDuration(nameof(UpdateData) + " for User '{0}'", userIdentifier);

			return result;
		}

		#region UpdateDataCore

		/// <summary>
		/// Returns the number of executed statements across all tables. With a transaction, any
		/// failure rolls back every table and rethrows; without one, tables written before a
		/// failure stay written.
		/// </summary>
		internal virtual int UpdateDataCore(UpdateDatabase changes, string userIdentifier, bool useTransaction)
		{
			int result = 0;

			if (useTransaction)
			{
				using (IDbTransaction transaction = BeginTransaction())
				{
					// BeginTransaction has already attached the transaction to both commands.
					// ClearTransaction in finally detaches them whether commit or rollback
					// happened.
					Command.Transaction = (DbTransaction)transaction;

					try
					{
						// mehrere Tabellen...
						foreach (UpdateTable table in changes.Tables)
						{
							result += UpdateData(table, userIdentifier);
						}

						transaction.Commit();
					}
					catch
					{
						transaction.TryRollback();

						throw;
					}
					finally
					{
						ClearTransaction();
					}
				}
			}
			else
			{
				// mehrere Tabellen...
				foreach (UpdateTable table in changes.Tables)
				{
					result += UpdateData(table, userIdentifier);
				}
			}

			return result;
		}

		/// <summary>
		/// Runs one statement per object, in the order of changes.Objects. Each statement must
		/// affect exactly one row, except inserts, which also accept -1 or more than one. A null
		/// builder from the parser skips the object without counting it.
		/// </summary>
		private int UpdateData(UpdateTable changes, string userIdentifier)
		{
			if (changes == null)
			{
				throw new ArgumentNullException(nameof(changes));
			}

			StartLogTimer(false);
			int result = 0;

			// die DBMS-Tabelle
			string tableName = SqlParser.GetTableName(changes);

			// die Meta-Daten
			MetaTable metaTable = dataDictionary.GetMetaSchema(changes.SchemaName).GetMetaTable(changes.TableName, applicationName, false, this);

			// ...mehrere Objekte
			foreach (var item in changes.Objects)
			{
				// Clears the previous object's parameters before the parser adds the ones for this
				// statement.
				Command.Parameters.Clear();

				StringBuilder builder = null;

				switch (item.UpdateKind)
				{
					case UpdateKind.Insert:
						builder = SqlParser.GenerateInsertCommand(item, tableName, metaTable);
						break;

					case UpdateKind.Delete:
						builder = SqlParser.GenerateDeleteCommand(item, tableName, metaTable);
						break;

					case UpdateKind.Update:
						builder = SqlParser.GenerateUpdateCommand(item, tableName, metaTable);
						break;

					default:
						throw new InvalidOperationException(JaltaliaErrors.UnknownEnumMember.FormatWith(item.UpdateKind));
				}

				if (builder != null)
				{
					Command.CommandText = builder.ToString();
					BeforeExecuteCommand(Command);

					// Each statement is timed separately, also for debug logging, and the
					// debugging LogSql call below stops the timer.
					StartLogTimer(true);
					int affectedRows;

					try
					{
						affectedRows = InvokeWithErrorHandler(Command, c => c.ExecuteNonQuery(), "ExecuteNonQuery");
						LogSql(nameof(UpdateData), affectedRows, true, true);
					}
					catch (Exception exception)
					{
						// Throws what GetRevisedException returns when given the record key, the
						// full table identifier and the update kind, so a failure in a batch names
						// the object that caused it.
						throw exception.GetRevisedException(
							new UpdateRecordInformation(
								item.Key,
								new TableIdentifier(DatabaseName, changes.SchemaName, changes.TableName),
								item.UpdateKind),
							null);
					}

					// For example, an UPDATE matching no row throws not found; a DELETE reporting
					// 3 rows or -1 throws too many records; an INSERT reporting -1 is accepted.
					switch (affectedRows)
					{
						case 0:
							throw SqlParser.CreateNoRecordsFound(DatabaseName, changes, item);

						case -1:
							// --> ODBC: nicht unterstützt
							if (item.UpdateKind != UpdateKind.Insert)
							{
								throw SqlParser.CreateTooManyRecordsFound(DatabaseName, changes, item);
							}
							break;

						default:
							// --> OLEDB
							if (item.UpdateKind != UpdateKind.Insert)
							{
								throw SqlParser.CreateTooManyRecordsFound(DatabaseName, changes, item);
							}
							break;

						case 1:
							break;
					}

					// Counts statements, not affected rows.
					result++;
				}
			}

			LogMethodDuration(nameof(UpdateData) + " on Table '{0}' for User '{1}'", changes.Identifier, userIdentifier);

			return result;
		}

		#endregion

		/// <summary>
		/// Sets the flag read by the serializer and cancels the running command. QueryDataCore and
		/// QueryObjectsCore clear the flag when they start, so a Cancel before a query begins has
		/// no lasting effect.
		/// </summary>
		public virtual void Cancel()
		{
			WasCanceled = true;
			Command?.Cancel();
		}

		public IList<string> GetSchemaNames(SchemaKind schemaKind)
		{
			StartLogTimer(false);

			var schemaNames = new List<string>();
			SqlParser.PrepareCommand(GetSchemaNamesSql(schemaKind), CommandType.Text, null);

			using (var reader = InvokeWithErrorHandler(Command, c => c.ExecuteReader(), "ExecuteReader"))
			{
				while (reader.Read())
				{
					schemaNames.Add(reader.GetString(0));
				}
			}
			SqlParser.ResetCommand();

			LogMethodDuration(nameof(GetSchemaNames));

			return schemaNames;
		}

		public IList<long> GetSequenceValues(string schemaName, string sequenceName, int count)
		{
			StartLogTimer(false);

			// count only sizes the list; how many values come back depends on the rows the
			// generated SQL yields.
			var results = new List<long>(count);
			SqlParser.PrepareCommand(GetSequenceValuesSql(schemaName, sequenceName, count), CommandType.Text, null);

			using (var reader = InvokeWithErrorHandler(Command, c => c.ExecuteReader(), "ExecuteReader"))
			{
				// The read method is picked once from the first column's type. Int columns are
				// read with GetInt32 and widened; any other type is read with GetInt64.
				Func<DbDataReader, long> getValue = reader.GetFieldType(0) == typeof(int)
					? (Func<DbDataReader, long>)GetInt
					: GetLong;

				while (reader.Read())
				{
					results.Add(getValue(reader));
				}
			}
			SqlParser.ResetCommand();

			LogMethodDuration(nameof(GetSequenceValues));

			return results;

			// Local methods

			long GetInt(DbDataReader reader)
			{
				return reader.GetInt32(0);
			}

			long GetLong(DbDataReader reader)
			{
				return reader.GetInt64(0);
			}
		}

		public IList<string> GetTableNames(string schemaName)
		{
			StartLogTimer(false);

			// The schema name is the only parameter of the table-name SQL.
			SqlParser.PrepareCommand(TableNamesCommand, CommandType.Text, new string[] { schemaName });
			IList<string> result;
			using (var reader = InvokeWithErrorHandler(Command, c => c.ExecuteReader(), "ExecuteReader"))
			{
				result = new List<string>();

				while (reader.Read())
				{
					result.Add(reader.GetString(0));
				}
			}
			SqlParser.ResetCommand();

			LogMethodDuration($"{nameof(GetTableNames)} - SchemaName: '{{0}}'", schemaName);

			return result;
		}

		public IList<string> GetSequenceNames(string schemaName)
		{
			StartLogTimer(false);

			// Here the subclass prepares Command itself instead of returning SQL text.
			SetSequenceNamesSql(schemaName);

			IList<string> result;
			using (var reader = InvokeWithErrorHandler(Command, c => c.ExecuteReader(), "ExecuteReader"))
			{
				result = new List<string>();
				while (reader.Read())
				{
					result.Add(reader.GetString(0));
				}
			}
			SqlParser.ResetCommand();

			LogMethodDuration($"{nameof(GetSequenceNames)} - SchemaName: '{{0}}'", schemaName);

			return result;
		}

		public MetaTable GetMetaTable(string schemaName, string tableName)
		{
			StartLogTimer(false);

			if (schemaName.IsNullOrEmpty() || tableName.IsNullOrEmpty())
			{
				throw new ArgumentException(ServerErrors.TableNameNotFullyQualified.FormatWith(schemaName, tableName), nameof(tableName));
			}

			// Both names must be non-empty. CdcManager.ReviseMetaTable receives the freshly read
			// table before it is returned.
			MetaTable result = GetMetaTableCore(schemaName, tableName);
			CdcManager.ReviseMetaTable(result);

			LogMethodDuration($"{nameof(GetMetaTable)} - TableName: '{{0}}.{{1}}'", schemaName, tableName);

			return result;
		}

		/// <summary>
		/// Uses metaCommand, which must carry two parameters, schema then table. Overrides can pass
		/// other SQL or other spellings of the names; the SQL is swapped in and re-prepared only
		/// for this call and restored in finally, even on failure. The reader is disposed when the
		/// constructor returns, so DbMetaTable can only read it while being built.
		/// </summary>
		protected virtual MetaTable GetMetaTableCore(string schemaName, string tableName, string metaCommandSql = null, string schemaNameForSql = null, string tableNameForSql = null)
		{
			string oldMetaCommand = null;
			if (!metaCommandSql.IsNullOrEmpty())
			{
				oldMetaCommand = metaCommand.CommandText;
				metaCommand.CommandText = metaCommandSql;
				metaCommand.Prepare();
			}

			try
			{
				// The ForSql values go to the database, while the DbMetaTable keeps the names
				// passed as schemaName and tableName.
				metaCommand.Parameters[0].Value = schemaNameForSql ?? schemaName;
				metaCommand.Parameters[1].Value = tableNameForSql ?? tableName;

				using (var reader = InvokeWithErrorHandler(metaCommand, c => c.ExecuteReader(CommandBehavior.SingleResult), "metaCommand.ExecuteReader"))
				{
					return new DbMetaTable(DatabaseName, schemaName, tableName, reader, pseudoDeleteColumnName);
				}
			}
			finally
			{
				if (!metaCommandSql.IsNullOrEmpty())
				{
					metaCommand.CommandText = oldMetaCommand;
					metaCommand.Prepare();
				}
			}
		}

		/// <summary>
		/// Returns the number of records written. OnlyMetadata never opens a reader and returns 0.
		/// </summary>
		public int QueryData(QueryDataParameter query, XmlWriter writer)
		{
			if (query == null)
			{
				throw new ArgumentNullException(nameof(query));
			}

			StartLogTimer(false);
			PrepareQueryData(query);

			int recordCount = 0;

			// OnlyMetadata only prepares and logs the command here. No reader is opened and 0 is
			// returned.
			if (query.MetadataOption == MetadataOption.OnlyMetadata)
			{
				LogSql(nameof(QueryData), true);
			}
			else
			{
				BeforeExecuteCommand(Command);

				recordCount = QueryDataCore(query, writer);
			}
			SqlParser.ResetCommand();

			return recordCount;
		}

		/// <summary>
		/// The reader uses SequentialAccess, so columns must be read in order; the serializer
		/// streams rows straight into the XmlWriter.
		/// </summary>
		private int QueryDataCore(QueryDataParameter query, XmlWriter writer)
		{
			WasCanceled = false;

			using (Command.SwitchTimeout(query.CommandTimeout))
			{
				using (var reader = InvokeWithErrorHandler(Command, c => c.ExecuteReader(CommandBehavior.SequentialAccess), "ExecuteReader"))
				{
					LogSql(nameof(QueryData), true);

					// The schema is written as an empty DataTable with WriteSchema before the
					// rows. Its name is database.schema.table when the SQL names one table, for
					// example "Sales.dbo.Orders", and "t" otherwise.
					if (query.MetadataOption == MetadataOption.IncludeMetadata || query.MetadataOption == MetadataOption.OnlyMetadata)
					{
						using (var schemaTable = reader.GetSchemaTable())
						{
							if (schemaTable != null)
							{
								string schemaName, tableName;
								string id;

								if (SqlParser.TryGetTableName(Command.CommandText, out schemaName, out tableName))
								{
									id = query.DatabaseName + "." + schemaName + "." + tableName;
								}
								else
								{
									id = "t";
								}

								using (var xmlTable = new DataTable(id))
								{
									foreach (var row in schemaTable.Rows.OfType<DataRow>())
									{
										// A null data type falls back to string, and string
										// columns take their MaxLength from the reported
										// ColumnSize.
										var type = row.Field<Type>(schemaDataType) ?? typeof(string);
										var column = new DataColumn(row.Field<string>(schemaColumnName), type);

										if (type == typeof(string))
										{
											column.MaxLength = row.Field<int>(schemaColumnSize);
										}

										xmlTable.Columns.Add(column);
									}

									xmlTable.WriteXml(writer, XmlWriteMode.WriteSchema);
								}
							}
						}
					}

					// Missing limits are passed as int.MaxValue, which means no row limit and no
					// string-length cap.
					return dataSerializer.WriteDataReader(reader, writer, query.MaxRecordCount ?? int.MaxValue, query.MaxStringLength ?? int.MaxValue, query.ShouldEncodeAttributeNames);
				}
			}
		}

		private const string schemaColumnName = "ColumnName";     // from DbDataReader.GetSchemaTable
		private const string schemaColumnSize = "ColumnSize";     //      "
		private const string schemaDataType = "DataType";         //      "

		/// <summary>
		/// Command's timeout is switched for the whole object query, not only for the final read.
		/// </summary>
		public int QueryObjects(QueryObjectsParameter query, XmlWriter writer)
		{
			if (query == null)
			{
				throw new ArgumentNullException(nameof(query));
			}

			using (Command.SwitchTimeout(query.CommandTimeout))
			{
				return QueryObjectsCore(query, writer);
			}
		}

		private int QueryObjectsCore(QueryObjectsParameter query, XmlWriter writer)
		{
			// BeforeQueryObject runs before timing starts, so work done there is not part of the
			// logged duration.
			BeforeQueryObject(query);

			StartLogTimer(false);
			bool shouldWriteMetaData = query.MetadataOption == MetadataOption.IncludeMetadata || query.MetadataOption == MetadataOption.OnlyMetadata;

			// Metadata is resolved before the OnlyMetadata check, because the schema is written even
			// when no data is read.
			MetaTable metaTable = dataDictionary.GetMetaTable(query, applicationName, this);
			if (shouldWriteMetaData)
			{
				metaTable.WriteXml(writer);
			}

			if (query.MetadataOption == MetadataOption.OnlyMetadata)
			{
				return 0;
			}

			SqlParser.CreateSelectCommand(query, metaTable);
			BeforeExecuteCommand(Command);

			int result = QueryObjectsCore(writer, metaTable);

			SqlParser.ResetCommand();

			return result;
		}

		private int QueryObjectsCore(XmlWriter writer, MetaTable metaTable)
		{
			WasCanceled = false;

			// die LOB-Spalten können gestreamt werden ("CommandBehavior.SequentialAccess")...

			using (var reader = InvokeWithErrorHandler(Command, c => c.ExecuteReader(CommandBehavior.SequentialAccess), "ExecuteReader"))
			{
				LogSql(nameof(QueryObjectsCore), true);

				// An empty result returns 0 without calling the serializer, so no row output is
				// written.
				return reader.HasRows ? dataSerializer.WriteDataReader(reader, writer, metaTable) : 0;
			}
		}

		#region Locking

		/// <summary>
		/// Created on first use, so an instance that never locks does not build a provider.
		/// </summary>
		private LockProviderBase LockProvider => lockProvider ?? (lockProvider = LockProviderCore);

		public bool TryAcquireLocks(string userIdentifier, string applicationName, string sessionId, TimeSpan lockTimeout, string databaseName, ICollection<LockKey> keys, ref ICollection<LockInfo> failedLocks)
		{
			return LockProvider.TryAcquireLocks(userIdentifier, applicationName, sessionId, lockTimeout, databaseName, keys, ref failedLocks);
		}

		public void ReleaseLocks(string sessionId, string databaseName, ICollection<LockKey> keys)
		{
			LockProvider.ReleaseLocks(sessionId, databaseName, keys);
		}

		public void ListLocks(ListLocksRequest request, ICollection<LockInfo> lockInfos)
		{
			LockProvider.ListLocks(request, lockInfos.IsNotNull(nameof(lockInfos)));
		}

		public int RefreshLocks(string sessionId, TimeSpan lockTimeout)
		{
			return LockProvider.RefreshLocks(sessionId, lockTimeout);
		}

		#endregion

		/// <summary>
		/// The default returns -1 as the session id; providers that can query one override this. On
		/// failure the password entry is removed from the builder before the connection string is
		/// logged, and the exception is rethrown.
		/// </summary>
		protected virtual int ConnectCore(DbConnectionStringBuilder builder, DatabaseConfigurationElement dbConfig, ApplicationConfigurationElement appConfig, DbCommand dbCommand, DbCommand metaDbCommand)
		{
			builder.IsNotNull(nameof(builder));
			Connection.ConnectionString = builder.ConnectionString;
			try
			{
				Connection.Open();

				// Keeps the provider's default timeout when the configuration sets none.
				Command.CommandTimeout = dbConfig.IsNotNull(nameof(dbConfig)).CommandTimeout ?? Command.CommandTimeout;

				// optional: SQL Initialization beim Öffnen der Connection
				if (!dbConfig.InitializationCommand.IsNullOrEmpty())
				{
					ExecuteNonQueryCore(dbConfig.InitializationCommand, null, null);
				}
			}
			catch (Exception exception)
			{
				// Passwort nicht mitloggen
				builder.Remove("Password");

				Logger.Error("Connection string: " + builder.ConnectionString, exception);
				throw;
			}

			return -1;              // "An integer that contains the process ID of the connected database client, or -1 if it is not available." from OleDbConnection.ProcessID
		}

		#region Constraints

		/// <summary>
		/// Returns true when a key already exists or was assigned. Returns false when the table has
		/// no key or a key column is missing from the result. Columns are placed by
		/// PrimaryKeyIndex, which must lie in 0 to PrimaryKeySize - 1, so indexes 0 and 1 on
		/// (OrderId, LineNo) give that key order whatever the select order.
		/// </summary>
		protected virtual bool TrySetPrimaryKey(DataTable dataTable, MetaTable metaTable)
		{
			dataTable.IsNotNull(nameof(dataTable));
			metaTable.IsNotNull(nameof(metaTable));

			if (!dataTable.PrimaryKey.IsNullOrEmpty())
			{
				// ...dann nicht erneut setzen - siehe INSERT...

				return true;
			}

			int size = metaTable.PrimaryKeySize;
			if (size <= 0)
			{
				return false;
			}

			var primaryKeyColumns = metaTable.PrimaryKeyColumns;
			var columns = new DataColumn[size];

			foreach (var metaColumn in primaryKeyColumns)
			{
				DataColumn column = dataTable.Columns[metaColumn.Name];

				if (column == null)
				{
					return false;
				}

				try
				{
					column.AllowDBNull = metaColumn.IsNullable;
				}
				catch (DataException) { }

				columns[metaColumn.PrimaryKeyIndex] = column;
			}

			try
			{
				// A key rejected with ArgumentException is ignored and true is still returned, so
				// ApplyConstraints goes on with the column rules.
				dataTable.PrimaryKey = columns;
			}
			catch (ArgumentException) { }             // "Indeterminate query detected where Relation columns map to multiple rows on the other side of the relation."

			return true;
		}

		#endregion

		protected virtual object ReviseScalarValue(object value)
		{
			return value is DBNull ? null : value;
		}

		internal bool WasCanceled { get; private set; }

		/// <remarks>
		/// Produziert SessionId-abhängigen Output - deshalb nur bis zur Initialisierung des DbConnection
		/// </remarks>
		public override string ToString()
		{
			// Falls back to the default type name until Connect sets fullName.
			return fullName ?? base.ToString();
		}

		#region Transaction

		/// <summary>
		/// Both commands join the transaction, so metadata reads through metaCommand run inside it
		/// along with the generated statements.
		/// </summary>
		public IDbTransaction BeginTransaction()
		{
			var transaction = Connection.BeginTransaction();
			Command.Transaction = metaCommand.Transaction = transaction;

			return transaction;
		}

		public void ClearTransaction()
		{
			Command.Transaction = metaCommand.Transaction = null;
		}

		#endregion

		/// <summary>
		/// Disposes the commands and the adapter before the connection and sets each field to null.
		/// A second Dispose therefore passes the ?. checks, and CanBePooled becomes false.
		/// </summary>
		public virtual void Dispose()
		{
			Command?.Dispose();
			Command = null;

			metaCommand?.Dispose();
			metaCommand = null;

			adapter?.Dispose();
			adapter = null;

			Connection?.Dispose();
			Connection = null;

			Logger.Info(("disposed"));
			GC.SuppressFinalize(this);
		}
	}
}
