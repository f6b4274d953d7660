/*
 * Refreshes cached rows for controllers. It keeps one subquery per table cache, runs them all in
 * one execution, and then writes the results under write locks. Lock information is fetched once
 * per query and reused. There are three Execute overloads. The single-controller form uses that
 * controller's own lock request. The list form builds a default request, and passes a one-element
 * list to the single form. The third form takes lock infos that are already known, skips garbage
 * controllers, and adds references with the flag set to true.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using Jaltalia.Data.Interfaces;
    using Jaltalia.Diagnostics;
    using Jaltalia.Locking;

    internal sealed class RefreshQuery : MultiTableQueryBase<IRefreshSubquery>, IRefreshQuery
    {
        private static readonly JaltaliaLog logger = new JaltaliaLog(typeof(RefreshQuery));
        /// <summary>
        /// This is null when the query comes from the private constructor. ListLocks then builds a
        /// request from DataCache.AccessedDatabaseNames.
        /// </summary>
        private readonly ListLocksRequest listLocksRequest;

        /// <summary>
        /// This is fetched at most once, unless it is supplied up front by the third Execute
        /// overload.
        /// </summary>
        private ICollection<LockInfo> lockInfos;

        private RefreshQuery()
            : this(null)
        {
        }

        internal RefreshQuery(ListLocksRequest listLocksRequest) => this.listLocksRequest = listLocksRequest;

        /// <summary>
        /// References are added only when the controller was new to this query, so a controller
        /// that is already present is not expanded again.
        /// </summary>
        private void AddWithReferences(IContextAwareController controller)
        {
            if (this.Add(controller))
            {
                controller.AddReferencesForRefresh(this, false);
            }
        }

        private Dictionary<LockKey, LockInfo> ListLocks()
        {
            if (this.lockInfos is null)
            {
                this.lockInfos = DataCache.ListLocks(this.listLocksRequest ?? new ListLocksRequest(DataCache.AccessedDatabaseNames));
            }

            // A new dictionary is built on each call. It throws ArgumentException on a duplicate
            // lock key.
            return this.lockInfos.ToDictionary(info => info.Key);
        }

        internal void Execute() => DataCache.ExecuteQuery(this).StoreQueryResult();

        internal static RefreshQuery Execute(IContextAwareController controller)
        {
            if (controller is null)
            {
                return null;
            }

            var query = new RefreshQuery(controller.CreateLockRequest());

            query.AddWithReferences(controller);
            query.Execute();

            return query;
        }

        internal static void Execute(List<IContextAwareController> controllers)
        {
            // A null or empty list does nothing. A single controller goes through the
            // single-controller overload, so its own lock request is used.
            if (controllers is null || controllers.Count == 0)
            {
                return;
            }
            else if (controllers.Count == 1)
            {
                Execute(controllers[0]);

                return;
            }

            var query = new RefreshQuery();

            foreach (var controller in controllers)
            {
                query.AddWithReferences(controller);
            }

            query.Execute();
        }

        internal static RefreshQuery Execute(
            IEnumerable<IContextAwareController> controllers,
            ICollection<LockInfo> lockInfos)
        {
            // Setting lockInfos here means ListLocks never calls DataCache for this query.
            var query = new RefreshQuery { lockInfos = lockInfos };

            // Where short-circuits, so garbage controllers are never added. ToList makes every Add
            // run before any references are added. With controllers A and B, both are added first,
            // and only then are references added for A and B.
            controllers.Where(controller => !controller.IsGarbage && query.Add(controller))
                .ToList()
                .ForEach(controller => controller.AddReferencesForRefresh(query, true));

            query.Execute();

            return query;
        }

        public sealed override void StoreQueryResult()
        {
            // The lock list is read before any write lock is taken.
            var lockInfos = this.ListLocks();

            // Each lock provider's subqueries form a group, so every group is stored under its own
            // provider's lock.
            foreach (var queryGroup in this.GroupBy(query => query.TableCache.LockProvider))
            {
                // Chunks hold at most 100 subqueries, each under a separate write lock. For
                // example, 250 subqueries become chunks of 100, 100 and 50, with a yield between
                // them.
                foreach (var chunk in queryGroup.GetChunks(100))
                {
                    // Only lock as briefly as the table cache requires, but for as
                    // long as we need to ensure each query is using the right exclusion
                    // parameters for the current refresh.
                    bool timeoutUsed;

                    using (var @lock = queryGroup.Key.Lock(SlimLockState.Write))
                    {
                        foreach (var query in chunk)
                        {
                            query.StoreQueryResult(lockInfos);
                        }

                        // This is read inside the using block, while the lock object has not yet
                        // been disposed.
                        timeoutUsed = @lock.WasMaxLockDurationExceeded;
                    }

                    if (timeoutUsed)
                    {
                        // Only subqueries that implement IObjectQueryDebug show up in the warning.
                        logger.WarnFormat(
                            "RefreshQuery.StoreQueryResult - Timeout exceeded: {0}",
                            chunk.OfType<IObjectQueryDebug>()
                                .ToString(
                                    query => query.QueryParameters.ToString(", "),
                                    "; "));
                    }

                    // Yielding between chunks lets other threads run before the next lock is
                    // taken.
                    Thread.Yield();
                }
            }
        }

        /// <summary>
        /// Creates at most one subquery per table cache. The return value is the subquery's answer
        /// on whether it accepted the controller.
        /// </summary>
        public bool Add(IContextAwareController controller)
        {
            if (!this.TryGetItem(controller.TableCache, out var cache))
            {
                this.Add(cache = controller.TableCache.CreateRefreshQuery());
            }

            return cache.Add(controller);
        }
    }
}
