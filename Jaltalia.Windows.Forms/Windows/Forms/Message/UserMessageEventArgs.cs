/*
 * Carries the UserMessage that a DoubleClicked handler receives; only code inside this assembly
 * can create it.
 */
using System;

namespace Jaltalia.Windows.Forms.Message;

public sealed class UserMessageEventArgs : EventArgs
{
    public UserMessage UserMessage { get; }

    internal UserMessageEventArgs(UserMessage userMessage)
    {
        UserMessage = userMessage;
    }
}
