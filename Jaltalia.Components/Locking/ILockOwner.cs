/*
 * Identifies a lock holder by its session id.
 */
namespace Jaltalia.Locking
{
    public interface ILockOwner
    {
        string SessionId { get; }
    }
}
