/*
 * Lock modes used by the slim lock provider: none, read, upgradeable or write.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
    internal enum SlimLockState
    {
        None,
        Read,
        Upgradeable,
        Write
    }
}
