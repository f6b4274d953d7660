/*
 * Supplies a sequence of SMTP server names with a single user name and password.
 */
using System.Collections.Generic;

namespace Jaltalia.Mail;

public interface ISmtpServerConfiguration
{
	IEnumerable<string> Servers { get; }
	string UserName { get; }
	string Password { get; }
}
