using System.Threading;

namespace Jaltalia.PersistenceFramework.Internal
{
    /// <summary>
    /// Enters a monitor lock, waiting at most the cache lock timeout.
    /// </summary>
    internal static class LockByIDTimeout
    {
        internal static bool TryEnter(object syncRoot) => Monitor.TryEnter(syncRoot, SlimLockHelper.Timeout);
    }
}
