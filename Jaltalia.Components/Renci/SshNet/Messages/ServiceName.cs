namespace Renci.SshNet.Messages;

/// <summary>
/// Lists available service names.
/// </summary>
internal enum ServiceName
{
    /// <summary>
    /// User authentication.
    /// </summary>
    UserAuthentication,
    /// <summary>
    /// Connection.
    /// </summary>
    Connection
}
