namespace Jaltalia.PersistenceFramework.Internal
{
    using System;
    using System.ComponentModel;
    using System.Threading;
    using Jaltalia.PersistenceFramework.Diagnostics;

    /// <summary>Built-in type of <see cref="ISlimLockProvider"/>.</summary>
    internal sealed class DefaultLockProvider : ISlimLockProvider, IDisposable
    {
        private ReaderWriterLockSlim slimLock = new ReaderWriterLockSlim();

        /// <summary>Initializes a new instance of <see cref="DefaultLockProvider"/> with the specified <paramref name="name"/>.</summary>
        /// <param name="name">The name to store in the <see cref="Name"/> property. If possible, choose something unique for this clients.</param>
        internal DefaultLockProvider(object name)
        {
            this.Name = name;
        }

        private Exception CreateException(SlimLockState state)
        {
            return ExceptionBuilder.SynchronizationLockFailed(SlimLockMonitor.GetStateString(this, state));
        }

        /// <summary>Called by a <see cref="SlimLockHelper"/> to enter the lock in the specified state.</summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public SlimLockState Enter(SlimLockState state, TimeSpan timeout)
        {
            switch (state) {
                case SlimLockState.None:
                    break; // Nothing to do
                case SlimLockState.Read:
                    // When the thread already holds any mode, returns None so the matching Exit
                    // does nothing. This keeps nested Enter calls from re-entering the
                    // non-recursive ReaderWriterLockSlim.
                    if (this.slimLock.IsUpgradeableReadLockHeld || this.slimLock.IsWriteLockHeld || this.slimLock.IsReadLockHeld) return SlimLockState.None;
                    if (!this.slimLock.TryEnterReadLock(timeout)) throw this.CreateException(state);
                    break;
                case SlimLockState.Upgradeable:
                    // A thread holding only a read lock is not caught here; ReaderWriterLockSlim
                    // then throws LockRecursionException on TryEnterUpgradeableReadLock.
                    if (this.slimLock.IsUpgradeableReadLockHeld || this.slimLock.IsWriteLockHeld) return SlimLockState.None;
                    if (!this.slimLock.TryEnterUpgradeableReadLock(timeout)) throw this.CreateException(state);
                    break;
                case SlimLockState.Write:
                    if (this.slimLock.IsWriteLockHeld) return SlimLockState.None;
                    // A timeout throws instead of returning a value, so callers never proceed
                    // without the lock.
                    if (!this.slimLock.TryEnterWriteLock(timeout)) throw this.CreateException(state);
                    break;
                default:
                    throw ExceptionBuilder.SwitchClauseDefaultError(state);
            }
            // The returned state is the one the caller must later pass to Exit, and only that
            // state.
            return state;
        }

        /// <summary>Returns the current lock state of the current thread.</summary>
        public SlimLockState State
        {
            get
            {
                // Checked from strongest mode to weakest, so the property reports the highest mode
                // the thread holds.
                if (this.slimLock.IsWriteLockHeld) return SlimLockState.Write;
                if (this.slimLock.IsUpgradeableReadLockHeld) return SlimLockState.Upgradeable;
                return this.slimLock.IsReadLockHeld ? SlimLockState.Read : SlimLockState.None;
            }
        }

        public override string ToString()
        {
            return SlimLockMonitor.GetStateString(this, this.State);
        }

        /// <summary>Called by a <see cref="SlimLockHelper"/> to exit the specified lock state when the associated operation is disposed.</summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Exit(SlimLockState state)
        {
            switch (state) {
                case SlimLockState.None:
                    break; // Nothing to do
                case SlimLockState.Read:
                    this.slimLock.ExitReadLock();
                    break;
                case SlimLockState.Upgradeable:
                    this.slimLock.ExitUpgradeableReadLock();
                    break;
                case SlimLockState.Write:
                    this.slimLock.ExitWriteLock();
                    break;
                default:
                    throw ExceptionBuilder.SwitchClauseDefaultError(state);
            }
        }

        /// <summary>Returns an object that can be used in a statement for <see langword="using"/> blocks to ensure that the <see cref="Exit"/> method is called once the block is completed.</summary>
        public SlimLockHelper Lock(SlimLockState initialState) { return SlimLockHelper.Create(this, initialState); }

        public object Name { get; }

        /// <summary>Locking mechanism of this object. This field is provided for debugging purposes only - this field must not be used in any application code context.</summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ReaderWriterLockSlim SlimLock { get { return this.slimLock; } }

        /// <summary>Releases all resources used by this instance.</summary>
        public void Dispose()
        {
            // Exchange makes Dispose idempotent and race-free. After disposal slimLock is null, so
            // Enter, Exit and State throw NullReferenceException.
            Interlocked.Exchange(ref this.slimLock, null)?.Dispose();
        }
    }
}
