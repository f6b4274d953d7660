// Stands in for the SSH.NET internal types Renci.SshNet.ISession, Renci.SshNet.ISubsystemSession and
// Renci.SshNet.Sftp.SftpMessage, which SSH.NET does not expose; the copied Renci interfaces only name them.
namespace Renci.SshNet
{
    /// <summary>An SSH session as the copied authentication interfaces see it.</summary>
    public interface ISession
    {
    }

    /// <summary>A session that runs an SSH subsystem (NETCONF, SFTP).</summary>
    public interface ISubsystemSession
    {
    }
}

namespace Renci.SshNet.Sftp
{
    /// <summary>A message of the SFTP protocol, identified by its type byte.</summary>
    public abstract class SftpMessage
    {
        /// <summary>The SFTP message type byte.</summary>
        public abstract byte MessageType { get; }
    }
}
