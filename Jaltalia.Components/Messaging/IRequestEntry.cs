/*
 * A queued request exposing its fetch state and the IDequeueHelper for it.
 */
namespace Jaltalia.Messaging
{
    public interface IRequestEntry
    {
        GetNextRequestState State { get; }

        IDequeueHelper Helper { get; }
    }
}
