/*
 * Disposable mail message: set sender, recipients, subject, body and attachment file names as
 * properties, then call Send.
 */
using System;
using System.Collections.Generic;

namespace Jaltalia.Mail
{
    public interface IExtendedMailer : IDisposable
    {
        string From { get; set; }
        string ReplyTo { get; set; }
        string To { get; set; }
        string Subject { get; set; }
        string Body { get; set; }
        ICollection<string> AttachmentFilenames { get; }
        string FirstAttachmentFilename { get; set; }
        string Cc { get; set; }
        string Bcc { get; set; }
        void Send();
    }
}
