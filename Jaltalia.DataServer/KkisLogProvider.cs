/*
 * Writes each captured change as rows in an Oracle log table, over one connection held for the
 * provider's lifetime. Initialize opens the connection, loads the monitoring setup that later
 * decides which columns are logged, and prepares a sequence command and a parameterized insert.
 * LogChangeSet fills the per-set parameters once and fetches a new log id for each record. It then
 * inserts one row per column of that record inside a transaction of its own. After any failure the
 * connection is closed, and the next call reopens it.
 */
using Jaltalia.Configuration.DataAccessServer;
using Jaltalia.Data.Interfaces;
using Jaltalia.Data.Server.ChangeDataCapture;
using Jaltalia.Data.Server.Diagnostics;
using Jaltalia.Data.Server.Internal;
using Jaltalia.Diagnostics;
using Oracle.ManagedDataAccess.Client;
using Oracle.ManagedDataAccess.Types;
using System;
using System.Data;

namespace Jaltalia.Data.Server
{
	/// <summary>
	/// A CDC provider that logs all changes to the KKIS specific log tables.
	/// </summary>
	public sealed class KkisLogProvider : ICdcProvider, IDisposable
	{
		#region Fields

		/// <summary>
		/// Filled from the setup table in Initialize and used by TryReviseMetaTable to mark the
		/// columns to log.
		/// </summary>
		private readonly CdcSetup setup = new CdcSetup();
		private readonly JaltaliaPerformanceCounter changedRecordsPerSecondCounter = JaltaliaPerformanceCounter.Get(CdcPerformance.ChangedRecordsPerSecond);
		private const string InsertIntoLogSql = @"insert into IT.KKISLOG (LOGID, DBNAME, TABELLE, FELD, OLDVAL, NEWVAL, LUSER, LDAT) values (:LOGID, :DBNAME, :TABELLE, :FELD, :OLDVAL, :NEWVAL, :LUSER, :LDAT)";
		private const string SelectSequenceSql = @"begin select IT.NEXT_LOGID.NEXTVAL into :LOGID from SYS.DUAL; end;";
		private const string InsertedValue = "<inserted>";
		private const string DeletedValue = "<deleted>";
		private const string NullValue = "<null>";
		/// <summary>
		/// Values longer than this many characters are cut to this length before logging;
		/// MaxUserIdentifierLength does the same for the user identifier.
		/// </summary>
		private const int MaxStringValueLength = 2000;
		private const int MaxUserIdentifierLength = 150;

		private OracleConnection connection;
		private OracleCommand command;

		private OracleParameter parameterLogId;
		private OracleParameter parameterDbName;
		private OracleParameter parameterTableName;
		private OracleParameter parameterColumnName;
		private OracleParameter parameterOldValue;
		private OracleParameter parameterNewValue;
		private OracleParameter parameterUserIdentifier;
		private OracleParameter parameterChangeDate;

		private OracleCommand sequenceCommand;

		#endregion Fields

		#region Methods

		#region Implementation of ICdcProvider

		public void Initialize(CdcProviderConfigurationElement config)
		{
			if (config == null)
				throw new ArgumentNullException(nameof(config));

			// The user id and password from the configuration override any given in the connection
			// string.
			var builder = new OracleConnectionStringBuilder(config.ConnectionString)
			{
				UserID = config.DbUserId,
				Password = config.DbPassword,
			};

			connection = new OracleConnection(builder.ConnectionString);
			connection.Open();

			command = connection.CreateCommand();
			command.CommandType = CommandType.Text;
			command.CommandText = "select DBNAME, TABELLE, INDEXFELDER, MONITORFELDER, NURMANUELL from IT.LOGSETUP";
			// The setup reader is disposed before the same command is turned into the insert
			// command below.
			using (var reader = command.ExecuteReader())
				setup.Initialize(reader);

			sequenceCommand = connection.CreateCommand();
			sequenceCommand.CommandType = CommandType.Text;
			sequenceCommand.CommandText = SelectSequenceSql;
			// GetNextLogId reads this output parameter at index 0, so it must stay the first
			// parameter.
			sequenceCommand.Parameters.Add("LOGID", OracleDbType.Decimal, direction: ParameterDirection.Output);

			command.CommandText = InsertIntoLogSql;
			// Parameters are added in the same order as the placeholders in InsertIntoLogSql,
			// because Oracle commands bind by position unless BindByName is set.
			parameterLogId = command.Parameters.Add("LOGID", OracleDbType.Decimal);
			parameterDbName = command.Parameters.Add("DBNAME", OracleDbType.NVarchar2);
			parameterTableName = command.Parameters.Add("TABELLE", OracleDbType.NVarchar2);
			parameterColumnName = command.Parameters.Add("FELD", OracleDbType.NVarchar2);
			parameterOldValue = command.Parameters.Add("OLDVAL", OracleDbType.NVarchar2);
			parameterNewValue = command.Parameters.Add("NEWVAL", OracleDbType.NVarchar2);
			parameterUserIdentifier = command.Parameters.Add("LUSER", OracleDbType.NVarchar2);
			parameterChangeDate = command.Parameters.Add("LDAT", OracleDbType.Date);
		}

		public bool TryReviseMetaTable(MetaTable metaTable)
		{
			setup.ReviseMetaTable(metaTable);
			// Always claims the table, so CdcManager skips its default marking and does not ask
			// providers listed after this one.
			return true;
		}

		public void LogChangeSet(CdcChangeSet changeSet)
		{
			changeSet = JaltaliaAssert.IsNotNull(changeSet, nameof(changeSet));

			try
			{
				// Reopens a connection that an earlier failed call closed.
				if (this.connection.State != ConnectionState.Open)
					this.connection.Open();

				this.parameterDbName.Value = changeSet.DatabaseName;
				if (changeSet.UserIdentifier.Length > MaxUserIdentifierLength)
					this.parameterUserIdentifier.Value = changeSet.UserIdentifier.Substring(0, MaxUserIdentifierLength);
				else
					this.parameterUserIdentifier.Value = changeSet.UserIdentifier;
				this.parameterChangeDate.Value = changeSet.ChangeDate;

				foreach (UpdateTable table in changeSet.Changes)
				{
					this.parameterTableName.Value = table.ToString();

					foreach (UpdateObject record in table.Objects)
					{
						// The id is fetched outside the record's transaction, and every column row
						// of the record shares it.
						this.parameterLogId.Value = GetNextLogId();

						var oracleTransaction = this.connection.BeginTransaction();
						try
						{
							LogRecordChange(record);
							oracleTransaction.Commit();
						}
						catch
						{
							// A failed record rolls back only its own rows; records already
							// committed in this set stay in the log.
							oracleTransaction.TryRollback();
							throw;
						}
					}
				}
			}
			catch
			{
				try
				{
					// Errors from closing are ignored unless fatal, so the original exception is
					// the one rethrown.
					this.connection.Close();
				}
				catch (Exception exception) when (!exception.IsFatal())
				{
					// left empty
				}

				throw;
			}
		}

		private void LogRecordChange(UpdateObject record)
		{
			foreach (UpdateColumn column in record.Columns)
			{
				this.parameterColumnName.Value = column.Name;

				// For example, an update of column A from 1 to 2 logs 1 and 2. An unchanged column
				// in an update logs its current value as both old and new. An insert logs
				// <inserted> as the old value, and a delete logs <deleted> as the new value.
				switch (record.UpdateKind)
				{
					case UpdateKind.Insert:
						this.parameterOldValue.Value = InsertedValue;
						this.parameterNewValue.Value = GetStringValue(column.Value);
						break;

					case UpdateKind.Update:
						if (column.ChangeValue)
						{
							this.parameterOldValue.Value = GetStringValue(column.OldValue);
							this.parameterNewValue.Value = GetStringValue(column.NewValue);
						}
						else
						{
							this.parameterOldValue.Value = GetStringValue(column.Value);
							this.parameterNewValue.Value = this.parameterOldValue.Value;
						}
						break;

					case UpdateKind.Delete:
						this.parameterOldValue.Value = GetStringValue(column.Value);
						this.parameterNewValue.Value = DeletedValue;
						break;

					default:
						throw new InvalidOperationException(JaltaliaErrors.UnknownEnumMember.FormatWith(record.UpdateKind));
				}

				this.command.ExecuteNonQuery();
				// Counts one per log row, not one per record.
				this.changedRecordsPerSecondCounter.Increment();
			}
		}

		private OracleDecimal GetNextLogId()
		{
			this.sequenceCommand.ExecuteNonQuery();
			// Returns the value that the anonymous block wrote into the output parameter.
			return (OracleDecimal)this.sequenceCommand.Parameters[0].Value;
		}

		private static string GetStringValue(object value)
		{
			// Null becomes the <null> marker, but DBNull.Value is not null here and turns into an
			// empty string. A 2500-character value keeps its first 2000 characters.
			if (value == null)
				return NullValue;

			string stringValue = value.ToString();
			if (stringValue.Length > MaxStringValueLength)
				stringValue = stringValue.Substring(0, MaxStringValueLength);
			return stringValue;
		}

		#endregion Implementation of ICdcProvider

		#region Implementation of IDisposable

		public void Dispose()
		{
			// The null checks cover an Initialize that failed before creating these objects.
			this.command?.Dispose();
			this.sequenceCommand?.Dispose();
			this.connection?.Dispose();
			this.changedRecordsPerSecondCounter?.Dispose();

			this.parameterLogId?.Dispose();
			this.parameterDbName?.Dispose();
			this.parameterTableName?.Dispose();
			this.parameterColumnName?.Dispose();
			this.parameterOldValue?.Dispose();
			this.parameterNewValue?.Dispose();
			this.parameterUserIdentifier?.Dispose();
			this.parameterChangeDate?.Dispose();
		}

		#endregion Implementation of IDisposable

		#endregion Methods
	}
}
