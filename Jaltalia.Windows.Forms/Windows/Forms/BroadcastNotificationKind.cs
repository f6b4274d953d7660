namespace Jaltalia.Windows.Forms
{
    /// <summary>
    /// Defines the kinds of broadcast notifications.
    /// </summary>
    public enum BroadcastNotificationKind
    {
        /// <summary>
        /// Explicit numbers; keep them fixed wherever these values are stored or compared.
        /// </summary>
        Changing = 0,
        Changed = 1,
        Final = 2,
        State = 3,
        Saved = 4,
        Deleting = 5
    }
}
