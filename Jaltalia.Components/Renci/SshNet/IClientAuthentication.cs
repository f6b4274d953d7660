/*
 * Runs client authentication for a session using the given internal connection settings.
 */
namespace Renci.SshNet
{
    internal interface IClientAuthentication
    {
        void Authenticate(IConnectionInfoInternal connectionInfo, ISession session);
    }
}
