/*
 * Holds a lock taken from an ISlimLockProvider for the lifetime of one object. Create enters the
 * provider with the shared timeout and keeps the state it actually got. The constructor reports
 * the lock to SlimLockMonitor, and Dispose leaves any upgraded write lock and then that state.
 * Holds longer than the timeout minus 50 milliseconds, 1950 ms for the default 2 s, are reported
 * when warnings are logged.
 */
using System;
using Jaltalia.Diagnostics;
using Jaltalia.PersistenceFramework.Diagnostics;

namespace Jaltalia.PersistenceFramework.Internal {
	internal sealed class SlimLockHelper : IDisposable {
		private static readonly JaltaliaLog logger = JaltaliaLog<SlimLockHelper>.Log;
		private static TimeSpan timeout = TimeSpan.FromSeconds(2);
		private static TimeSpan maxExecutionTime = timeout - TimeSpan.FromMilliseconds(50);
		private readonly SlimLockState initialState;
		private bool wasUpgradedToWriteLock;
		private bool isDisposed;
		private readonly DateTime creationTime = DateTime.UtcNow;

		private SlimLockHelper(ISlimLockProvider provider, SlimLockState initialState) {
			Check.Argument(provider, nameof(provider));
			Provider = provider;
			this.initialState = initialState;
			SlimLockMonitor.Monitor.LockEntered(this);
		}

		internal ISlimLockProvider Provider { get; }

		internal static TimeSpan Timeout {
			get { return timeout; }
			set {
				timeout = value;
				maxExecutionTime = timeout - TimeSpan.FromMilliseconds(50);
			}
		}

		internal bool WasMaxLockDurationExceeded => (DateTime.UtcNow - creationTime) > maxExecutionTime;

		public void Dispose() {
			// A second Dispose returns here, so the provider is never exited twice for one helper.
			if (isDisposed) {
				return;
			}

			isDisposed = true;

			if (logger.IsWarnEnabled) {
				TimeSpan holdDuration = DateTime.UtcNow - creationTime;
				if (holdDuration > maxExecutionTime) {
					SlimLockMonitor.LockDurationExceeded(this, holdDuration);
				}
			}

			if (wasUpgradedToWriteLock) {
				Provider.Exit(SlimLockState.Write);
			}
			Provider.Exit(initialState);
			SlimLockMonitor.Monitor.LockLeft(this);
			GC.SuppressFinalize(this);
		}

		internal void EnterWriteLock() {
			// Only a successful upgrade is recorded, because Dispose exits the write state only
			// when this flag is set.
			if (Provider.Enter(SlimLockState.Write, timeout) == SlimLockState.Write) {
				this.wasUpgradedToWriteLock = true;
			}
		}

		public sealed override string ToString() => SlimLockMonitor.GetStateString(Provider, wasUpgradedToWriteLock ? SlimLockState.Write : initialState);

		internal static ISlimLockProvider CreateDefaultLockProvider(object name) {
			Check.Argument(name, nameof(name));
			return new DefaultLockProvider(name);
		}

		internal static SlimLockHelper Create(ISlimLockProvider provider, SlimLockState initialState) {
			try {
				return new SlimLockHelper(provider, provider.Enter(initialState, timeout));
			}
			catch (System.Threading.SynchronizationLockException error) {
				SlimLockMonitor.Monitor.LockTimeoutOccured(provider, error);
				throw;
			}
		}
	}
}
