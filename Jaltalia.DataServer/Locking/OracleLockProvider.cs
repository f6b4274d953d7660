namespace Jaltalia.Data.Server.Locking
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using Jaltalia.Data.Interfaces;
    using Jaltalia.Diagnostics;
    using Jaltalia.Locking;
    using Oracle.ManagedDataAccess.Client;
    using Oracle.ManagedDataAccess.Types;

    /// <summary>
    /// An implementation of the lock provider which works on an Oracle server.
    /// </summary>
    internal sealed class OracleLockProvider : LockProviderBase
    {
        /// <summary>
        /// the name of the procedure for locking.
        /// </summary>
        private const string TryAcquireLocksProcedure = "IT.UTILS.TRY_ACQUIRE_LOCKS";

        /// <summary>
        /// the name of the procedure for unlocking.
        /// </summary>
        private const string ReleaseLocksProcedure = "IT.UTILS.RELEASE_LOCKS";

        /// <summary>
        /// the name of the procedure for refreshing the locks.
        /// </summary>
        private const string RefreshLocksProcedure = "IT.UTILS.REFRESH_LOCKS";

        /// <summary>
        /// the patter for clause generation
        /// </summary>
        private const string ClausePattern = "{0} {1} :{0}";

        /// <summary>
        /// the length for string values in the lock table
        /// </summary>
        private const int LockTableStringLength = 100;

        /// <summary>
        /// The command and its parameters are created once, on first use, and reused on every call;
        /// only the parameter values change between calls.
        /// </summary>
        private OracleCommand tryAcquireLocksCommand;
        private OracleParameter tryLockUserIdentifier, tryLockApplicationName, tryLockSessionId, tryLockDatabaseName, tryLockLockUntil, tryLockLockCount;
        private OracleParameter tryLockSchemaNames, tryLockTableNames, tryLockLockIds, tryLockFailedLocks;
        private OracleParameter tryLockUserIdentifiers, tryLockApplicationNames, tryLockSessionIds, tryLockLockedAts, tryLockLockedUntils;

        private OracleCommand releaseLocksCommand;
        private OracleParameter releaseLocksSessionId, releaseLocksDatabaseName, releaseLocksLockCount;
        private OracleParameter releaseLocksSchemaNames, releaseLocksTableNames, releaseLocksLockIds;

        private OracleCommand refreshLocksCommand;
        private OracleParameter refreshLocksSessionId, refreshLocksLockUntil, refreshLocksLockCount;

        /// <summary>
        /// Initializes a new instance of the <see cref="OracleLockProvider"/> class
        /// </summary>
        /// <param name="connection">the connection on which the locking shall happen</param>
        /// <param name="sqlParser">the parser for SQL stuff</param>
        /// <param name="handleDatabaseException">Action to handle database exceptions</param>
        internal OracleLockProvider(DbConnection connection, SqlParserBase sqlParser, Action<Exception> handleDatabaseException)
            : base(connection, sqlParser, handleDatabaseException, ClausePattern)
        {
        }

        /// <summary>
        /// Binds the parameter as a PL/SQL associative array, so one stored-procedure call can
        /// carry a value for every lock key.
        /// </summary>
        private static OracleParameter CreateArrayParameter(OracleCommand command, string name, OracleDbType type, bool isOut)
        {
            var parameter = command.Parameters.Add(name, type);
            parameter.CollectionType = OracleCollectionType.PLSQLAssociativeArray;
            if (isOut)
            {
                parameter.Direction = ParameterDirection.Output;
            }

            return parameter;
        }

        /// <summary>
        /// Gets the applicable command for locking
        /// </summary>
        private OracleCommand TryAcquireLocksCommand
        {
            get
            {
                // Lazy creation: the parameter fields stay null until this getter runs, so every
                // method reads this property before it touches any parameter field.
                if (this.tryAcquireLocksCommand == null)
                {
                    var command = ((OracleConnection)this.Connection).CreateCommand();
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = TryAcquireLocksProcedure;
                    this.tryLockUserIdentifier = command.Parameters.Add("USER_IDENT", OracleDbType.Varchar2, LockTableStringLength);
                    this.tryLockApplicationName = command.Parameters.Add("APP_NAME", OracleDbType.Varchar2, LockTableStringLength);
                    this.tryLockSessionId = command.Parameters.Add("SESS_ID", OracleDbType.Varchar2, LockTableStringLength);
                    this.tryLockDatabaseName = command.Parameters.Add("DBNAME", OracleDbType.Varchar2, LockTableStringLength);
                    this.tryLockLockUntil = command.Parameters.Add("LOCK_UNTIL", OracleDbType.Date);
                    this.tryLockLockCount = command.Parameters.Add("LOCK_COUNT", OracleDbType.Int32);

                    // The three input arrays are parallel: element i of each array describes the
                    // same lock key, and LOCK_COUNT gives the number of elements in use.
                    this.tryLockSchemaNames = CreateArrayParameter(command, "SCHEMA_NAMES", OracleDbType.Varchar2, false);
                    this.tryLockTableNames = CreateArrayParameter(command, "TABLE_NAMES", OracleDbType.Varchar2, false);
                    this.tryLockLockIds = CreateArrayParameter(command, "LOCK_IDS", OracleDbType.Varchar2, false);
                    // FAILED_LOCKS is a scalar output that holds the number of keys the procedure
                    // refused, read back after execution.
                    this.tryLockFailedLocks = command.Parameters.Add("FAILED_LOCKS", OracleDbType.Int32);
                    this.tryLockFailedLocks.Direction = ParameterDirection.Output;

                    // These output arrays run parallel to the input arrays; an element holds
                    // holder details only where the key at that index was refused.
                    this.tryLockUserIdentifiers = CreateArrayParameter(command, "USER_IDENTS", OracleDbType.Varchar2, true);
                    this.tryLockApplicationNames = CreateArrayParameter(command, "APP_NAMES", OracleDbType.Varchar2, true);
                    this.tryLockSessionIds = CreateArrayParameter(command, "SESS_IDS", OracleDbType.Varchar2, true);
                    this.tryLockLockedAts = CreateArrayParameter(command, "LOCKED_ATS", OracleDbType.Date, true);
                    this.tryLockLockedUntils = CreateArrayParameter(command, "LOCKED_UNTILS", OracleDbType.Date, true);

                    this.tryAcquireLocksCommand = command;
                }

                return this.tryAcquireLocksCommand;
            }
        }

        /// <summary>
        /// Gets the applicable command for unlocking
        /// </summary>
        private OracleCommand ReleaseLocksCommand
        {
            get
            {
                if (this.releaseLocksCommand == null)
                {
                    var command = ((OracleConnection)this.Connection).CreateCommand();
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = ReleaseLocksProcedure;
                    this.releaseLocksSessionId = command.Parameters.Add("SESS_ID", OracleDbType.Varchar2, LockTableStringLength);
                    this.releaseLocksDatabaseName = command.Parameters.Add("DBNAME", OracleDbType.Varchar2, LockTableStringLength);
                    this.releaseLocksLockCount = command.Parameters.Add("LOCK_COUNT", OracleDbType.Int32);
                    this.releaseLocksSchemaNames = CreateArrayParameter(command, "SCHEMA_NAMES", OracleDbType.Varchar2, false);
                    this.releaseLocksTableNames = CreateArrayParameter(command, "TABLE_NAMES", OracleDbType.Varchar2, false);
                    this.releaseLocksLockIds = CreateArrayParameter(command, "LOCK_IDS", OracleDbType.Varchar2, false);

                    this.releaseLocksCommand = command;
                }

                return this.releaseLocksCommand;
            }
        }

        /// <summary>
        /// Gets the applicable command for refreshing the locks
        /// </summary>
        private OracleCommand RefreshLocksCommand
        {
            get
            {
                if (this.refreshLocksCommand == null)
                {
                    var command = ((OracleConnection)this.Connection).CreateCommand();
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = RefreshLocksProcedure;
                    this.refreshLocksSessionId = command.Parameters.Add("SESS_ID", OracleDbType.Varchar2, LockTableStringLength);
                    this.refreshLocksLockUntil = command.Parameters.Add("LOCK_UNTIL", OracleDbType.Date);
                    this.refreshLocksLockCount = command.Parameters.Add("LOCK_COUNT", OracleDbType.Int32);
                    this.refreshLocksLockCount.Direction = ParameterDirection.Output;

                    this.refreshLocksCommand = command;
                }

                return this.refreshLocksCommand;
            }
        }

        // ReSharper disable once InconsistentNaming
        private static readonly string[] stringArrayWithNullElement = new string[1];

        /// <summary>
        /// Sets the value of the given array-parameter.
        /// </summary>
        /// <param name="parameter">the parameter</param>
        /// <param name="value">the value</param>
        private static void SetArrayValue(OracleParameter parameter, string[] value)
        {
            // Every element gets the same bind size and a Success status, so the array bind covers
            // exactly value.Length elements.
            parameter.Value = value;

            // Each string element may use up to LockTableStringLength characters.
            var bindSizes = new int[value.Length];
            var bindStatuses = new OracleParameterStatus[value.Length];
            for (int i = 0; i < value.Length; i++)
            {
                bindSizes[i] = LockTableStringLength;
                bindStatuses[i] = OracleParameterStatus.Success;
            }

            parameter.ArrayBindSize = bindSizes;
            parameter.ArrayBindStatus = bindStatuses;
            // For an associative array, Size is the number of elements rather than a string
            // length.
            parameter.Size = value.Length;
        }

        /// <summary>
        /// Sets the given array-parameter to an empty array of the given size.
        /// </summary>
        /// <param name="parameter">the parameter</param>
        /// <param name="count">the size of the array</param>
        private static void SetArrayEmpty(OracleParameter parameter, int count)
        {
            // An output array has no input value, but it still needs a bind size for each of the
            // count slots, so the provider has room for up to count returned elements.
            parameter.Value = null;

            var bindSizes = new int[count];
            for (int i = 0; i < count; i++)
            {
                bindSizes[i] = LockTableStringLength;
            }

            parameter.ArrayBindSize = bindSizes;
            parameter.ArrayBindStatus = null;
            parameter.Size = count;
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
            // The property is read first because it creates the parameter fields that the
            // following lines assign.
            var cmd = this.TryAcquireLocksCommand;
            this.tryLockUserIdentifier.Value = userIdentifier;
            this.tryLockApplicationName.Value = applicationName;
            this.tryLockSessionId.Value = sessionId;
            this.tryLockDatabaseName.Value = databaseName;
            // The expiry is computed on the client clock, as now plus the timeout; for example, a
            // timeout of 5 minutes at 10:00 binds 10:05.
            this.tryLockLockUntil.Value = EnvironmentHelper.Now + lockTimeout;

            var schemaNames = new string[keys.Count];
            var tableNames = new string[keys.Count];
            var lockIds = new string[keys.Count];
            var index = 0;
            // Fills the parallel arrays in the collection's enumeration order; index i later maps
            // an output row back to the same key.
            foreach (var key in keys)
            {
                schemaNames[index] = key.LockType.SchemaName;
                tableNames[index] = key.LockType.TableName;
                lockIds[index] = key.LockId;
                index++;
            }

            // Uses the counted number of keys; it equals keys.Count unless the collection changes
            // while it is enumerated.
            this.tryLockLockCount.Value = index;
            SetArrayValue(this.tryLockSchemaNames, schemaNames);
            SetArrayValue(this.tryLockTableNames, tableNames);
            SetArrayValue(this.tryLockLockIds, lockIds);
            // Clears the scalar output left from the previous call on this shared command.
            this.tryLockFailedLocks.Value = null;
            // The output arrays are sized to the key count, so each refused key can report its
            // holder at the same index.
            SetArrayEmpty(this.tryLockUserIdentifiers, index);
            SetArrayEmpty(this.tryLockApplicationNames, index);
            SetArrayEmpty(this.tryLockSessionIds, index);
            SetArrayEmpty(this.tryLockLockedAts, index);
            SetArrayEmpty(this.tryLockLockedUntils, index);

            this.InvokeWithErrorHandler(cmd, c => c.ExecuteNonQuery());

            // The Oracle provider returns the Int32 output as an OracleDecimal, so it is converted
            // before use.
            var failedLockCount = ((OracleDecimal)this.tryLockFailedLocks.Value).ToInt32();
            // A count of zero or less means every key was granted, and the output arrays are not
            // read.
            if (failedLockCount <= 0)
            {
                return true;
            }

            // Appends to the caller's list when one is given, and otherwise creates one; the ref
            // parameter hands the new list back.
            if (failedLocks == null)
            {
                failedLocks = new List<LockInfo>(failedLockCount);
            }

            var userIdentifiers = (OracleString[])this.tryLockUserIdentifiers.Value;
            var applicationNames = (OracleString[])this.tryLockApplicationNames.Value;
            var sessionIds = (OracleString[])this.tryLockSessionIds.Value;
            var lockedAts = (OracleDate[])this.tryLockLockedAts.Value;
            var lockedUntils = (OracleDate[])this.tryLockLockedUntils.Value;
            for (int i = 0; i < index; i++)
            {
                var userIdentifierValue = userIdentifiers[i];
                // A null user identifier at index i marks key i as granted; only refused keys
                // produce a LockInfo.
                if (!userIdentifierValue.IsNull)
                {
                    var lockInfo = new LockInfo(
                        new LockKey(new TableIdentifier(databaseName, schemaNames[i], tableNames[i]), lockIds[i]),
                        userIdentifierValue.Value,
                        applicationNames[i].Value,
                        sessionIds[i].Value,
                        lockedAts[i].Value,
                        lockedUntils[i].Value);
                    failedLocks.Add(lockInfo);
                }
            }

            return false;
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
            var cmd = this.ReleaseLocksCommand;
            this.releaseLocksSessionId.Value = sessionId;
            this.releaseLocksDatabaseName.Value = databaseName;
            if (keys == null)
            {
                // When no keys are given, a single null element is bound together with a count of
                // 0. The array parameters still get a value and bind sizes, and the count tells
                // the procedure to use none of the elements.
                SetArrayValue(this.releaseLocksSchemaNames, stringArrayWithNullElement);
                SetArrayValue(this.releaseLocksTableNames, stringArrayWithNullElement);
                SetArrayValue(this.releaseLocksLockIds, stringArrayWithNullElement);
                // A count of 0 means no keys; by the method contract, the session's locks are then
                // released without a key filter.
                this.releaseLocksLockCount.Value = 0;
            }
            else
            {
                string[] schemaNames = new string[keys.Count];
                string[] tableNames = new string[keys.Count];
                string[] lockIds = new string[keys.Count];
                int index = 0;
                foreach (LockKey key in keys)
                {
                    schemaNames[index] = key.LockType.SchemaName;
                    tableNames[index] = key.LockType.TableName;
                    lockIds[index] = key.LockId;
                    index++;
                }

                this.releaseLocksLockCount.Value = index;
                SetArrayValue(this.releaseLocksSchemaNames, schemaNames);
                SetArrayValue(this.releaseLocksTableNames, tableNames);
                SetArrayValue(this.releaseLocksLockIds, lockIds);
            }

            this.InvokeWithErrorHandler(cmd, c => c.ExecuteNonQuery());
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
            // Resets the output before execution so that a value from a previous call on the
            // shared command is not read.
            this.refreshLocksLockCount.Value = 0;

            this.InvokeWithErrorHandler(cmd, c => c.ExecuteNonQuery());

            // The Int32 output comes back as an OracleDecimal and must be converted.
            return ((OracleDecimal)this.refreshLocksLockCount.Value).ToInt32();
        }
    }
}
