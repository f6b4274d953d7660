/*
 * Reasons a channel open can be refused, stored as uint from 1.
 */
namespace Renci.SshNet.Messages.Connection;

internal enum ChannelOpenFailureReasons : uint
{
    AdministrativelyProhibited = 1,
    ConnectFailed = 2,
    UnknownChannelType = 3,
    ResourceShortage = 4
}
