namespace Jaltalia.Office.Automation.Outlook.Internal
{
    /// <summary>
    /// Defines possible user decision on how to handle modifications of Outlook email inspectors.
    /// </summary>
    internal enum DiscardEmailDecision
    {
        /// <summary>
        /// Discard is zero, so it is the value of an unassigned decision.
        /// </summary>
        Discard,
        Cancel
    }
}
