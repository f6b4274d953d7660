/*
 * Result codes for getting the next request; ExitLoop and Busy are negative.
 */
namespace Jaltalia.Messaging
{
    public enum GetNextRequestState
    {
        ExitLoop = -2,
        Busy = -1,
        NoEntryFound = 0,
        EntryFound = 1,
    }
}
