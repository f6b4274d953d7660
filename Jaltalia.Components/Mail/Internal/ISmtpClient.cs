/*
 * Disposable SMTP client whose TrySend returns success as a bool and receives a StringBuilder for
 * error text.
 */
using System;
using System.Net.Mail;
using System.Text;

namespace Jaltalia.Mail.Internal;

public interface ISmtpClient : IDisposable
{
	bool TrySend( MailMessage message, StringBuilder errors );
	void Close();
}
