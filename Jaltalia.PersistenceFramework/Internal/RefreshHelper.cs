/*
 * Queues aggregate roots for refresh and runs those refreshes on the PoolBoy schedule. Callers add
 * controllers to a pending set under syncRoot. Each ExecuteRefresh swaps that set out, reads the
 * current locks once and passes the items to RefreshQuery in batches, with a thread-local flag
 * marking the running thread. Disabling the helper runs the pending refreshes once and then
 * empties the queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jaltalia.Internal;
using Jaltalia.Locking;
using System.Threading;

namespace Jaltalia.PersistenceFramework.Internal {
	/// <summary>
	/// Manages the automatic refreshes that occur via the PoolBoy.
	/// </summary>
	internal static class RefreshHelper {
		private const int maxItemsPerRefreshQuery = 512;
		private static readonly ThreadLocal<bool> isPoolBoyRefresh = new ThreadLocal<bool>();
		private static readonly object syncRoot = new object();
		private static HashSet<IContextAwareController> aggregateRootsToRefresh = new HashSet<IContextAwareController>();
		/// <summary>
		/// The initializer subscribes to PoolBoy once, when the static fields are initialized, so
		/// the scheduled refresh is wired up from the start.
		/// </summary>
		private static bool isEnabled = SubscribeToPoolBoy();

		private static bool SubscribeToPoolBoy() {
			PoolBoy.Subscribe(() => ExecuteRefresh(false), PoolBoy.MinInterval);
			return true;
		}

		internal static bool IsEnabled {
			get { return isEnabled; }
			set {
				if (isEnabled != value) {
					// Only switching to false does work: pending refreshes are forced through
					// before the queue is cleared.
					if (!(isEnabled = value)) {
						ClearPendingRefreshes();
					}
				}
			}
		}

		internal static bool IsPoolBoyRefresh {
			get { return isPoolBoyRefresh.Value; }
			private set { isPoolBoyRefresh.Value = value; }
		}

		/// <summary>
		/// Only used by unit tests.
		/// </summary>
		internal static int PendingRefreshesCount {
			get {
				lock (syncRoot) {
					return aggregateRootsToRefresh.Count;
				}
			}
		}

		internal static void Clear() {
			lock (syncRoot) {
				Interlocked.Exchange(ref aggregateRootsToRefresh, new HashSet<IContextAwareController>());
			}
		}

		internal static void ClearPendingRefreshes() {
			DataCache.CollectGarbage();
			PoolBoy.ExecuteCleanup(true);
			ExecuteRefresh(true);
			Clear();
		}

		internal static int RegisterForNextRefresh(IEnumerable<IContextAwareController> controllers) {
			if (controllers is null) {
				return 0;
			}
			lock (syncRoot) {
				int count = aggregateRootsToRefresh.Count;
				aggregateRootsToRefresh.Add(controllers);
				// Returns how much the pending set grew, so controllers already queued are not
				// counted.
				return aggregateRootsToRefresh.Count - count;
			}
		}

		internal static void ExecuteRefresh(bool force) {
			if (!isEnabled && !force) {
				return;
			}

			IsPoolBoyRefresh = true;
			try {
				HashSet<IContextAwareController> batchToRefresh = new HashSet<IContextAwareController>();
				lock (syncRoot) {
					// Swap references to avoid modifications after enumerations are done.
					batchToRefresh = Interlocked.Exchange(ref aggregateRootsToRefresh, batchToRefresh);
				}
				if (batchToRefresh.Count == 0) {
					return;
				}
				// Example: 1200 pending items run as 512, then 512, then the remaining 176, which
				// leave through the break.
				bool isMultipleBatches = batchToRefresh.Count > maxItemsPerRefreshQuery;
				ICollection<LockInfo> allLocks = DataCache.ListLocks(new ListLocksRequest(DataCache.AccessedDatabaseNames));
				while (batchToRefresh.Count > 0) {
					IEnumerable<IContextAwareController> batch = isMultipleBatches
						? batchToRefresh.Take(maxItemsPerRefreshQuery)
						: batchToRefresh;
					RefreshQuery.Execute(batch, allLocks);

					if (!isMultipleBatches) {
						break;
					}
					// ToList materializes the lazy Take before the same set is modified.
					batchToRefresh.ExceptWith(batch.ToList());
					isMultipleBatches = batchToRefresh.Count > maxItemsPerRefreshQuery;
				}
			}
			finally {
				// The flag is reset even when a query throws. The garbage collection below runs
				// only when the method completes normally with work done.
				IsPoolBoyRefresh = false;
			}
			DataCache.CollectGarbage();
		}
	}
}
