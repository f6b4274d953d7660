using System;
using System.Net.Sockets;

using Renci.SshNet.Common;

namespace Renci.SshNet.Channels;

/// <summary>
/// Carries one local socket to a remote host through the session. Bind uses the socket passed to
/// Open, so Open is called first. LocalChannelNumber identifies the channel within its session, and
/// disposing releases it.
/// </summary>
internal interface IChannelDirectTcpip : IDisposable
{
    /// <summary>
    /// Occurs when <see cref="ChannelDirectTcpip"/> receives an invalid response.
    /// </summary>
    event EventHandler<ExceptionEventArgs> Exception;

    /// <summary>
    /// Gets a value indicating whether the channel is open.
    /// </summary>
    /// <value>
    /// <c>true</c> if the channel is open; otherwise, <c>false</c>.
    /// </value>
    bool IsOpen { get; }

    /// <summary>
    /// Gets the local channel number.
    /// </summary>
    uint LocalChannelNumber { get; }

    /// <summary>
    /// Opens a channel for the specified <see cref="Socket"/>.
    /// </summary>
    /// <param name="remoteHost">Host address to connect.</param>
    /// <param name="port">Port number to connect</param>
    /// <param name="forwardedPort">The forwarded port.</param>
    /// <param name="socket">The <see cref="Socket"/></param>
    /// <exception cref="ArgumentNullException">
    /// 	<para><paramref name="remoteHost"/> is <c>null</c>.</para>
    /// 	<para>-or-</para>
    /// 	<para><paramref name="socket"/> is <c>null</c>.</para>
    /// </exception>
    void Open(string remoteHost, uint port, IForwardedPort forwardedPort, Socket socket);

    /// <summary>
    /// Binds the channel to the client socket.
    /// </summary>
    void Bind();
}
