using System.Diagnostics.CodeAnalysis;
using System.Net.Mail;
using System.Text;

namespace Jaltalia.Mail.Mocks;

using global::Jaltalia.Mail.Internal;

/// <summary>
/// SMTP client mock for logical unit testing.
/// </summary>
[SuppressMessage("Design", "CA1063:Implement IDisposable Correctly")]
public class SmtpClientMock : ISmtpClient
{
    /// <summary>
    /// <c>true</c>, if <see cref="TrySend(MailMessage, StringBuilder)"/> was called at least once.
    /// </summary>
    public bool SendWasCalled { get; internal set; }

    /// <summary>
    /// Last message sent.
    /// </summary>
    public MailMessage LastMessage => Messages.LastOrDefault().Message;

    /// <summary>
    /// Total number of messages sent.
    /// </summary>
    public int MailCount => Messages.Count;

    /// <summary>
    /// List of all sent messages and their attachments.
    /// </summary>
    public IList<(MailMessage Message, IList<Attachment> Attachments, IList<string> AttachmentNames)> Messages { get; } = new List<(MailMessage, IList<Attachment>, IList<string>)>();

    /// <inheritdoc/>
    public SmtpClientMock()
    {
        // Every SmtpMailer created after this uses this mock instance, until Dispose resets the
        // factory.
        SmtpMailer.Initialize(() => this);
    }

    /// <inheritdoc/>
    public virtual bool TrySend(MailMessage message, StringBuilder errors)
    {
        message = JaltaliaAssert.IsNotNull(message);

        SendWasCalled = true;
        // Attachments are deep-copied with their stream position because the original streams may
        // be disposed along with the message.
        var attachmentsCopy = message.Attachments.Select(attachment => new Attachment(new MemoryStream(attachment.ContentStream.ToArray()), attachment.Name)
        {
             ContentStream = { Position = attachment.ContentStream.Position },
        }).ToList();
        var attachmentNames = attachmentsCopy.Select(attachment => attachment.Name).ToList();
        Messages.Add((message, attachmentsCopy, attachmentNames));
        return true;
    }

    /// <inheritdoc/>
    public void Close() {}

    /// <inheritdoc/>
    public void Dispose()
    {
        // Restores the default SMTP client factory for all later mailers, so it must be disposed
        // when the test ends.
        SmtpMailer.Cleanup();
        GC.SuppressFinalize(this);
    }
}
