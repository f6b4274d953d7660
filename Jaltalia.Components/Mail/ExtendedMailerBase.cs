using Jaltalia.Annotations;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;

namespace Jaltalia.Mail;

#pragma warning disable CA1063 // Implement IDisposable Correctly
/// <summary>
/// Base class for mailers which allow sending attachments and support multiple receivers in one set of fields.
/// </summary>
public abstract class ExtendedMailerBase : MailerBase, IExtendedMailer, IDisposable
{
    /// <summary>
    /// Cc (Carbon copy) only.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Cc")]
    public string Cc { get; set; }

    /// <summary>
    /// Bcc (Blind carbon copy) only.
    /// </summary>
    public string Bcc { get; set; }

    /// <summary>
    /// Reply to.
    /// </summary>
    public string ReplyTo { get; set; }

    /// <summary>
    /// List of attachments specified as file names.
    /// </summary>
    public ICollection<string> AttachmentFilenames => attachmentFilenames;

    /// <summary>
    /// Owned by the mailer; callers fill it through AttachmentFilenames, and only the file names
    /// are stored, so the files must still exist when the mail is sent.
    /// </summary>
    readonly List<string> attachmentFilenames = [];

    /// <summary>
    /// First attachment file name, if any.
    /// </summary>
    public string FirstAttachmentFilename
    {
        get => attachmentFilenames.FirstOrDefault();
        set
        {
            if (attachmentFilenames.Count > 0)
                attachmentFilenames[0] = value;
            else
                attachmentFilenames.Add(value);
        }
    }

    /// <summary>
    /// From.
    /// </summary>
    public string From { get; set; } = string.Empty;

    /// <inheritdoc/>
    protected ExtendedMailerBase()
    { }

    /// <inheritdoc cref="Dispose()"/>
    [MayOmitBaseMethodCall]
    protected virtual void Dispose(bool disposing) {}

    /// <inheritdoc/>
    public void Dispose()
    {
        // The base class holds no resources; Dispose(bool) exists for subclasses such as
        // SmtpMailer to release theirs.
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
#pragma warning restore CA1063 // Implement IDisposable Correctly
