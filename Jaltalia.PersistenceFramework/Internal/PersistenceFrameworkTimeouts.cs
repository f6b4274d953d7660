using System;
using System.Threading;
using Jaltalia.Diagnostics;

namespace Jaltalia.PersistenceFramework.Internal
{
    /// <summary>
    /// Holds the lock timeouts; the per-thread acquire-lock timer must be disposed together with
    /// this object.
    /// </summary>
    public sealed class PersistenceFrameworkTimeouts : IDisposable
    {
        private ThreadLocal<IntervalTimer>? localAcquireLockTimer;
        /// <summary>
        /// Defaults to ten minutes; the setter keeps it from going below the pool's minimum
        /// interval.
        /// </summary>
        private TimeSpan entityLockDuration = TimeSpan.FromMinutes(10);
        private TimeSpan localAcquireLockTimeout = TimeSpan.Zero;

        internal PersistenceFrameworkTimeouts() =>
            InitializeAcquireLockTimer();

        private void InitializeAcquireLockTimer()
        {
            // Timers built with the old timeout are dropped, so every thread builds a new timer
            // with the new value.
            localAcquireLockTimer?.Dispose();
            localAcquireLockTimer = new ThreadLocal<IntervalTimer>(() => IntervalTimer.Create(localAcquireLockTimeout));
        }

        void IDisposable.Dispose() => localAcquireLockTimer?.Dispose();

        /// <summary>
        /// Time the thread will wait if competing for a cache lock
        /// </summary>
        public TimeSpan CacheLock
        {
            get => SlimLockHelper.Timeout;
            set => SlimLockHelper.Timeout = value;
        }

        /// <summary>
        /// Timeout used when the <see cref="DataContext"/> needs a lock on an entity. It cannot be set below the pool's minimum interval
        /// </summary>
        public TimeSpan EntityLockDuration
        {
            get => entityLockDuration;
            set => entityLockDuration = (value < Jaltalia.Internal.PoolBoy.MinInterval) ? Jaltalia.Internal.PoolBoy.MinInterval : value;
        }

        /// <summary>
        /// Timeout that controls how long a local (not shared) resource waits when acquiring a lock. Negative values are treated as zero
        /// </summary>
        public TimeSpan LocalAcquireLockTimeout
        {
            get => localAcquireLockTimeout;
            set
            {
                localAcquireLockTimeout = (value < TimeSpan.Zero) ? TimeSpan.Zero : value;

                InitializeAcquireLockTimer();
            }
        }

        /// <summary>
        /// Each thread gets its own timer, created lazily from the timeout in effect at first use
        /// on that thread.
        /// </summary>
        internal IntervalTimer LocalAcquireLockTimer => localAcquireLockTimer!.Value;
    }
}
