/*
 * Names the two global requests: starting and cancelling TCP/IP forwarding.
 */
namespace Renci.SshNet.Messages.Connection;

internal enum GlobalRequestName
{
    TcpIpForward,
    CancelTcpIpForward,
}
