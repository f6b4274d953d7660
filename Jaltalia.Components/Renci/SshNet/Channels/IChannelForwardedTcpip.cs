using System;
using System.Net;

using Renci.SshNet.Common;

namespace Renci.SshNet.Channels;

/// <summary>
/// Channel for a connection forwarded from the server. Bind ties it to that connection's remote
/// endpoint and to the forwarded port.
/// </summary>
internal interface IChannelForwardedTcpip : IDisposable
{
    /// <summary>
    /// Occurs when <see cref="ChannelForwardedTcpip"/> receives an invalid response.
    /// </summary>
    event EventHandler<ExceptionEventArgs> Exception;

    /// <summary>
    /// Binds the forwarded port to the specified endpoint.
    /// </summary>
    /// <param name="remoteEndpoint">The remote endpoint.</param>
    /// <param name="forwardedPort">The forwarded port.</param>
    void Bind(IPEndPoint remoteEndpoint, IForwardedPort forwardedPort);
}
