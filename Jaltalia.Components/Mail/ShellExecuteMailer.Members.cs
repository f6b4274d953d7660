namespace Jaltalia.Mail;

public sealed partial class ShellExecuteMailer
{
    /// <summary>
    /// Opens a mailto: link, so the user's default mail program shows the mail for sending.
    /// </summary>
    public override void Send()
    {
        var subject = PrefixWithEnvironmentName(Subject);
        var url = "mailto:" + Uri.EscapeUriString(To ?? string.Empty)
            + "?subject=" + Uri.EscapeDataString(subject ?? string.Empty)
            + "&body=" + Uri.EscapeDataString(Body ?? string.Empty);

        Diagnostics.ShellHelper.ShowUrl(url);
        logger.InfoFormat(LogMessages.ShellExecuteMailCreated, subject);
    }
}
