/*
 * Wraps an FTP/FTPS or SFTP IFtpClient behind IJaltaliaFtpClient. Every operation goes through
 * Connected, which connects lazily and moves to the starting path, or after a failed transfer back
 * to the directory it was in. Downloads and uploads run through Retry, which on a transport error
 * disconnects and saves the path. Temp-file uploads are renamed into place afterwards.
 */
using Jaltalia.Net.Internal;
using Jaltalia.Net.Internal.CodeplexFtpClient;

namespace Jaltalia.Net;

/// <summary>
/// <see cref="IJaltaliaFtpClient"/> over FTP/FTPS (FluentFTP) or SFTP (SSH.NET). It connects on first use,
/// works relative to its current path and retries failed transfers.
/// </summary>
public sealed class JaltaliaFtpClient : IJaltaliaFtpClient
{
    /// <summary>
    /// Total attempts per transfer, the first one included.
    /// </summary>
    private const int transferRetries = 3;

    private readonly IFtpClient client;
    private readonly string? startingPath;
    /// <summary>
    /// Set by Retry before it disconnects and cleared by Connected once the reconnect has moved
    /// back to it.
    /// </summary>
    private string? reconnectPath;

    private JaltaliaFtpClient(IFtpClient client, string? startingPath)
    {
        this.client = client;
        this.startingPath = startingPath;
    }

    /// <summary>
    /// A client for an FTP server; explicit TLS gives FTPS.
    /// </summary>
    public static IJaltaliaFtpClient CreateFtpClient(string host, int port, string userName, string password, bool useExplicitTls = false, string? startingPath = null)
        => new JaltaliaFtpClient(new FluentFtpClient(host, port, userName, password, useExplicitTls ? FtpSslMode.Explicit : FtpSslMode.None), startingPath);

    /// <summary>
    /// A client for an SFTP (SSH) server.
    /// </summary>
    public static IJaltaliaFtpClient CreateSftpClient(string host, int port, string userName, string password, string? startingPath = null)
        => new JaltaliaFtpClient(new SshFtpClient(host, port, userName, password), startingPath);

    public TimeSpan ReadTimeout
    {
        get => client.ReadTimeout;
        set => client.ReadTimeout = value;
    }

    public TimeSpan WriteTimeout
    {
        get => client.WriteTimeout;
        set => client.WriteTimeout = value;
    }

    /// <summary>
    /// Reading the path connects first if needed.
    /// </summary>
    public string CurrentPath => Connected.CurrentPath;

    private IFtpClient Connected
    {
        get
        {
            if (!client.IsConnected)
            {
                try
                {
                    // A connect timeout is rethrown with the ComponentErrors.FtpConnectionTimedOut
                    // message, keeping the original as inner exception; other connect errors pass
                    // through unchanged.
                    client.Connect();
                }
                catch (TimeoutException exception)
                {
                    throw new TimeoutException(string.Format(ComponentErrors.FtpConnectionTimedOut, exception.Message), exception);
                }

                // A reconnect after a failed transfer returns to the directory the client was in.
                var path = reconnectPath ?? startingPath;
                // A null or empty path leaves the working directory as the connect set it.
                if (!string.IsNullOrEmpty(path))
                    client.SetWorkingDirectory(path!);
                reconnectPath = null;
            }

            return client;
        }
    }

    public void CreateSubdirectory(string directoryName) => Connected.CreateDirectory(directoryName);

    /// <summary>
    /// Only downloads and uploads are retried; listings, directory changes and deletes fail on the
    /// first error.
    /// </summary>
    public void Download(string source, string target) => Retry("download", source, () => Connected.Download(source, target));

    public IEnumerable<IFtpListItem> GetListing() => Connected.GetListing();

    public IEnumerable<IFtpListItem> GetListing(string directoryName) => Connected.GetListing(directoryName);

    public void GotoDirectory(string subdirectoryName) => Connected.SetWorkingDirectory(subdirectoryName);

    public void GotoParentDirectory() => Connected.GotoParentDirectory();

    public Stream OpenRead(string path) => Connected.OpenRead(path);

    public void RemoveDirectory(string directoryName) => Connected.RemoveDirectory(directoryName);

    public void RemoveFile(string filename) => Connected.RemoveFile(filename);

    public void Upload(Stream source, string target, bool uploadAsTempFile)
        => UploadCore(target, uploadAsTempFile, remote =>
        {
            // A seekable stream is rewound before each attempt, so a retry sends it from the
            // start.
            if (source.CanSeek)
                source.Position = 0;
            Connected.Upload(source, remote);
        });

    public void Upload(string source, string target, bool uploadAsTempFile)
        => UploadCore(target, uploadAsTempFile, remote => Connected.Upload(source, remote));

    /// <summary>
    /// A temporary file is written under another name and renamed when complete, so a reader never sees
    /// half a file.
    /// </summary>
    private void UploadCore(string target, bool uploadAsTempFile, Action<string> upload)
    {
        // For target 'out/a.csv' with a temp file, the data goes to 'out/a.csv.tmp' first.
        var remote = uploadAsTempFile ? target + ".tmp" : target;
        Retry("upload", target, () => upload(remote));
        if (!uploadAsTempFile)
            return;

        // The target is looked up by file name only in the current directory's listing and removed
        // so the rename has nothing in its way; these steps run once, outside Retry.
        if (Connected.GetListing().Any(item => item.Name == Path.GetFileName(target)))
            Connected.RemoveFile(target);
        Connected.RenameFile(remote, target);
    }

    private void Retry(string operation, string file, Action action)
    {
        for (int attempt = 1; ; attempt++)
        {
            try
            {
                action();
                return;
            }
            catch (Exception exception) when (exception is IOException or TimeoutException || exception.GetType().Namespace?.StartsWith("FluentFTP", StringComparison.Ordinal) == true
                                              || exception.GetType().Namespace?.StartsWith("Renci", StringComparison.Ordinal) == true)
            {
                // With three attempts, failures on attempts 1 and 2 loop again and a third throws
                // an IOException with the FtpRetry message and the original as inner exception;
                // other exception types escape at once.
                if (attempt >= transferRetries)
                    throw new IOException(string.Format(ComponentErrors.FtpRetry, operation, file, transferRetries) + " " + exception.Message, exception);

                // There is no delay between attempts; disconnecting makes the next Connected call
                // reconnect and return to the saved path.
                if (client.IsConnected)
                {
                    reconnectPath = client.CurrentPath;
                    client.Disconnect();
                }
            }
        }
    }

    /// <summary>
    /// The copy gets its own unconnected connection with the same settings and timeouts, starting
    /// at the given path.
    /// </summary>
    public IJaltaliaFtpClient Clone(string startingPath) => new JaltaliaFtpClient(client.Clone(), startingPath);

    public void Dispose()
    {
        if (client.IsConnected)
            client.Disconnect();
        client.Dispose();
    }
}
