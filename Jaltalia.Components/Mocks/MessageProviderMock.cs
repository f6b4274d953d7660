using Jaltalia.Message;
using System;
using System.Drawing;

namespace Jaltalia.Mocks
{
    /// <summary>
    /// Provides a mock for the <see cref="DefaultResultMessageProvider"/>.
    /// </summary>
    public sealed class MessageProviderMock : DefaultResultMessageProvider
    {
        /// <summary>
        /// Gets the last text that was passed.
        /// </summary>
        public string? LastText { get; private set; }

        /// <summary>
        /// Gets the last caption that was passed.
        /// </summary>
        public string? LastCaption { get; private set; }

        /// <summary>
        /// Gets or sets whether this instance was used.
        /// </summary>
        public bool WasUsed { get; set; }

        /// <summary>
        /// Gets or sets the next <see cref="JaltaliaDialogResult"/> to return.
        /// </summary>
        public static JaltaliaDialogResult? NextDialogResult { get; set; }

        /// <summary>
        /// Gets or sets the next decision to return.
        /// </summary>
        public static object? NextDecision { get; set; }

        /// <summary>
        /// Records the message and returns the next dialog result if one is set.
        /// </summary>
        public override JaltaliaDialogResult Show(string text, string caption, JaltaliaMessageButtons buttons, JaltaliaMessageIcon icon, JaltaliaMessageDefaultButton defaultButton, Icon? specialIcon)
        {
            // The text and caption are recorded before the result is chosen, so they are also set
            // when the base provider handles the call.
            LastText = text;
            LastCaption = caption;
            WasUsed = true;

            // NextDialogResult is static and shared by every instance. It is used for one call and
            // cleared, so the following call falls through to the base.
            if (NextDialogResult.HasValue)
            {
                JaltaliaDialogResult result = NextDialogResult.Value;
                NextDialogResult = null;
                return result;
            }

            return base.Show(text, caption, buttons, icon, defaultButton, specialIcon);
        }

        /// <summary>
        /// Lets prompt a decision to the message provider.
        /// </summary>
        public override TDecision Show<TDecision>(string text, string caption, JaltaliaMessageIcon icon, TDecision defaultDecision, bool centerScreen, IntPtr? owner, Icon? specialIcon)
        {
            LastText = text;
            LastCaption = caption;
            WasUsed = true;

            // A stored decision is used only if it is a TDecision. A value of another type stays
            // set, and the base prompts instead.
            if (NextDecision is TDecision decision)
            {
                NextDecision = null;
                return decision;
            }

            return base.Show(text, caption, icon, defaultDecision, centerScreen, owner, specialIcon);
        }
    }
}
