using System.Net.Mail;
using System.Text;

namespace Jaltalia.Mail;

public sealed partial class SmtpMailer
{
    /// <summary>
    /// Builds the message from the mailer's fields and hands it to the SMTP client; a failure on
    /// every host throws with the collected errors.
    /// </summary>
    public override void Send()
    {
        using var message = new MailMessage { Subject = PrefixWithEnvironmentName(Subject), Body = Body };
        if (!string.IsNullOrEmpty(From))
            message.From = new MailAddress(From);

        AddAddresses(message.To, To);
        AddAddresses(message.CC, Cc);
        AddAddresses(message.Bcc, Bcc);
        AddAddresses(message.ReplyToList, ReplyTo);
        CreateAttachmentsAndHeaders(message);

        var errors = new StringBuilder();
        if (!smtpClient.TrySend(message, errors))
            throw new SmtpException(string.Format(LogMessages.SendException, errors.ToString().Trim()));

        logger.InfoFormat(LogMessages.MailSent, message.Subject);
    }

    private static void AddAddresses(MailAddressCollection addresses, string? recipients)
    {
        if (string.IsNullOrEmpty(recipients))
            return;

        foreach (var recipient in recipients!.Split(splitCharacters, StringSplitOptions.RemoveEmptyEntries))
            addresses.Add(recipient.Trim());
    }
}
