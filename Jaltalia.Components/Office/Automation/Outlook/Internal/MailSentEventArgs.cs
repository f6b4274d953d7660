/*
 * Event data that carries the mail item object for a sent-mail notification.
 */
using System;

namespace Jaltalia.Office.Automation.Outlook.Internal;

internal sealed class MailSentEventArgs : EventArgs
{
    internal object MailItem { get; }

    internal MailSentEventArgs(object mailItem) => MailItem = mailItem;
}
