/*
 * Lock store addressed by user identifier, application name and session id rather than an owner
 * object. It acquires, releases, lists and refreshes locks with a timeout, and RefreshLocks
 * returns an int.
 */
using System;
using System.Collections.Generic;

namespace Jaltalia.Locking
{
    public interface ILockManager
    {
        ICollection<LockInfo> TryAcquireLocks(string userIdentifier, string applicationName, string sessionId, TimeSpan lockTimeout, ICollection<LockKey> keys);
        void ReleaseLocks(string applicationName, string sessionId, ICollection<LockKey> keys);

        ICollection<LockInfo> ListLocks(ListLocksRequest request);

        int RefreshLocks(string applicationName, string sessionId, TimeSpan lockTimeout);

        /// <summary>
        /// nur für Unittests
        /// </summary>
        void Reset();
    }
}
