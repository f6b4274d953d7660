/*
 * Lock API keyed by LockKey for an ILockOwner. It can check whether a key is locked, acquire one
 * or several locks with a timeout, release them and list locks by owner or by request. The Try
 * methods hand back LockInfo through an out parameter that the attributes mark as non-null only
 * when the call returns false, so callers get lock details on failure and must expect null on
 * success.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.Locking
{
    public interface IClientLockManager
    {
        bool IsLocked(LockKey key);
        LockInfo GetLockInfo(LockKey key);
        bool TryAcquireLock(ILockOwner lockOwner, TimeSpan lockTimeout, LockKey key, [MaybeNullWhen(returnValue: true)] [NotNullWhen(returnValue: false)] out LockInfo lockInfo);
        bool TryAcquireLocks(ILockOwner lockOwner, TimeSpan lockTimeout, ICollection<LockKey> keys, [MaybeNullWhen(returnValue: true)] [NotNullWhen(returnValue: false)] out ICollection<LockInfo> lockInfo);

        void ReleaseLocks(ILockOwner lockOwner, ICollection<LockKey> keys);
        void ReleaseLock(ILockOwner lockOwner, LockKey key);

        ICollection<LockInfo> ListLocks(ILockOwner lockOwner);
        ICollection<LockInfo> ListLocks(ListLocksRequest request);
    }
}
