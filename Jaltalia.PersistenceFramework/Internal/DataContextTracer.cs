/*
 * Keeps a short-lived record of lock strings from disposed contexts, so later code can tell
 * whether a lock string belonged to a context that was disposed in the last 30 seconds.
 */
using System;
using System.Linq;
using System.Collections.Concurrent;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal static class DataContextTracer
    {
        private static readonly TimeSpan cacheTime = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan garbageCycle = TimeSpan.FromSeconds(1);

        private static DateTime utcNextGarbage = DateTime.UtcNow;
        private static readonly ConcurrentDictionary<string, DateTime> destroyedContexts = new(4, 17); // 17 is a prime number

        internal static void ContextDisposed(DataContext context)
        {
            string lockString = context.GetLockString(false);
            DateTime utcNow = DateTime.UtcNow;
            if (!string.IsNullOrEmpty(lockString))
            {
                DateTime utcExpirationTime = utcNow + cacheTime;
                // Disposing a context with the same lock string again pushes its expiry out to 30
                // s from now.
                _ = destroyedContexts.AddOrUpdate(lockString, utcExpirationTime, (existing, oldExpiration) => utcExpirationTime);
            }

            ClearExpiredEntries(utcNow);
        }

        internal static bool WasContextDisposed(string? lockString)
        {
            if (string.IsNullOrEmpty(lockString))
            {
                return false;
            }

            DateTime utcNow = DateTime.UtcNow;
            ClearExpiredEntries(utcNow);

            // The expiry is checked again because the sweep runs at most once per second and may
            // leave stale entries.
            return destroyedContexts.TryGetValue(lockString, out DateTime utcExpirationTime) && utcExpirationTime >= utcNow;
        }

        /// <summary>
        /// Sweeps at most once per garbageCycle and removes every entry whose expiry is already
        /// past.
        /// </summary>
        private static void ClearExpiredEntries(DateTime utcNow)
        {
            if (utcNextGarbage > utcNow)
            {
                return;
            }

            destroyedContexts.Where(entry => entry.Value < utcNow).Select(entry => entry.Key).ToList().ForEach(key => destroyedContexts.TryRemove(key, out DateTime _));
            utcNextGarbage = utcNow + garbageCycle;
        }
    }
}
