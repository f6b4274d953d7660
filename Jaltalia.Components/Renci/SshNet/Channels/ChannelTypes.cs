namespace Renci.SshNet.Channels;

/// <summary>
/// Lists available channel types.
/// </summary>
internal enum ChannelTypes
{
    /// <summary>
    /// A channel which is intended for interactive session.
    /// </summary>
    Session,
    /// <summary>
    /// An X11 channel.
    /// </summary>
    X11,
    /// <summary>
    /// A forwarded TCPIP.
    /// </summary>
    ForwardedTcpip,
    /// <summary>
    /// A direct TCPIP.
    /// </summary>
    DirectTcpip
}
