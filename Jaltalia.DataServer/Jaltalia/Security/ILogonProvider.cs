/*
 * Contract for checking a user name and password against a configured logon domain.
 */
using Jaltalia.Configuration.DataAccessServer;

namespace Jaltalia.Security
{
    interface ILogonProvider
    {
        void Initialize(LogonDomainConfigurationElement config);

        bool IsLogonValid(string userName, string password);
    }
}
