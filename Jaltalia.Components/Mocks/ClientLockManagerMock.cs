using System;
using System.Threading;
using System.Collections.Generic;
using Jaltalia.Locking;
using Jaltalia.Locking.Internal;
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.Mocks
{
    /// <summary>
    /// Provides a static lock manager that is always available in an single application instance.
    /// Only use this class during test.
    /// </summary>
    public sealed class ClientLockManagerMock : ClientLockManagerBase, IClientLockManager
    {
        /// <summary>
        /// The constructor is private so that Instance is the only object. Tests share its counters
        /// and lock state, so they should call Reset between runs.
        /// </summary>
        private ClientLockManagerMock()
        {
        }

        /// <summary>
        /// Gets or sets the delay in milliseconds to wait before the server responds to a request.
        /// </summary>
        public byte Delay { get; set; }

        /// <summary>
        /// Gets the number of Calls since initialization.
        /// </summary>
        public int Calls { get; private set; }

        /// <summary>
        /// Gets the last <see cref="ListLocksRequest"/> that was sent.
        /// </summary>
        public ListLocksRequest? LastListLocksRequest { get; private set; }

        /// <summary>
        /// Resets all statistics in this instance.
        /// </summary>
        public override void Reset()
        {
            // The local statistics are cleared first, and then the base clears its own state.
            Delay = 0;
            Calls = 0;
            LastListLocksRequest = null;
            base.Reset();
        }

        /// <summary>
        /// Every call made through IClientLockManager passes through here. Calls goes up once per
        /// call, whether or not the lock operation then succeeds.
        /// </summary>
        private void DoDelay()
        {
            Calls++;
            // Delay is a byte, so the wait is at most 255 ms. Zero gives Thread.Sleep(0), which
            // only yields the thread.
            Thread.Sleep(Delay);
        }

        /// <summary>
        /// These are explicit interface implementations. Calls made on the class type go straight
        /// to the base without counting or delay.
        /// </summary>
        LockInfo? IClientLockManager.GetLockInfo(LockKey key)
        {
            DoDelay();
            return GetLockInfo(key);
        }

        bool IClientLockManager.TryAcquireLock(ILockOwner lockOwner, TimeSpan lockTimeout, LockKey key, [MaybeNullWhen(true), NotNullWhen(false)] out LockInfo? lockInfo)
        {
            DoDelay();
            return TryAcquireLock(lockOwner, lockTimeout, key, out lockInfo);
        }

        bool IClientLockManager.TryAcquireLocks(ILockOwner lockOwner, TimeSpan lockTimeout, ICollection<LockKey> keys, [MaybeNullWhen(true), NotNullWhen(false)] out ICollection<LockInfo>? lockInfo)
        {
            DoDelay();
            return TryAcquireLocks(lockOwner, lockTimeout, keys, out lockInfo);
        }

        void IClientLockManager.ReleaseLocks(ILockOwner lockOwner, ICollection<LockKey> keys)
        {
            DoDelay();
            ReleaseLocks(lockOwner, keys);
        }

        void IClientLockManager.ReleaseLock(ILockOwner lockOwner, LockKey key)
        {
            DoDelay();
            ReleaseLock(lockOwner, key);
        }

        ICollection<LockInfo> IClientLockManager.ListLocks(ILockOwner lockOwner)
        {
            DoDelay();
            return ListLocks(lockOwner);
        }

        ICollection<LockInfo> IClientLockManager.ListLocks(ListLocksRequest request)
        {
            DoDelay();
            // The request is stored before the base call, so it is kept even if ListLocks throws.
            LastListLocksRequest = request;
            return ListLocks(request);
        }

        /// <summary>
        /// Gets the only instance of this class.
        /// </summary>
        public static ClientLockManagerMock Instance { get; } = new();
    }
}
