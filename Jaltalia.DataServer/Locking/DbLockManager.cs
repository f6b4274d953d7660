using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using Jaltalia.Collections.Concurrent;
using Jaltalia.Configuration.DataAccessServer;
using Jaltalia.Data.Interfaces;
using Jaltalia.Data.Server.Diagnostics;
using Jaltalia.Diagnostics;
using Jaltalia.Internal;
using Jaltalia.Locking;

namespace Jaltalia.Data.Server.Locking
{
   /// <summary>Server side implementation for accessing object locks.</summary>
   public sealed class DbLockManager : ILockManager
   {
      private static readonly TimeSpan cleanupInterval = TimeSpan.FromMinutes(10);
      /// <summary>
      /// Databases that failed recently are skipped by every query below until the periodic cleanup
      /// clears the set.
      /// </summary>
      private static readonly ConcurrentHashSet<string> previouslyUnavailableLockDatabases = CreatePreviouslyUnavailableLockDatabases();

      private static readonly JaltaliaPerformanceCounter requestedLocksPerSecondCounter = JaltaliaPerformanceCounter.Get(DbLockingPerformance.RequestedLocksPerSecond);
      private static readonly JaltaliaPerformanceCounter acquiredLocksPerSecondCounter = JaltaliaPerformanceCounter.Get(DbLockingPerformance.AcquiredLocksPerSecond);
      private static readonly JaltaliaPerformanceCounter failedLocksPerSecondCounter = JaltaliaPerformanceCounter.Get(DbLockingPerformance.FailedLocksPerSecond);
      private static readonly JaltaliaPerformanceCounter releasedLocksPerSecondCounter = JaltaliaPerformanceCounter.Get(DbLockingPerformance.ReleasedLocksPerSecond);

      private static readonly string appName = typeof(DbLockManager).FullName;

      private static ConcurrentHashSet<string> CreatePreviouslyUnavailableLockDatabases()
      {
         // Subscribes once, during static initialization, so the set is emptied every ten minutes.
         PoolBoy.Subscribe(CleanupPreviouslyUnavailableLockDatabases, cleanupInterval);
         return new ConcurrentHashSet<string>();
      }

      private static void CleanupPreviouslyUnavailableLockDatabases()
      {
         previouslyUnavailableLockDatabases.Clear();
      }

      private static DbServerWrapper GetLockServer(string databaseName)
      {
         string lockDatabaseName = DatabaseConfigurationElementCollection.GetLockDatabaseName(databaseName);
         if (lockDatabaseName.IsNullOrEmpty())
         {
            // An unconfigured database is a configuration error and is never added to the
            // unavailable set.
            throw new ConfigurationErrorsException(ServerErrors.DatabaseNotConfiguredForLocking.FormatWith(databaseName));
         }

         try
         {
            return DbServerPoolManager.GetServer(lockDatabaseName, appName);
         }
         catch
         {
            // The data database name is recorded here, while GetServer records the lock database
            // name it was given.
            previouslyUnavailableLockDatabases.Add(databaseName);
            throw;
         }
      }

      /// <summary>
      /// Sorted by name, so all-database listings always query in the same order.
      /// </summary>
      private static IEnumerable<string> AllLockDatabases => DatabaseConfigurationElementCollection.AllLockDatabases.Where(
         database => !previouslyUnavailableLockDatabases.Contains(database)).OrderBy(name => name);

      private static IEnumerable<string> GetLockDatabaseNames(string applicationName)
         => DatabaseConfigurationElementCollection.GetLockDatabaseNames(applicationName).Where(
            database => !previouslyUnavailableLockDatabases.Contains(database));

      /// <summary>
      /// Groups with a recorded unavailable database are dropped silently, so their keys are not
      /// released.
      /// </summary>
      private static IEnumerable<IGrouping<string, LockKey>> GetLocksGroupedByLockDatabaseName(ICollection<LockKey> keys)
         => keys.GroupBy(key => key.LockType.DatabaseName).Where(group => !previouslyUnavailableLockDatabases.Contains(group.Key));

      private static string GetLockDatabaseName(string databaseName)
      {
         var lockDatabaseName = DatabaseConfigurationElementCollection.GetLockDatabaseName(databaseName);
         return lockDatabaseName == null || previouslyUnavailableLockDatabases.Contains(lockDatabaseName)
            ? null
            : lockDatabaseName;
      }

      private static DbServerWrapper GetServer(string databaseName, string applicationName)
      {
         try
         {
            return DbServerPoolManager.GetServer(databaseName, applicationName);
         }
         catch
         {
            previouslyUnavailableLockDatabases.Add(databaseName);
            throw;
         }
      }

      /// <summary>
      /// Try to acquire any number of locks for specified database connection 
      /// and a certain user at the same time.
      /// </summary>
      /// <param name="userIdentifier">User or service which is acquiring lock.</param>
      /// <param name="applicationName">Name (or id) of calling application.</param>
      /// <param name="sessionId">Session identifier(s) for which the lock request is valid. 
      /// You can use it if you want to lock the same object for different sessions.</param>
      /// <param name="lockTimeout">Timespan for which the lock request is valid.</param>
      /// <param name="keys">Keys to data for which the lock is requested.</param>
      /// <returns>Null if all locks were acquired successfully, collection of lock infos for not acquired locks.</returns>
      /// <exception cref="ArgumentNullException">If <paramref name="keys"/> is null or empty.</exception>
      public ICollection<LockInfo> TryAcquireLocks(string userIdentifier,
         string applicationName, string sessionId, TimeSpan lockTimeout,
         ICollection<LockKey> keys)
      {
         // The ArgumentNullException is also thrown for an empty collection.
         if (keys.IsNullOrEmpty())
         {
            throw new ArgumentNullException(nameof(keys));
         }

         requestedLocksPerSecondCounter.IncrementBy(keys.Count);

         ICollection<LockInfo> failedLocks = null;
         // Each call adds to the same failedLocks reference; it stays null when no database
         // reports a failure.
         foreach (IGrouping<string, LockKey> group in keys.GroupBy(key => key.LockType.DatabaseName))
         {
            using (DbServerWrapper wrapper = GetLockServer(group.Key))
            {
               wrapper.Server.TryAcquireLocks(userIdentifier,
                  applicationName,
                  sessionId,
                  lockTimeout,
                  group.Key,
                  group.ToList(),
                  ref failedLocks);
            }
         }

         int failedCount = failedLocks?.Count ?? 0;
         // Keys not reported as failed are counted as acquired.
         acquiredLocksPerSecondCounter.IncrementBy(keys.Count - failedCount);
         if (failedCount > 0)
         {
            failedLocksPerSecondCounter.IncrementBy(failedCount);
         }

         return failedLocks;
      }

      /// <summary>
      /// Release a certain lock for a certain user. It is not possible to release an invalid lock.
      /// (Call the <see cref="RefreshLocks"/> method first, if you are not sure,
      /// that your lock is still valid).
      /// </summary>
      /// <param name="applicationName">Name (or id) of calling application.</param>
      /// <param name="sessionId">Session identifier for which the lock request is valid.
      /// You can use it if you want to lock the same object for different sessions.</param>
      /// <param name="keys">Keys of the lock to release.
      /// If null all locks with given session-id are removed(typically called on exit of application) 
      /// or else all locks for the specified keys for given session are removed.
      /// There should not be many such calls.</param>
      public void ReleaseLocks(string applicationName, string sessionId, ICollection<LockKey> keys)
      {
         // Null or empty keys release every lock of the session in each lock database of the
         // application, and no released count is recorded.
         if (keys.IsNullOrEmpty())
         {
            foreach (var db in GetLockDatabaseNames(applicationName))
            {
               using (DbServerWrapper wrapper = GetServer(db, appName))
               {
                  // The database name and keys are null, which asks the provider to remove the
                  // whole session.
                  wrapper.Server.ReleaseLocks(sessionId, null, null);
               }
            }
         }
         else
         {
            releasedLocksPerSecondCounter.IncrementBy(keys.Count);
            foreach (IGrouping<string, LockKey> group in GetLocksGroupedByLockDatabaseName(keys))
            {
               using (DbServerWrapper wrapper = GetLockServer(group.Key))
               {
                  wrapper.Server.ReleaseLocks(sessionId, group.Key, group.ToList());
               }
            }
         }
      }

      /// <summary>
      /// List all currently acquired locks for given locktype, application name and session id.
      /// When specified, the result will be filtered by this criteria.
      /// </summary>
      /// <data>All properties of <see cref="ListLocksRequest"/> are optional.</data>
      /// <param name="request">Request for locks to retrieve</param>
      /// <returns>All currently acquired locks for given filter criteria.</returns>
      /// <exception cref="ArgumentNullException">If <paramref name="request"/> is null.</exception>
      public ICollection<LockInfo> ListLocks(ListLocksRequest request)
      {
         if (request == null)
         {
            throw new ArgumentNullException(nameof(request));
         }
         return request.IsDefault
            ? ListAllLocks(request)
            : ListLocksCore(request);
      }

      private DateTime lastListLocksDate = DateTime.MinValue;
      private ICollection<LockInfo> lastListAllLocksResult;
      /// <summary>
      /// A default request is answered from the last full listing if that listing is younger than
      /// PoolBoy.MinInterval; the instance fields are not synchronized.
      /// </summary>
      private ICollection<LockInfo> ListAllLocks(ListLocksRequest request)
      {
         var result = EnvironmentHelper.Now - lastListLocksDate < PoolBoy.MinInterval
            ? lastListAllLocksResult
            : null;
         if (result == null)
         {
            result = lastListAllLocksResult = ListLocksCore(request);
            lastListLocksDate = EnvironmentHelper.Now;
         }

         // The cached full listing is filtered in memory by DatabaseNames, so the cache is shared
         // across different database filters.
         if (result.Count > 0 && !request.DatabaseNames.IsNullOrEmpty())
         {
            return result.Where(entry => request.DatabaseNames.Contains(entry.Key.LockType.DatabaseName)).ToList();
         }

         return result;
      }

      private static ICollection<LockInfo> ListLocksCore(ListLocksRequest request)
      {
         var result = new List<LockInfo>();
         foreach (var db in GetLockDatabaseNames(request))
         {
            using (DbServerWrapper wrapper = GetServer(db, appName))
            {
               wrapper.Server.ListLocks(request, result);
            }
         }
         return result;
      }

      /// <summary>
      /// Priority: no application and no database means all lock databases; only an application
      /// means that application's lock databases; a database name wins over the application.
      /// </summary>
      internal static IEnumerable<string> GetLockDatabaseNames(ListLocksRequest request)
      {
         if(request.ApplicationName.IsNullOrEmpty() && request.LockType.DatabaseName.IsNullOrEmpty())
         {
            return AllLockDatabases;
         }

         if(request.LockType.DatabaseName.IsNullOrEmpty())
         {
            return GetLockDatabaseNames(request.ApplicationName);
         }

         string lockDatabaseName = GetLockDatabaseName(request.LockType.DatabaseName);
         // A database with no lock database, or one that is currently marked unavailable, yields
         // nothing to query instead of an error.
         return lockDatabaseName.IsNullOrEmpty() ? Array.Empty<string>() : new[] { lockDatabaseName };
      }

      /// <summary>
      /// Since our components use timestamped locking, locks has to be refreshed regularly 
      /// by the invoking application or component.
      /// This method refreshes all currently held locks that have the specified session identifier.
      /// </summary>
      /// <param name="applicationName">Name (or id) of calling application.</param>
      /// <param name="sessionId">Identifies the object to refresh.</param>
      /// <param name="lockTimeout">New timeout for this lock.</param>
      /// <returns>Number of locks that were refreshed.</returns>
      public int RefreshLocks(string applicationName, string sessionId, TimeSpan lockTimeout)
      {
         int result = 0;
         foreach (var db in GetLockDatabaseNames(applicationName))
         {
            using (DbServerWrapper wrapper = GetServer(db, appName))
            {
               // Totals are summed over all reachable lock databases; a failing database throws
               // and discards the partial sum.
               result += wrapper.Server.RefreshLocks(sessionId, lockTimeout);
            }
         }
         return result;
      }

      public void Reset()
      {
         throw new NotSupportedException();
      }
   }
}
