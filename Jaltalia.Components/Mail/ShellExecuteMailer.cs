using Jaltalia.Diagnostics;

namespace Jaltalia.Mail;

/// <summary>
/// Create mails using the default mail client.
/// </summary>
public sealed partial class ShellExecuteMailer : MailerBase
{
    /// <summary>
    /// One logger shared by all instances of this mailer.
    /// </summary>
    static readonly JaltaliaLog logger = new(typeof(ShellExecuteMailer));

    /// <summary>
    /// Create instance.
    /// </summary>
    public ShellExecuteMailer()
    { }
}
