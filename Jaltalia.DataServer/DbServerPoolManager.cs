/*
 * Keeps one pool per database name in a shared concurrent cache and hands out server wrappers from
 * it. GetServer creates pools lazily, and the first pool added subscribes Cleanup to periodic
 * calls. Cleanup disposes at most one unused server per call. Shutdown unsubscribes, disposes
 * every pool and empties the cache, so a later GetServer subscribes again.
 */
using Jaltalia.Collections.Concurrent;
using Jaltalia.Data.Interfaces;
using Jaltalia.Data.Server.Diagnostics;
using Jaltalia.Diagnostics;
using Jaltalia.Internal;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace Jaltalia.Data.Server
{
    public static class DbServerPoolManager
    {
        private static readonly JaltaliaLog logger = new JaltaliaLog(typeof(DbServerPoolManager));

        private static readonly ICacheDictionary<string, DbServerDatabasePool> databases = new CacheDictionary<string, DbServerDatabasePool>();

        private static readonly JaltaliaPerformanceCounter performanceCounter = JaltaliaPerformanceCounter.Get<PoolPerformance>(PoolPerformance.PoolSize, "all");

        private static int poolBoyActivated;

        public static DbServerWrapper GetServer(string databaseName, string applicationName, bool beginTransaction, string cancellationId)
        {
            if (!databases.TryGetValue(databaseName, out DbServerDatabasePool pool))
            {
                pool = new DbServerDatabasePool(databaseName);
                // Two threads can both miss the lookup for the same name, but only one TryAdd
                // succeeds.
                if (databases.TryAdd(databaseName, pool))
                {
                    // The plain read skips the atomic call once the flag is set, and
                    // CompareExchange lets only one thread subscribe.
                    if (poolBoyActivated == 0 && Interlocked.CompareExchange(ref poolBoyActivated, 1, 0) == 0)
                    {
                        PoolBoy.Subscribe(Cleanup, PoolBoy.MinInterval);
                    }

                    performanceCounter.Increment();
                }
                else
                {
                    // The losing thread disposes its unused pool and takes the one the winner
                    // stored.
                    pool.Dispose();
                    pool = databases[databaseName];
                }
            }

            return pool.GetServer(applicationName, beginTransaction, cancellationId);
        }

        public static bool TryGetActiveServer(string cancellationId, [MaybeNullWhen(false), NotNullWhen(true)] out DbServerEntry entry)
        {
            foreach (DbServerDatabasePool pool in databases.Values)
            {
                // Searches pools in cache order and returns the first entry matching the
                // cancellation id.
                if (pool.TryGetActiveServer(cancellationId, out entry))
                {
                    return true;
                }
            }

            entry = null;
            return false;
        }

        public static DbServerWrapper GetServer(string databaseName, string applicationName)
        {
            return GetServer(databaseName, applicationName, false, null);
        }

        public static void Shutdown()
        {
            PoolBoy.Unsubscribe(Cleanup, PoolBoy.MinInterval);
            // Clearing the flag lets the next newly added pool subscribe Cleanup again.
            poolBoyActivated = 0;

            foreach (DbServerDatabasePool pool in databases.Values)
            {
                pool.Dispose();
            }

            databases.Clear();
        }

        public static void Cleanup()
        {
            IDisposable unusedServer = null;

            foreach (DbServerDatabasePool pool in databases.Values)
            {
                unusedServer = pool.Clean();
                if (unusedServer != null)
                {
                    // Stopping at the first server found means each call disposes at most one.
                    break;
                }
            }

            if (unusedServer != null)
            {
                logger.InfoFormat("disposing {0}", unusedServer);
                // Disposal runs only after the loop over the pools has ended.
                unusedServer.Dispose();
            }
        }
    }
}
