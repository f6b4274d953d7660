/*
 * Checks a domain, user name and password together and answers only true or false.
 */
namespace Jaltalia.Data.Internal;

public interface IJaltaliaAuthentication
{
	bool IsLogonValid( string domain, string userName, string password );
}
