namespace Jaltalia.Data.Server.Locking
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Data.SqlClient;
    using Jaltalia.Diagnostics;
    using Jaltalia.Locking;

    /// <summary>
    /// An implementation of the lock provider which works on an Sql Server server.
    /// </summary>
    internal sealed class SqlServerLockProvider : LockProviderBase
    {
        /// <summary>
        /// the name of the procedure for locking.
        /// </summary>
        private const string TryAcquireLockProcedure = "IT.TryAcquireLock";

        /// <summary>
        /// the name of the procedure for unlocking.
        /// </summary>
        private const string ReleaseLockProcedure = "IT.ReleaseLock";

        /// <summary>
        /// the name of the procedure for refreshing the locks.
        /// </summary>
        private const string RefreshLocksProcedure = "IT.RefreshLocks";

        /// <summary>
        /// the patter for clause generation
        /// </summary>
        private const string ClausePattern = "{0} {1} @{0}";

        /// <summary>
        /// the length for string values in the lock table
        /// </summary>
        private const int LockTableStringLength = 100;

        private SqlCommand tryAcquireLockCommand;
        private SqlParameter tryLockUserIdentifier, tryLockApplicationName, tryLockSessionId,
            tryLockDatabaseName, tryLockNow, tryLockLockUntil, tryLockSchemaName, tryLockTableName, tryLockLockId,
            tryLockLockSucceeded, tryLockLockUserIdentifier, tryLockLockApplicationName, tryLockLockSessionId;
        private SqlParameter tryLockLockedAt, tryLockLockedUntil;

        private SqlCommand releaseLockCommand;
        private SqlParameter releaseLockSessionId, releaseLockDatabaseName, releaseLockSchemaName,
            releaseLockTableName, releaseLockLockId;

        private SqlCommand refreshLocksCommand;
        private SqlParameter refreshLocksSessionId, refreshLocksLockUntil, refreshLocksLockCount;

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlServerLockProvider"/> class
        /// </summary>
        /// <param name="connection">the connection on which the locking shall happen</param>
        /// <param name="sqlParser">the parser for SQL stuff</param>
        /// <param name="handleDatabaseException">Action to handle database exceptions</param>
        internal SqlServerLockProvider(DbConnection connection, SqlParserBase sqlParser, Action<Exception> handleDatabaseException)
            : base(connection, sqlParser, handleDatabaseException, ClausePattern)
        {
        }

        /// <summary>
        /// Attempts to get locks of the given type for the given session IDs and returns a value
        /// indicating whether the locks could be granted.
        /// </summary>
        /// <param name="userIdentifier">a user identifier</param>
        /// <param name="applicationName">the application name</param>
        /// <param name="sessionId">the session ID</param>
        /// <param name="lockTimeout">the timeout after which the lock should be unlocked automatically</param>
        /// <param name="databaseName">the database name</param>
        /// <param name="keys">the keys to lock</param>
        /// <param name="failedLocks">a list for failed locks to which information should be added</param>
        /// <returns>a value indicating whether all the locks could be granted</returns>
        internal sealed override bool TryAcquireLocks(string userIdentifier, string applicationName, string sessionId, TimeSpan lockTimeout, string databaseName, ICollection<LockKey> keys, ref ICollection<LockInfo> failedLocks)
        {
            // Each key is a separate procedure call, so the method continues after a refusal and
            // collects every refused key before it returns.
            bool allLocksAcquired = true;
            var cmd = this.TryAcquireLockCommand;
            this.tryLockUserIdentifier.Value = userIdentifier;
            this.tryLockApplicationName.Value = applicationName;
            this.tryLockSessionId.Value = sessionId;
            this.tryLockDatabaseName.Value = databaseName;
            // One timestamp serves as both @Now and the base for @LockUntil, so every key in this
            // call shares the same lock time and expiry.
            var now = EnvironmentHelper.Now;
            this.tryLockNow.Value = now;
            this.tryLockLockUntil.Value = now + lockTimeout;

            foreach (var key in keys)
            {
                this.tryLockSchemaName.Value = key.LockType.SchemaName;
                this.tryLockTableName.Value = key.LockType.TableName;
                this.tryLockLockId.Value = key.LockId;

                // Clears the outputs before each call on the shared command, so nothing from the
                // previous key is carried into this key's result.
                this.tryLockLockSucceeded.Value = null;
                this.tryLockLockUserIdentifier.Value = null;
                this.tryLockLockApplicationName.Value = null;
                this.tryLockLockSessionId.Value = null;
                this.tryLockLockedAt.Value = null;
                this.tryLockLockedUntil.Value = null;

                this.InvokeWithErrorHandler(cmd, c => c.ExecuteNonQuery());

                // Reading @LockSucceeded as bool assumes the procedure always sets it; if it stays
                // null or DBNull, the cast throws.
                if (!(bool)this.tryLockLockSucceeded.Value)
                {
                    allLocksAcquired = false;
                    // Appends to the caller's list when one is given, and otherwise creates one;
                    // the ref parameter hands the new list back.
                    if (failedLocks == null)
                    {
                        failedLocks = new List<LockInfo>();
                    }

                    // The holder fields are cast directly, so the procedure must fill all of them
                    // whenever it refuses a lock.
                    var lockInfo = new LockInfo(key, (string)this.tryLockLockUserIdentifier.Value, (string)this.tryLockLockApplicationName.Value,
                        (string)this.tryLockLockSessionId.Value, (DateTime)this.tryLockLockedAt.Value, (DateTime)this.tryLockLockedUntil.Value);
                    failedLocks.Add(lockInfo);
                }
            }

            return allLocksAcquired;
        }

        /// <summary>
        /// Releases all locks of the given session-ID, or a given set of keys. If the session-ID is null and the
        /// keys are given, the given locks of all sessions are released.
        /// </summary>
        /// <param name="sessionId">the session ID, if not null only locks with this session-ID are released. Can be null</param>
        /// <param name="databaseName">the database name, used with the keys parameter if not null</param>
        /// <param name="keys">if not null only the locks with the given keys are released.</param>
        internal sealed override void ReleaseLocks(string sessionId, string databaseName, ICollection<LockKey> keys)
        {
            var cmd = this.ReleaseLockCommand;
            // A null session ID is sent as DBNull; by the method contract, the given keys are then
            // released for all sessions.
            this.releaseLockSessionId.Value = (object)sessionId ?? DBNull.Value;
            // When there are no keys, one call is made with every key column set to DBNull; by the
            // method contract, this releases the session's locks without a key filter.
            if (keys == null)
            {
                this.releaseLockDatabaseName.Value = DBNull.Value;
                this.releaseLockSchemaName.Value = DBNull.Value;
                this.releaseLockTableName.Value = DBNull.Value;
                this.releaseLockLockId.Value = DBNull.Value;

                this.InvokeWithErrorHandler(cmd, c => c.ExecuteNonQuery());
            }
            else
            {
                // The database name is bound only when keys are given, and it stays the same for
                // every per-key call that follows.
                this.releaseLockDatabaseName.Value = databaseName;
                foreach (var key in keys)
                {
                    this.releaseLockSchemaName.Value = key.LockType.SchemaName;
                    this.releaseLockTableName.Value = key.LockType.TableName;
                    this.releaseLockLockId.Value = key.LockId;

                    this.InvokeWithErrorHandler(cmd, c => c.ExecuteNonQuery());
                }
            }
        }

        /// <summary>
        /// Refreshes the locks with a given session to last at least betond the new lockTimeout. Locks which expire
        /// before the new lock-until value are refreshed as well.
        /// </summary>
        /// <param name="sessionId">the session ID, for which the locks are refreshed</param>
        /// <param name="lockTimeout">the timeout</param>
        /// <returns>the number of refreshed locks</returns>
        internal sealed override int RefreshLocks(string sessionId, TimeSpan lockTimeout)
        {
            var cmd = this.RefreshLocksCommand;
            this.refreshLocksSessionId.Value = sessionId;
            this.refreshLocksLockUntil.Value = EnvironmentHelper.Now + lockTimeout;
            // Resets the output before execution, so a stale count from an earlier call is not
            // returned.
            this.refreshLocksLockCount.Value = 0;

            this.InvokeWithErrorHandler(cmd, c => c.ExecuteNonQuery());

            // A direct cast to int, so the procedure must set @LockCount; if it stays DBNull, the
            // cast throws.
            return (int)this.refreshLocksLockCount.Value;
        }

        /// <summary>
        /// Gets the applicable command for locking
        /// </summary>
        private SqlCommand TryAcquireLockCommand
        {
            get
            {
                if (this.tryAcquireLockCommand == null)
                {
                    var command = ((SqlConnection)this.Connection).CreateCommand();
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = TryAcquireLockProcedure;
                    this.tryLockUserIdentifier = command.Parameters.Add("@UserIdentifier", SqlDbType.NVarChar, LockTableStringLength);
                    this.tryLockApplicationName = command.Parameters.Add("@ApplicationName", SqlDbType.NVarChar, LockTableStringLength);
                    this.tryLockSessionId = command.Parameters.Add("@SessionId", SqlDbType.NVarChar, LockTableStringLength);
                    this.tryLockDatabaseName = command.Parameters.Add("@DatabaseName", SqlDbType.NVarChar, LockTableStringLength);
                    // @Now is passed from the client clock, so the procedure can compare expiries
                    // against the same clock that computed @LockUntil.
                    this.tryLockNow = command.Parameters.Add("@Now", SqlDbType.DateTime);
                    this.tryLockLockUntil = command.Parameters.Add("@LockUntil", SqlDbType.DateTime);
                    this.tryLockSchemaName = command.Parameters.Add("@SchemaName", SqlDbType.NVarChar, LockTableStringLength);
                    this.tryLockTableName = command.Parameters.Add("@TableName", SqlDbType.NVarChar, LockTableStringLength);
                    this.tryLockLockId = command.Parameters.Add("@LockId", SqlDbType.NVarChar, LockTableStringLength);
                    this.tryLockLockSucceeded = command.Parameters.Add("@LockSucceeded", SqlDbType.Bit);
                    this.tryLockLockSucceeded.Direction = ParameterDirection.Output;
                    this.tryLockLockUserIdentifier = command.Parameters.Add("@LockUserIdentifier", SqlDbType.NVarChar, LockTableStringLength);
                    this.tryLockLockUserIdentifier.Direction = ParameterDirection.Output;
                    this.tryLockLockApplicationName = command.Parameters.Add("@LockApplicationName", SqlDbType.NVarChar, LockTableStringLength);
                    this.tryLockLockApplicationName.Direction = ParameterDirection.Output;
                    this.tryLockLockSessionId = command.Parameters.Add("@LockSessionId", SqlDbType.NVarChar, LockTableStringLength);
                    this.tryLockLockSessionId.Direction = ParameterDirection.Output;
                    this.tryLockLockedAt = command.Parameters.Add("@LockLockedAt", SqlDbType.DateTime);
                    this.tryLockLockedAt.Direction = ParameterDirection.Output;
                    this.tryLockLockedUntil = command.Parameters.Add("@LockLockedUntil", SqlDbType.DateTime);
                    this.tryLockLockedUntil.Direction = ParameterDirection.Output;
                    // Prepares the command once, when it is created, and runs Prepare through the
                    // error handler so that a database failure is handled like one during
                    // execution.
                    this.InvokeWithErrorHandler(command, c => { c.Prepare(); return 0; });
                    this.tryAcquireLockCommand = command;
                }

                return this.tryAcquireLockCommand;
            }
        }

        /// <summary>
        /// Gets the applicable command for unlocking
        /// </summary>
        private SqlCommand ReleaseLockCommand
        {
            get
            {
                if (this.releaseLockCommand == null)
                {
                    var command = ((SqlConnection)this.Connection).CreateCommand();
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = ReleaseLockProcedure;
                    this.releaseLockSessionId = command.Parameters.Add("@SessionId", SqlDbType.NVarChar, LockTableStringLength);
                    this.releaseLockDatabaseName = command.Parameters.Add("@DatabaseName", SqlDbType.NVarChar, LockTableStringLength);
                    this.releaseLockSchemaName = command.Parameters.Add("@SchemaName", SqlDbType.NVarChar, LockTableStringLength);
                    this.releaseLockTableName = command.Parameters.Add("@TableName", SqlDbType.NVarChar, LockTableStringLength);
                    this.releaseLockLockId = command.Parameters.Add("@LockId", SqlDbType.NVarChar, LockTableStringLength);
                    this.InvokeWithErrorHandler(command, c => { c.Prepare(); return 0; });
                    this.releaseLockCommand = command;
                }

                return this.releaseLockCommand;
            }
        }

        /// <summary>
        /// Gets the applicable command for refreshing the locks
        /// </summary>
        private SqlCommand RefreshLocksCommand
        {
            get
            {
                if (this.refreshLocksCommand == null)
                {
                    var command = ((SqlConnection)this.Connection).CreateCommand();
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = RefreshLocksProcedure;
                    this.refreshLocksSessionId = command.Parameters.Add("@SessionId", SqlDbType.NVarChar, LockTableStringLength);
                    this.refreshLocksLockUntil = command.Parameters.Add("@LockUntil", SqlDbType.DateTime);
                    this.refreshLocksLockCount = command.Parameters.Add("@LockCount", SqlDbType.Int);
                    this.refreshLocksLockCount.Direction = ParameterDirection.Output;
                    // The lambda returns a dummy 0 only because InvokeWithErrorHandler takes a
                    // function with a result.
                    this.InvokeWithErrorHandler(command, c => { c.Prepare(); return 0; });
                    this.refreshLocksCommand = command;
                }

                return this.refreshLocksCommand;
            }
        }
    }
}
