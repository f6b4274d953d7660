/*
 * Records each mail handed over by an OutlookMailer as a MailMessageDto in Mails instead of
 * talking to Outlook. Both send paths go through SendCore, which copies the address fields,
 * subject and body and reads every attachment file into memory. The asynchronous path also
 * serializes that copy to UTF-8 bytes for its result.
 */
using Jaltalia.ComponentModel;
using Jaltalia.Mail.Internal;
using Jaltalia.Test;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;

namespace Jaltalia.Mail.Mocks;

using Serialization;

/// <summary>
/// Generic Outlook mail client for unit testing. Turns the mail into a <see cref="MailMessageDto"/>.
/// </summary>
[SuppressMessage("Design", "CA1063:Implement IDisposable Correctly")]
public abstract class OutlookMailClientMockBase : IOutlookMailClient
{
    /// <summary>
    /// List of mails written.
    /// </summary>
    public IList<MailMessageDto> Mails { get; } = new List<MailMessageDto>();

    /// <inheritdoc/>
    public virtual void Dispose()
    {
        GC.SuppressFinalize(this);
    }

    void IOutlookMailClient.Send(OutlookMailer mail)
    {
        SendCore(mail);
    }

    MailMessageDto SendCore(OutlookMailer mail)
    {
        if (mail == null)
        {
            throw new ArgumentNullException(nameof(mail));
        }

        var copy = new MailMessageDto
        {
            Bcc = mail.Bcc,
            Body = mail.Body,
            Cc = mail.Cc,
            From = mail.From,
            ReplyTo = mail.ReplyTo,
            Subject = mail.Subject,
            To = mail.To,
        };

        foreach (var filename in mail.AttachmentFilenames)
        {
            // Reads the file at send time, so it must still exist when the mail is sent.
            copy.Attachments.Add(filename, File.ReadAllBytes(filename));
        }

        Mails.Add(copy);

        return copy;
    }

    Task<SendMailResult> IOutlookMailClient.SendAsync(OutlookMailer mail)
    {
        if (mail == null)
        {
            throw new System.ArgumentNullException(nameof(mail));
        }

        var copy = SendCore(mail);

        SendMailResult result = new(true, mail.Subject, System.Text.Encoding.UTF8.GetBytes(StringConvert.ToString(copy)));

        // Returns an already completed task, because all the work, including the file reads, has
        // already run synchronously.
        return Task.FromResult(result);
    }
}
