/*
 * Names the four lock manager operations: list, refresh, release and try to acquire locks.
 */
namespace Jaltalia.Locking.Internal;

internal enum LockManagerMethod
{
	ListLocks,
	RefreshLocks,
	ReleaseLocks,
	TryAcquireLocks
}
