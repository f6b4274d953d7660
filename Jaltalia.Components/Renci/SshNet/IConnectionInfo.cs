using System;
using System.Collections.Generic;
using System.Text;

using Renci.SshNet.Common;
using Renci.SshNet.Messages.Connection;

namespace Renci.SshNet;

/// <summary>
/// Settings a session reads while connecting and running. Timeout bounds a connection wait and
/// RetryAttempts limits how often the connection is tried again. Encoding applies both to protocol
/// strings and to remote file names, so changing it affects path handling as well as messages.
/// </summary>
internal interface IConnectionInfo
{
    /// <summary>
    /// Raised when the server sends an authentication banner (server greeting) message.
    /// </summary>
    event EventHandler<AuthenticationBannerEventArgs> AuthenticationBanner;

    /// <summary>
    /// Gets the timeout to wait until a connection control response is received when closing a channel.
    /// </summary>
    /// <remarks>
    /// The default is 1 second.
    /// </remarks>
    /// <value>
    /// A <see cref="TimeSpan" /> that represents the time to wait until a connection
    /// control response is received when closing a channel. The default value is 1 second.
    /// </value>
    TimeSpan ChannelCloseTimeout { get; }

    /// <summary>
    /// Gets the supported channel requests.
    /// </summary>
    /// <remarks>
    /// <para>
    /// See section 5.1 of RFC4254 for more details.
    /// </para>
    /// </remarks>
    IDictionary<string, RequestInfo> ChannelRequests { get; }

    /// <summary>
    /// Gets the encoding used for SSH communication as well as for working with remote files.
    /// </summary>
    Encoding Encoding { get; }

    /// <summary>
    /// Gets the number of retry attempts.
    /// </summary>
    int RetryAttempts { get; }

    /// <summary>
    /// Gets the connection timeout.
    /// </summary>
    TimeSpan Timeout { get; }
}
