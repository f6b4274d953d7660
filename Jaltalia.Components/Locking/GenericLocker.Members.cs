using Jaltalia.Data.Interfaces;

namespace Jaltalia.Locking;

public sealed partial class GenericLocker<T>
{
    /// <summary>
    /// Locks the id among the locks of type T, waiting up to <paramref name="maximumWaitTime"/> (by default
    /// one wait period) for another holder to release it; the lock is held for <paramref name="lockDuration"/>
    /// (by default one minute) and kept alive until disposed.
    /// </summary>
    public GenericLocker(string lockId, TimeSpan? maximumWaitTime = null, TimeSpan? lockDuration = null)
    {
        LockKey = new LockKey(table, lockId);
        lockOwner = new LockOwner();

        var waitUntil = DateTime.UtcNow + (maximumWaitTime ?? defaultWaitDuration);
        while (!TryAcquireLock(lockDuration ?? defaultLockDuration, out var lockInfo))
        {
            if (DateTime.UtcNow >= waitUntil)
            {
                wasDisposed = true;
                throw GenericLocker.CreateException(string.Format(ComponentErrors.GenericLockFailed, lockInfo.SessionId));
            }

            Wait(defaultWaitDuration, LockKey);
        }
    }

    /// <summary>
    /// The lock type of T: its full name in the generic locker schema.
    /// </summary>
    private static TableIdentifier GetTable() => new TableIdentifier(string.Empty, nameof(GenericLocker), typeof(T).FullName);
}
