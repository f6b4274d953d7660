/*
 * Lock states for the neutral tenant: none, locked, or locked with create.
 */
namespace Jaltalia.PersistenceFramework.Internal
{	internal enum NeutralTenantLockState
	{	None = 0,
		Locked = 1,
		LockedWithCreate = 2,
	}
}
