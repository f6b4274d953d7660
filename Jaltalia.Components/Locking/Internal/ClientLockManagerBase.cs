/*
 * Client side of the lock service: each acquire, release and server query goes over one
 * LockManagerConnection, wrapped in a method logger. Owners that take locks are remembered in a
 * weak-reference set, so Contains can report them without keeping them alive, and Reset forgets
 * them all. Queries with a default request are answered from a short-lived cache of the full lock
 * list. Timeouts sent to the server are padded by PoolBoy.MinInterval.
 */
using Jaltalia.Collections.Concurrent;
using Jaltalia.Data.Interfaces;
using Jaltalia.Diagnostics;
using Jaltalia.Internal;
using Jaltalia.Messaging.Internal;
using Jaltalia.Security;
using Jaltalia.ServiceModel;
using Jaltalia.ServiceModel.Internal;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Jaltalia.Locking.Internal
{
    public abstract partial class ClientLockManagerBase : IClientLockManager
    {
        private static readonly JaltaliaLog staticLogger = new JaltaliaLog(typeof(ClientLockManagerBase));

        private readonly LockManagerConnection connection = new LockManagerConnection();

        /// <summary>
        /// Cache for ListAllLocks; the date starts at MinValue so the first call always reaches the
        /// server.
        /// </summary>
        private ICollection<LockInfo>? lastListAllLocksResult;
        private DateTime lastListLocksDate = DateTime.MinValue;
        private readonly WeakReferenceHashSet<ILockOwner> lockOwners = new WeakReferenceHashSet<ILockOwner>();
        private TimeSpan minimumLockTimeout = TimeSpan.MaxValue;

        protected ClientLockManagerBase()
        {
        }

        private static IMethodLogger GetLogger(LockManagerMethod method, params object?[]? parameters) => MethodLogger.Get(method, staticLogger, parameters);

        /// <summary>
        /// Pads the requested timeout by PoolBoy.MinInterval, so a one-minute request reaches the
        /// server as one minute plus that interval.
        /// </summary>
        private static TimeSpan GetEffectiveLockTimeout(TimeSpan lockTimeout) => lockTimeout + PoolBoy.MinInterval;

        internal bool Contains(ILockOwner lockOwner) => lockOwners.Contains(lockOwner);

        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void Reset() => lockOwners.Clear();

        #region Queries

        public bool IsLocked(LockKey key) => GetLockInfo(key) != LockInfo.Empty;

        public LockInfo GetLockInfo(LockKey key)
        {
            // An empty key is rejected with the same ArgumentNullException as a null one.
            if (key == null || key == LockKey.Empty)
                throw new ArgumentNullException(nameof(key));

            var locks = ListLocks(new ListLocksRequest(null!) { LockId = key.LockId, LockType = key.LockType });
            // A null or empty result maps to LockInfo.Empty, which IsLocked treats as not locked.
            return locks?.FirstOrDefault() ?? LockInfo.Empty;
        }

        #endregion

        #region Acquistion

        public bool TryAcquireLock(ILockOwner lockOwner, TimeSpan lockTimeout, LockKey key, [NotNullWhen(false)] out LockInfo? lockInfo)
        {
            var succeeded = TryAcquireLocks(lockOwner, lockTimeout, new[] { key }, out var infos);
            // On success infos is an empty array, so the caller receives LockInfo.Empty; on
            // failure it gets the first entry the server returned.
            lockInfo = infos?.FirstOrDefault() is { } info ? info : LockInfo.Empty;
            return succeeded;
        }

        public bool TryAcquireLocks(ILockOwner lockOwner, TimeSpan lockTimeout, ICollection<LockKey> keys, [NotNullWhen(false)] out ICollection<LockInfo>? lockInfo)
        {
            // The owner is tracked before the server call, so it stays in the set even when
            // acquisition fails.
            lockOwners.Add(lockOwner);
            lockTimeout = GetEffectiveLockTimeout(lockTimeout);

            using (var logger = GetLogger(LockManagerMethod.TryAcquireLocks, lockOwner, lockTimeout, keys))
            {
                lockInfo = connection.Invoke(
                    (server, info) => server.TryAcquireLocks(PermissionContext.UserPrincipalNameWithHost, EnvironmentHelper.ApplicationName, lockOwner.SessionId, lockTimeout, keys), logger);
            }

            // The server signals success by returning null; a returned collection is passed back
            // to the caller as the failure detail.
            var succeeded = lockInfo == null;
            if (succeeded)
            {
                AdjustLockTimeout(lockTimeout);
                lockInfo = Array.Empty<LockInfo>();
            }

            return succeeded;
        }

        #endregion

        #region Release

        public void ReleaseLock(ILockOwner lockOwner, LockKey key)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));

            ReleaseLocks(lockOwner, new[] { key });
        }

        public void ReleaseLocks(ILockOwner lockOwner, ICollection<LockKey> keys)
        {
            if (lockOwner == null)
                throw new ArgumentNullException(nameof(lockOwner));

            // Keys are copied into an array before the call; null stays null, which ReleaseMyLocks
            // uses to release a whole session, and only a null argument removes the owner from the
            // tracking set below.
            var localKeys = keys?.ToArray();

            using (var logger = GetLogger(LockManagerMethod.ReleaseLocks, lockOwner, keys))
            {
                connection.Invoke(
                    server => server.ReleaseLocks(PermissionContext.UserPrincipalNameWithHost, EnvironmentHelper.ApplicationName, lockOwner.SessionId, localKeys), logger);
            }

            if (keys == null)
                lockOwners.Remove(lockOwner);
        }

        public void ReleaseMyLocks()
        {
            var request = new ListLocksRequest(null!)
            {
                UserIdentifier = PermissionContext.CurrentUser.UserPrincipalNameWithHost,
                ApplicationName = EnvironmentHelper.ApplicationName,
            };

            // The HashSet collapses several locks held by one session into a single release call
            // per session id.
            var lockOwnerIds = new HashSet<string>(ListLocks(request).Select(lockInfo => lockInfo.SessionId));
            foreach (var lockOwnerId in lockOwnerIds)
            {
                ReleaseLocks(new LockOwner(lockOwnerId), null);
            }
        }

        #endregion

        #region Lock info

        public ICollection<LockInfo> ListLocks(ILockOwner lockOwner)
        {
            if (lockOwner == null)
                throw new ArgumentNullException(nameof(lockOwner));

            return ListLocks(new ListLocksRequest(null!) { SessionId = lockOwner.SessionId });
        }

        public ICollection<LockInfo> ListLocks(ListLocksRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            // Only default requests go through the cached path; filtered requests always query the
            // server.
            return request.IsDefault ?
                ListAllLocks(request) :
                ListLocksCore(request);
        }

        private ICollection<LockInfo> ListAllLocks(ListLocksRequest request)
        {
            // A cached list younger than PoolBoy.MinInterval is reused; a null cached result
            // counts as a miss and is fetched again.
            var result = (EnvironmentHelper.Now - lastListLocksDate) < PoolBoy.MinInterval ?
                lastListAllLocksResult :
                null;

            if (result == null)
            {
                result = lastListAllLocksResult = ListLocksCore(request);
                lastListLocksDate = EnvironmentHelper.Now;
            }

            return result;
        }
        
        private ICollection<LockInfo> ListLocksCore(ListLocksRequest request)
        {
            using (var logger = GetLogger(LockManagerMethod.ListLocks, request))
            {
                return connection.Invoke(
                    (server, info) => server.ListLocks(PermissionContext.UserPrincipalNameWithHost, EnvironmentHelper.ApplicationName, request),
                    logger
                );
            }
        }

        #endregion
    }
}
