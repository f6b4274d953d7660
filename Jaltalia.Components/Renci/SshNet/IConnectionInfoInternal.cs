using System.Collections.Generic;

using Renci.SshNet.Common;
using Renci.SshNet.Messages.Authentication;

namespace Renci.SshNet;

internal interface IConnectionInfoInternal : IConnectionInfo
{
    /// <summary>
    /// Gets a list of allowed authentication methods.
    /// </summary>
    /// <value>
    /// A list of <see cref="IAuthenticationMethod" /> implementation instances that can be used for authentication.
    /// </value>
    IList<IAuthenticationMethod> AuthenticationMethods { get; }

    /// <summary>
    /// Uses the sender and event args form so it can be attached directly as a handler for received
    /// banner messages.
    /// </summary>
    void UserAuthenticationBannerReceived(object sender, MessageEventArgs<BannerMessage> e);

    /// <summary>
    /// Creates an authentication method with the 'none' authentication name.
    /// </summary>
    /// <returns>
    /// An instance of the <see cref="IAuthenticationMethod"/> with 'none' authentication name.
    /// </returns>
    IAuthenticationMethod CreateNoneAuthenticationMethod();
}
