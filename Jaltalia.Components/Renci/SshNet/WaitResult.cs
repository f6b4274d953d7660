namespace Renci.SshNet;

/// <summary>
/// Values start at 1, so the default value 0 matches no member and marks a result that was never
/// set.
/// </summary>
internal enum WaitResult
{
    /// <summary>
    /// The condition is met, and the spefified number of <see cref="Connection.ServiceAccepted"/> messages have been received.
    /// </summary>
    Success = 1,
    /// <summary>
    /// The wait handle expired while waiting for the condition to be met.
    /// </summary>
    TimedOut,
    /// <summary>
    /// Session in disconnecting or disconnected state.
    /// </summary>
    Disconnected,
    /// <summary>
    /// Service request failed, or no specified number of <see cref="Connection.ServiceAccepted"/> messages could be received.
    /// </summary>
    Failed,
}
