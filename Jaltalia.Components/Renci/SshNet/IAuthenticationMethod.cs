/*
 * A named method that authenticates over a session and lists allowed authentications.
 */
namespace Renci.SshNet;

internal interface IAuthenticationMethod
{
    AuthenticationResult Authenticate(ISession session);

    string[] AllowedAuthentications { get; }

    string Name { get; }
}
