using Jaltalia.Diagnostics;
using Jaltalia.Internal;
using Jaltalia.Security;

namespace Jaltalia.Locking.Internal;

public abstract partial class ClientLockManagerBase
{
    /// <summary>
    /// Keeps the locks of the tracked owners alive: the shortest lock timeout used so far decides how
    /// often they are refreshed (twice per timeout).
    /// </summary>
    private void AdjustLockTimeout(TimeSpan lockTimeout)
    {
        if (lockTimeout >= minimumLockTimeout)
            return;

        if (minimumLockTimeout != TimeSpan.MaxValue)
            PoolBoy.Unsubscribe(RefreshLocks, GetRefreshInterval(minimumLockTimeout));

        minimumLockTimeout = lockTimeout;
        PoolBoy.Subscribe(RefreshLocks, GetRefreshInterval(lockTimeout));
    }

    private static TimeSpan GetRefreshInterval(TimeSpan lockTimeout)
        => TimeSpan.FromTicks(Math.Max(lockTimeout.Ticks / 2, PoolBoy.MinInterval.Ticks));

    private void RefreshLocks()
    {
        foreach (var lockOwner in lockOwners.ToList())
        {
            using var logger = GetLogger(LockManagerMethod.RefreshLocks, lockOwner, minimumLockTimeout);
            connection.Invoke(
                server => server.RefreshLocks(PermissionContext.UserPrincipalNameWithHost, EnvironmentHelper.ApplicationName, lockOwner.SessionId, minimumLockTimeout), logger);
        }
    }
}
