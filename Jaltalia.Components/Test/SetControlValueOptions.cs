namespace Jaltalia.Test
{
    using System;

    /// <summary>
    /// Options for <c>SetControlValue</c>, e.g. automatic input validation.
    /// </summary>
    [Flags]
    public enum SetControlValueOptions
    {
        None = 0,
        PressEnter = 1,
        IgnoreReadOnly = 2,
        IgnoreModal = 4,
        AllowPartialMatch = 8,
        ShouldWait = 0x10,
        /// <summary>
        /// Default equals 17 (1 | 16), so it is not the zero value None.
        /// </summary>
        Default = PressEnter | ShouldWait
    }
}
