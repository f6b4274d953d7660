using Jaltalia.ComponentModel;
using Jaltalia.Mail.Internal;
using Jaltalia.Office.Automation.Internal;
using Jaltalia.Office.Automation.Outlook;
using Jaltalia.Security.Internal;

namespace Jaltalia.Mail;

/// <summary>
/// Create mails using the Microsoft Outlook mail client.
/// </summary>
public sealed class OutlookMailer : ExtendedMailerBase
{
    /// <summary>
    /// Shared by all OutlookMailer instances, so a test client installed through Initialize affects
    /// every mailer in the process.
    /// </summary>
    static IOutlookMailClient mailClient = new OutlookMailClient();

    /// <summary>
    /// If <c>true</c>, the created mail is shown on the screen.
    /// </summary>
    public bool ShowMail { get; set; } = true;

    /// <summary>
    /// Create instance.
    /// </summary>
    /// <exception cref="InvalidOperationException">The current user is an administrator while limited user account mode is enabled.</exception>
    public OutlookMailer()
    {
        // Creating the mailer is refused when an administrator runs with limited user accounts
        // enabled, so the failure shows before any mail is built.
        if (Impersonation.IsCurrentUserAdmin() && Impersonation.IsLimitedUserAccountEnabled())
        {
            throw new InvalidOperationException(ComponentErrors.OutlookMailMustNotBeSentAsAdmin);
        }
    }

    /// <summary>
    /// Initialize a <see cref="IOutlookMailClient">mail client</see> for unit testing purposees.
    /// </summary>
    /// <param name="client">Test implementation.</param>
    /// <returns>Previous instance.</returns>
    public static IOutlookMailClient Initialize(IOutlookMailClient client)
    {
        if (client == null)
        {
            throw new ArgumentNullException(nameof(client));
        }

        // The previous client is returned so a caller can restore it; OutlookMailClientMock does
        // this in Dispose.
        var old = mailClient;
        mailClient = client;
        return old;
    }

    /// <summary>
    /// If <c>true</c>, the mail is shown modal.
    /// </summary>
    public bool ShowModal { get; set; }

    /// <summary>
    /// If <c>true</c>, the body is HTML.
    /// </summary>
    public bool IsBodyHtml { get; set; }

    /// <summary>
    /// The attachments, as file names.
    /// </summary>
    public ICollection<string> Attachments => AttachmentFilenames;

    /// <summary>
    /// If <c>true</c>, Outlook's default account is used instead of enforcing the first account.
    /// </summary>
    public bool UseOutlookDefaultValues { get; set; }

    /// <inheritdoc/>
    public override void Send()
    {
        mailClient.Send(this);
    }

    /// <summary>
    /// Actually send the mail asynchroneously, since Outlook as COM server can be long-running.
    /// </summary>
    /// <returns>Outcome of the operation.</returns>
    public Task<SendMailResult> SendAsync()
    {
        // Delegates to the shared client, so tests with a mock client receive its result without
        // starting Outlook.
        return mailClient.SendAsync(this);
    }

    /// <summary>
    /// If <c>true</c>, Microsoft Outlook is installed.
    /// </summary>
    public static bool IsOutlookAvailable => OfficeApplication<OutlookApplication>.IsAvailable;
}
