using System.Net.Mail;
using System.Text;
using Jaltalia.Configuration;

namespace Jaltalia.Mail.Internal;

internal sealed partial class JaltaliaSmtpClient
{
    /// <summary>
    /// Tries each configured host in turn until one accepts the message; the errors of the hosts
    /// that failed are appended to <paramref name="errors"/>.
    /// </summary>
    public bool TrySend(MailMessage message, StringBuilder errors)
    {
        EnsureConfigured();

        var candidates = hosts.IsNullOrEmpty() ? new List<string?> { Host } : hosts!.Cast<string?>().ToList();
        foreach (var host in candidates)
        {
            if (string.IsNullOrEmpty(host))
                continue;

            Host = host;
            DeliveryMethod = SmtpDeliveryMethod.Network;
            try
            {
                Send(message);
                logger.InfoFormat(LogMessages.MailSent, message.Subject);
                return true;
            }
            catch (Exception exception) when (exception is SmtpException or InvalidOperationException)
            {
                logger.WarnFormat(LogMessages.NonFatalException, exception.Message);
                errors.AppendLine(string.Format(LogMessages.SendExceptionWithDetails, host, exception.Message));
            }
        }

        if (errors.Length == 0)
            errors.AppendLine(string.Format(LogMessages.SendException, ComponentErrors.SmtpServerMissing));

        return false;
    }

    /// <summary>
    /// Takes the mail hosts of the client configuration section; the first is the active host.
    /// </summary>
    private void ApplyConfigFileConfiguration()
    {
        if (!JaltaliaClientConfigurationSection.IsAvailable)
            return;

        hosts = JaltaliaClientConfigurationSection.Settings.AdditionalMailHosts
            .Cast<MailConfigurationElement>().Select(element => element.Host).ToList();
        if (hosts.Count > 0)
        {
            Host = hosts[0];
            DeliveryMethod = SmtpDeliveryMethod.Network;
        }
    }
}
