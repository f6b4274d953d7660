/*
 * Exposes one shared instance of the client lock manager, and the private constructor allows no
 * other instances.
 */
using Jaltalia.Locking.Internal;

namespace Jaltalia.Locking
{
    public sealed class ClientLockManager : ClientLockManagerBase
    {
        public static ClientLockManager Instance { get; } = new ClientLockManager();

        private ClientLockManager()
        {
        }
    }
}
