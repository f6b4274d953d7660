/*
 * Holds a shared exception factory and a per-type locker that takes and releases a client lock
 * through the ClientLockManager singleton. Initialize replaces the factory, which otherwise builds
 * an InvalidOperationException from the message and rejects a null replacement. Each
 * GenericLocker<T> instance holds one LockKey and a lock owner. TryAcquireLock asks the singleton
 * for that key for that owner, and Dispose releases the same key for the same owner.
 */
using Jaltalia.Data.Interfaces;
using Jaltalia.Diagnostics;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace Jaltalia.Locking
{
    public static class GenericLocker
    {
        internal static Func<string, Exception> CreateException { get; private set; } = message => new InvalidOperationException(message);

        public static void Initialize(Func<string, Exception> createException)
        {
            if (createException == null)
                throw new ArgumentNullException(nameof(createException));
            CreateException = createException;
        }
    }

    public sealed partial class GenericLocker<T> : IDisposable
    {
        private static readonly TableIdentifier table = GetTable();
        private static readonly JaltaliaLog logger = new JaltaliaLog(typeof(GenericLocker<T>));

        private static readonly TimeSpan defaultWaitDuration = TimeSpan.FromSeconds(1);
        private static readonly TimeSpan defaultLockDuration = TimeSpan.FromMinutes(1);

        internal LockKey LockKey { get; }

        /// <summary>
        /// Blocks the calling thread for the whole wait time after logging; it does not check the
        /// lock while waiting.
        /// </summary>
        private static void Wait(TimeSpan waitTime, LockKey lockKey)
        {
            logger.InfoFormat("Awaiting lock for {0}", lockKey);
            Thread.Sleep(waitTime);
        }

        private bool TryAcquireLock(TimeSpan lockDuration, [NotNullWhen(false)] out LockInfo? lockInfo)
        {
            logger.InfoFormat("Acquiring lock for {0}", LockKey);
            return ClientLockManager.Instance.TryAcquireLock(lockOwner!, lockDuration, LockKey, out lockInfo);
        }

        private ILockOwner? lockOwner;

        public void Dispose()
        {
            // The flag makes repeated Dispose calls release the lock only once, and clearing
            // lockOwner afterwards drops the reference to the owner.
            if (wasDisposed) return;
            wasDisposed = true;
            logger.InfoFormat("Releasing lock for {0}", LockKey);
            ClientLockManager.Instance.ReleaseLock(lockOwner!, LockKey);
            lockOwner = null;
        }

        private bool wasDisposed;
    }
}
