using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using Jaltalia.Data.Interfaces;
using Jaltalia.Diagnostics;
using Jaltalia.Locking;

namespace Jaltalia.Data.Server.Locking
{
   /// <summary>Implements base functionality for lock provider including some 
   /// core methods for the standard ADO.NET implementation.
   /// <para>
   /// Inheritors must create a provider specific implementation of 
   /// the methods <see cref="TryAcquireLocks"/>, 
   /// <see cref="ReleaseLocks"/> and <see cref="RefreshLocks"/>.
   /// </para>
   /// </summary>
   public abstract class LockProviderBase
   {
      /// <summary>
      /// Only the WHERE clause is appended to this text; the column order must match the reader
      /// indexes 0 to 8 in ListLocks.
      /// </summary>
      internal const string ListLocksSelect = @"select DB_NAME,
  SCHEMA_NAME,
  TABLE_NAME,
  LOCK_ID,
  USER_IDENTIFIER,
  APPLICATION_NAME,
  SESSION_ID,
  LOCKED_AT,
  LOCKED_UNTIL
from IT.OBJECTLOCKS";

      private readonly Action<Exception> handleDatabaseException;
      /// <summary>
      /// A format pattern receiving the column name and an operator, used for every WHERE
      /// condition.
      /// </summary>
      private readonly string clausePattern;

      protected DbConnection Connection { get; }
      protected DbCommand Command { get; }
      protected SqlParserBase SqlParser { get; }

      /// <summary>Constructor.</summary>
      protected LockProviderBase(DbConnection connection,
         SqlParserBase sqlParser,
         Action<Exception> handleDatabaseException,
         string clausePattern)
      {
         Connection = connection;
         Command = Connection.CreateCommand();
         SqlParser = sqlParser;
         // The parser and this provider share one command, so parameters the parser adds land on
         // the command that is executed.
         SqlParser.Command = Command;
         this.handleDatabaseException = handleDatabaseException;
         this.clausePattern = clausePattern;
      }

      protected TResult InvokeWithErrorHandler<TInput, TResult>(TInput input, Func<TInput, TResult> callback)
      {
         try
         {
            return JaltaliaAssert.IsNotNull(callback, nameof(callback)).Invoke(input);
         }
         catch (Exception e)
         {
            // The handler sees every exception first, then the original is rethrown with its stack
            // trace intact.
            handleDatabaseException(e);
            throw;
         }
      }

      /// <summary>
      /// Try to acquire any number of locks for specified database given connection 
      /// and a certain user at the same time.
      /// </summary>
      /// <param name="userIdentifier">User or service that acquires the locks. Only meaningful for display purposes.</param>
      /// <param name="applicationName">Name (or id) of calling application.</param>
      /// <param name="sessionId">Session identifier(s) for which the lock request is valid. 
      /// You can use it if you want to lock the same object for different sessions.</param>
      /// <param name="lockTimeout">Timespan for which the lock request is valid.</param>
      /// <param name="databaseName">Database name. All Keys must refer to the same database</param>
      /// <param name="keys">Keys to data with given database name for which the locks are requested.</param>
      /// <param name="failedLocks">The collection of locks which could not acquired all at once. Is null in this case.</param>
      /// <returns><code>True</code> if all locks were acquired successfully, otherwise <code>False</code>.</returns>
      internal abstract bool TryAcquireLocks(string userIdentifier,
         string applicationName, string sessionId, TimeSpan lockTimeout,
         string databaseName, ICollection<LockKey> keys, ref ICollection<LockInfo> failedLocks);

      /// <summary>
      /// Release any number of locks for specified database given connection 
      /// and a certain user at the same time.
      /// </summary>
      /// <param name="sessionId">Session identifier for which the lock request is valid.
      /// You can use it if you want to lock the same object for different sessions.</param>
      /// <param name="databaseName">Database name. All Keys must refer to the same database</param>
      /// <param name="keys">Keys of the lock to release.
      /// If null or empty and a valid session-id is specified, all locks with given id are removed
      /// (typically called on exit of application). Us this only.
      /// or else all locks for the specified keys for given session are removed.
      /// There should not be many such calls.</param>
      internal abstract void ReleaseLocks(string sessionId, string databaseName, ICollection<LockKey> keys);

      /// <summary>
      /// Since our components use timestamped locking, locks need to be refreshed regularly
      /// by the invoking application or component.
      /// This method refreshes all currently held locks that have the specified session identifier.
      /// </summary>
      /// <param name="sessionId">Identifies the object to refresh.</param>
      /// <param name="lockTimeout">New timeout for this lock.</param>
      /// <returns>Number of locks that were refreshed.</returns>
      internal abstract int RefreshLocks(string sessionId, TimeSpan lockTimeout);

      private string CreateListLocksSelect(ListLocksRequest request)
      {
         var builder = new StringBuilder(ListLocksSelect);

         // Always the first condition, so later filters can start with "and"; it keeps only locks
         // whose LOCKED_UNTIL is not yet in the past.
         AddFirstListLocksParameter(builder, "LOCKED_UNTIL", EnvironmentHelper.Now);
         AddListLocksParameter(builder, "APPLICATION_NAME", request.ApplicationName);
         AddListLocksParameter(builder, "LOCK_ID", request.LockId);
         AddListLocksParameter(builder, "DB_NAME", request.LockType.DatabaseName);
         AddListLocksParameter(builder, "SCHEMA_NAME", request.LockType.SchemaName);
         AddListLocksParameter(builder, "TABLE_NAME", request.LockType.TableName);
         AddListLocksParameter(builder, "SESSION_ID", request.SessionId);
         AddListLocksParameter(builder, "USER_IDENTIFIER", request.UserIdentifier);
         return builder.ToString();
      }

      private void AddFirstListLocksParameter(StringBuilder builder, string name, DateTime value)
      {
         builder.Append(" where ").Append(clausePattern.FormatWith(name, ">="));
         SqlParser.AddParameter(name, value);
      }

      private void AddListLocksParameter(StringBuilder builder, string name, string value)
      {
         // Null or empty filters add no condition, so they match all values.
         if(value.IsNullOrEmpty())
         {
            return;
         }

         builder.Append(" and ").Append(clausePattern.FormatWith(name, "="));
         SqlParser.AddParameter(name, value);
      }

      internal void ListLocks(ListLocksRequest request, ICollection<LockInfo> lockInfos)
      {
         // Parameters are cleared before and after the query, so none are left over from another
         // call on the shared command.
         SqlParser.ResetCommand();
         Command.CommandType = CommandType.Text;
         Command.CommandText = CreateListLocksSelect(request);
         using (var reader = InvokeWithErrorHandler(Command, command => command.ExecuteReader()))
         {
            // Reading stops at the first NULL column, because GetString and GetDateTime throw on
            // DBNull.
            if(reader.HasRows)
            {
               while(reader.Read())
               {
                  var lockInfo = new LockInfo(
                     new LockKey(new TableIdentifier(reader.GetString(0), reader.GetString(1), reader.GetString(2)), reader.GetString(3)),
                     reader.GetString(4),
                     reader.GetString(5),
                     reader.GetString(6),
                     reader.GetDateTime(7),
                     reader.GetDateTime(8));
                  lockInfos.Add(lockInfo);
               }
            }
         }
         SqlParser.ResetCommand();
      }
   }
}
