/*
 * Adapts SSH.NET's SftpClient to IFtpClient, mostly by passing calls straight through. It turns
 * directory entries into FtpListItem values and wraps local paths in file streams for transfers.
 * Unlike the FTP client it raises no channel events.
 */
using Renci.SshNet;

namespace Jaltalia.Net.Internal;

/// <summary>
/// SFTP through SSH.NET's SftpClient.
/// </summary>
internal sealed class SshFtpClient : IFtpClient
{
    /// <summary>
    /// Kept so Clone can open a second, separate connection.
    /// </summary>
    private readonly string host;
    private readonly int port;
    private readonly string userName;
    private readonly string password;
    private readonly SftpClient client;

    internal SshFtpClient(string host, int port, string userName, string password)
    {
        this.host = host;
        this.port = port;
        this.userName = userName;
        this.password = password;
        client = new SftpClient(host, port, userName, password);
    }

    public bool IsConnected => client.IsConnected;

    /// <summary>
    /// ReadTimeout maps to SSH.NET's per-operation timeout, WriteTimeout to its connection timeout.
    /// </summary>
    public TimeSpan ReadTimeout
    {
        get => client.OperationTimeout;
        set => client.OperationTimeout = value;
    }

    public TimeSpan WriteTimeout
    {
        get => client.ConnectionInfo.Timeout;
        set => client.ConnectionInfo.Timeout = value;
    }

    public string CurrentPath => client.WorkingDirectory;

    public void Connect() => client.Connect();

    public void Disconnect() => client.Disconnect();

    public void CreateDirectory(string path) => client.CreateDirectory(path);

    public void Download(string remote, string local)
    {
        // File.Create makes the local file or truncates an existing one; the stream is closed when
        // the method ends, whether the download succeeds or throws.
        using var target = File.Create(local);
        client.DownloadFile(remote, target);
    }

    public IList<IFtpListItem> GetListing() => GetListing(CurrentPath);

    /// <summary>
    /// The '.' and '..' entries are dropped; the directory test runs before the link test, and
    /// anything neither is a file.
    /// </summary>
    public IList<IFtpListItem> GetListing(string path)
        => client.ListDirectory(path)
                 .Where(file => file.Name != "." && file.Name != "..")
                 .Select(file => (IFtpListItem)new FtpListItem(file.Name, file.Length,
                     file.IsDirectory ? FtpObjectType.Directory : file.IsSymbolicLink ? FtpObjectType.Link : FtpObjectType.File))
                 .ToList();

    /// <summary>
    /// Moves up with a relative '..', whereas the FTP client computes the parent path itself.
    /// </summary>
    public void GotoParentDirectory() => client.ChangeDirectory("..");

    // SSH.NET's OpenRead does not resolve a relative path against the working directory.
    public Stream OpenRead(string path) => client.OpenRead(path.StartsWith("/", StringComparison.Ordinal) ? path : client.WorkingDirectory.TrimEnd('/') + "/" + path);

    public void RemoveDirectory(string path) => client.DeleteDirectory(path);

    public void RemoveFile(string path) => client.DeleteFile(path);

    public void RenameFile(string oldPath, string newPath) => client.RenameFile(oldPath, newPath);

    public void SetWorkingDirectory(string path) => client.ChangeDirectory(path);

    /// <summary>
    /// Both uploads overwrite an existing remote file.
    /// </summary>
    public void Upload(Stream stream, string remote) => client.UploadFile(stream, remote, true);

    public void Upload(string local, string remote)
    {
        using var source = File.OpenRead(local);
        client.UploadFile(source, remote, true);
    }

    /// <summary>
    /// The clone copies the current timeouts but starts unconnected.
    /// </summary>
    public IFtpClient Clone() => new SshFtpClient(host, port, userName, password) { ReadTimeout = ReadTimeout, WriteTimeout = WriteTimeout };

    /// <summary>
    /// Disposes without disconnecting; JaltaliaFtpClient.Dispose disconnects before calling this.
    /// </summary>
    public void Dispose() => client.Dispose();
}
