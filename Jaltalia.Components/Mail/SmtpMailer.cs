using Jaltalia.Diagnostics;
using Jaltalia.Mail.Internal;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Net.Mail;

namespace Jaltalia.Mail;

/// <summary>
/// Create mails using the Jaltalia SMTP client.
/// </summary>
public sealed partial class SmtpMailer : ExtendedMailerBase
{
    static readonly JaltaliaLog logger = new(typeof(SmtpMailer));
    /// <summary>
    /// Recipient lists are split on semicolons.
    /// </summary>
    static readonly char[] splitCharacters = new char[] { ';' };
    /// <summary>
    /// Replaceable through Initialize for tests; Cleanup restores this default.
    /// </summary>
    static Func<ISmtpClient> factory = () => new JaltaliaSmtpClient();

    /// <summary>
    /// The factory is read when the object is constructed, so a factory replaced afterwards does
    /// not affect mailers that already exist.
    /// </summary>
    readonly ISmtpClient smtpClient = factory();

    /// <summary>
    /// Additional headers to be be sent as-is.
    /// </summary>
    public NameValueCollection AdditionalHeaders { get; } = new NameValueCollection();

    /// <summary>
    /// Attachments determined as stream plus an assiciated file name.
    /// </summary>
    public IDictionary<string, Stream> Attachments { get; } = new Dictionary<string, Stream>();

    /// <summary>
    /// AlternateViewCollection has no public constructor, so it is created through reflection with
    /// non-public access; Lazy defers it until first use.
    /// </summary>
    readonly Lazy<AlternateViewCollection> alternateViews = new(() => (AlternateViewCollection) System.Activator.CreateInstance(typeof(AlternateViewCollection), true));

    /// <summary>
    /// Create instance.
    /// </summary>
    public SmtpMailer()
    { }

    /// <summary>
    /// Override the defaults.
    /// </summary>
    /// <param name="hosts">SMTP server hosts.</param>
    /// <param name="userName">Username.</param>
    /// <param name="password">Password.</param>
    public static void OverrideDefaultConfiguration(IEnumerable<string> hosts, string userName, string password)
    {
        JaltaliaSmtpClient.OverrideDefaultConfiguration(hosts, userName, password);
    }

    /// <summary>
    /// Set a pre-built configuration object for test purposes.
    /// </summary>
    /// <param name="configuration">Configuration.</param>
    public static void OverrideLazyConfiguration(ISmtpServerConfiguration configuration)
    {
        JaltaliaSmtpClient.OverrideLazyConfiguration(configuration);
    }

    /// <summary>
    /// Set another factory for creating <see cref="ISmtpClient">clients</see>.
    /// </summary>
    /// <param name="clientFactory">New factory to use.</param>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static void Initialize(Func<ISmtpClient> clientFactory)
    {
        factory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
    }

    /// <summary>
    /// Cleanup for test purposes.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static void Cleanup()
    {
        factory = () => new JaltaliaSmtpClient();
    }

    /// <summary>
    /// Further alternate view, for example HTML text instead of plain text only.
    /// </summary>
    public AlternateViewCollection AlternateViews => alternateViews.Value;

    /// <summary>
    /// Add an attachment given by its name and content.
    /// </summary>
    /// <param name="name">Attachment file name.</param>
    /// <param name="content">Attachment content.</param>
    public void AddAttachment(string name, byte[] content)
    {
        // Duplicate names throw from Dictionary.Add, so each attachment name must be unique.
        Attachments.Add(name, new MemoryStream(content));
    }

    void CreateAttachmentsAndHeaders(MailMessage message)
    {
        foreach (string name in AttachmentFilenames)
        {
            message.Attachments.Add(new Attachment(name));
        }

        foreach (var pair in Attachments)
        {
            // Streams are rewound before attaching so content that was already read is sent whole;
            // non-seekable streams are sent from their current position.
            if (pair.Value.CanSeek)
            {
                pair.Value.Position = 0;
            }

            message.Attachments.Add(new Attachment(pair.Value, pair.Key));
        }

        if (AdditionalHeaders.Count > 0)
        {
            message.Headers.Add(AdditionalHeaders);
        }

        // The lazy value is checked first so the collection is never created just to find it
        // empty.
        if (alternateViews.IsValueCreated)
        {
            message.AlternateViews.Add(alternateViews.Value);
        }
    }

    /// <inheritdoc/>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // The client comes from the factory, so in tests this closes the mock, whose Close
            // does nothing.
            smtpClient.Close();

            if (alternateViews.IsValueCreated)
            {
                alternateViews.Value.Dispose();
            }
        }

        base.Dispose(disposing);
    }
}
