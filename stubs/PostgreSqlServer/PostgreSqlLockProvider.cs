// Stands in for SQL Server's lock provider (SqlServerLockProvider and its procedures IT.TryAcquireLock,
// IT.ReleaseLock, IT.RefreshLocks): the same lock table IT.OBJECTLOCKS, kept by plain statements in PostgreSQL.
using System.Data.Common;
using Jaltalia.Diagnostics;
using Jaltalia.Locking;
using Npgsql;
using NpgsqlTypes;

namespace Jaltalia.Data.Server.Locking
{
    /// <summary>
    /// Locks rows of IT.OBJECTLOCKS: a key is granted when it has no lock, its lock has expired or it belongs to the
    /// same session; otherwise the holder is reported.
    /// </summary>
    internal sealed class PostgreSqlLockProvider : LockProviderBase
    {
        private const string KeyColumns = "db_name, schema_name, table_name, lock_id";
        private const string KeyValues = "@DatabaseName, @SchemaName, @TableName, @LockId";

        // The upsert takes the key only where it is free, expired or the session's own; otherwise no row comes back.
        private const string TryAcquireLockSql =
            "insert into it.objectlocks as l (" + KeyColumns + ", user_identifier, application_name, session_id, locked_at, locked_until)" +
            " values (" + KeyValues + ", @UserIdentifier, @ApplicationName, @SessionId, @Now, @LockUntil)" +
            " on conflict (" + KeyColumns + ") do update set user_identifier = excluded.user_identifier, application_name = excluded.application_name," +
            " session_id = excluded.session_id, locked_at = excluded.locked_at, locked_until = excluded.locked_until" +
            " where l.locked_until < @Now or l.session_id = @SessionId returning 1";

        private const string LockHolderSql = "select user_identifier, application_name, session_id, locked_at, locked_until from it.objectlocks" +
            " where (" + KeyColumns + ") = (" + KeyValues + ")";

        // A null filter matches every value: without keys all locks of the session go, without a session the keys' locks.
        private const string ReleaseLockSql = "delete from it.objectlocks where (@SessionId is null or session_id = @SessionId)" +
            " and (@DatabaseName is null or db_name = @DatabaseName) and (@SchemaName is null or schema_name = @SchemaName)" +
            " and (@TableName is null or table_name = @TableName) and (@LockId is null or lock_id = @LockId)";

        private const string RefreshLocksSql = "update it.objectlocks set locked_until = greatest(locked_until, @LockUntil) where session_id = @SessionId";

        internal PostgreSqlLockProvider(DbConnection connection, SqlParserBase sqlParser, Action<Exception> handleDatabaseException)
            : base(connection, sqlParser, handleDatabaseException, "{0} {1} @{0}")
        {
        }

        internal override bool TryAcquireLocks(string userIdentifier, string applicationName, string sessionId, TimeSpan lockTimeout, string databaseName, ICollection<LockKey> keys, ref ICollection<LockInfo> failedLocks)
        {
            bool allLocksAcquired = true;
            DateTime now = EnvironmentHelper.Now;

            foreach (var key in keys)
            {
                object[] values = { databaseName, key.LockType.SchemaName, key.LockType.TableName, key.LockId };
                if (Execute(TryAcquireLockSql, command => command.ExecuteScalar(), values, userIdentifier, applicationName, sessionId, now, now + lockTimeout) != null)
                {
                    continue;
                }

                allLocksAcquired = false;
                failedLocks ??= new List<LockInfo>();
                ICollection<LockInfo> failed = failedLocks;
                Execute(LockHolderSql, command =>
                {
                    using (var reader = command.ExecuteReader())
                    {
                        // a lock released in between is reported with no holder
                        bool found = reader.Read();
                        failed.Add(found
                            ? new LockInfo(key, reader.GetString(0), reader.GetString(1), reader.GetString(2), reader.GetDateTime(3), reader.GetDateTime(4))
                            : new LockInfo(key, null, null, null, now, now));
                        return found;
                    }
                }, values);
            }

            return allLocksAcquired;
        }

        internal override void ReleaseLocks(string sessionId, string databaseName, ICollection<LockKey> keys)
        {
            if (keys == null)
            {
                Execute(ReleaseLockSql, command => command.ExecuteNonQuery(), new object[] { null, null, null, null }, null, null, sessionId);
                return;
            }

            foreach (var key in keys)
            {
                Execute(ReleaseLockSql, command => command.ExecuteNonQuery(), new object[] { databaseName, key.LockType.SchemaName, key.LockType.TableName, key.LockId }, null, null, sessionId);
            }
        }

        internal override int RefreshLocks(string sessionId, TimeSpan lockTimeout)
            => Execute(RefreshLocksSql, command => command.ExecuteNonQuery(), new object[4], null, null, sessionId, null, EnvironmentHelper.Now + lockTimeout);

        /// <summary>Runs one statement with the key values (database, schema, table, lock id) and the lock's own values.</summary>
        private T Execute<T>(string sql, Func<NpgsqlCommand, T> execute, object[] keyValues, string userIdentifier = null, string applicationName = null,
            string sessionId = null, DateTime? now = null, DateTime? lockUntil = null)
        {
            using (var command = (NpgsqlCommand)Connection.CreateCommand())
            {
                command.CommandText = sql;
                string[] names = { "DatabaseName", "SchemaName", "TableName", "LockId", "UserIdentifier", "ApplicationName", "SessionId" };
                object[] texts = keyValues.Concat(new object[] { userIdentifier, applicationName, sessionId }).ToArray();
                for (int i = 0; i < names.Length; i++)
                {
                    command.Parameters.Add(names[i], NpgsqlDbType.Varchar).Value = texts[i] ?? DBNull.Value;
                }
                command.Parameters.Add("Now", NpgsqlDbType.Timestamp).Value = (object)now ?? DBNull.Value;
                command.Parameters.Add("LockUntil", NpgsqlDbType.Timestamp).Value = (object)lockUntil ?? DBNull.Value;

                return InvokeWithErrorHandler(command, execute);
            }
        }
    }
}
