/*
 * Adapts FluentFTP's FtpClient to IFtpClient and to the FtpChannelBase events. The constructor
 * maps the SSL mode, data channel and protocol enums onto FluentFTP settings and routes
 * certificate checks and log output to the base events. Connect, disconnect and transfers then
 * raise the matching events, with progress wrapped into FtpTransferInfo.
 */
using System.Net.Security;
using FluentFTP;
using Jaltalia.Net.Internal.CodeplexFtpClient;

namespace Jaltalia.Net.Internal;

/// <summary>
/// FTP and FTPS through FluentFTP.
/// </summary>
internal sealed class FluentFtpClient : FtpChannelBase, IFtpClient
{
    /// <summary>
    /// These constructor arguments are kept so Clone can rebuild an equal client.
    /// </summary>
    private readonly string userName;
    private readonly string password;
    private readonly FtpSslMode sslMode;
    private readonly FtpDataChannelType dataChannelType;
    private readonly FtpProtocolType protocolType;
    private readonly FtpClient client;

    internal FluentFtpClient(string host, int port, string userName, string password, FtpSslMode sslMode = FtpSslMode.None,
                             FtpDataChannelType dataChannelType = FtpDataChannelType.Passive, FtpProtocolType protocolType = FtpProtocolType.IPV4)
        : base(host, port)
    {
        this.userName = userName;
        this.password = password;
        this.sslMode = sslMode;
        this.dataChannelType = dataChannelType;
        this.protocolType = protocolType;

        client = new FtpClient(host, userName, password, port);
        // SSL modes other than Explicit and Implicit, the default None included, turn encryption
        // off.
        client.Config.EncryptionMode = sslMode switch
        {
            FtpSslMode.Explicit => FtpEncryptionMode.Explicit,
            FtpSslMode.Implicit => FtpEncryptionMode.Implicit,
            _ => FtpEncryptionMode.None,
        };
        // Data channel types not matched here, the default Passive included, give PASV.
        client.Config.DataConnectionType = dataChannelType switch
        {
            FtpDataChannelType.Active => FtpDataConnectionType.PORT,
            FtpDataChannelType.ExtendedActive => FtpDataConnectionType.EPRT,
            FtpDataChannelType.ExtendedPassive => FtpDataConnectionType.EPSV,
            _ => FtpDataConnectionType.PASV,
        };
        // Only IPV6 selects IPv6; every other protocol type uses IPv4.
        client.Config.InternetProtocolVersions = protocolType == FtpProtocolType.IPV6 ? FtpIpVersion.IPv6 : FtpIpVersion.IPv4;
        // A certificate with no policy errors is accepted at once; otherwise the
        // InvalidCertificate handlers decide, and unless one sets Ignore it is rejected.
        client.ValidateCertificate += (control, e) =>
            e.Accept = e.PolicyErrors == SslPolicyErrors.None || OnInvalidCertificate(new InvalidCertificateInfo(e.Certificate, e.Chain, e.PolicyErrors));
        // FluentFTP log lines go out through ResponseReceived, with the log level name in place of
        // a status.
        client.LegacyLogger = (level, message) => OnResponseReceived(level.ToString(), message);
    }

    public bool IsConnected => client.IsConnected;

    public TimeSpan ReadTimeout
    {
        // Returns only the control read timeout; the setter writes both control and data read
        // timeouts, truncating fractions, so 1.5 ms becomes 1.
        get => TimeSpan.FromMilliseconds(client.Config.ReadTimeout);
        set
        {
            client.Config.ReadTimeout = (int)value.TotalMilliseconds;
            client.Config.DataConnectionReadTimeout = (int)value.TotalMilliseconds;
        }
    }

    public TimeSpan WriteTimeout
    {
        // This timeout is stored in FluentFTP's connect timeout.
        get => TimeSpan.FromMilliseconds(client.Config.ConnectTimeout);
        set => client.Config.ConnectTimeout = (int)value.TotalMilliseconds;
    }

    public string CurrentPath => client.GetWorkingDirectory();

    public void Connect()
    {
        // ConnectionReady is raised only after the connect returns; a thrown connect error raises
        // no event.
        client.Connect();
        OnConnected();
    }

    public void Disconnect()
    {
        client.Disconnect();
        OnDisconnected();
    }

    public void CreateDirectory(string path) => client.CreateDirectory(path);

    /// <summary>
    /// FluentFTP takes the local path first; an existing local file is overwritten and the download
    /// is not verified.
    /// </summary>
    public void Download(string remote, string local)
        => client.DownloadFile(local, remote, FtpLocalExists.Overwrite, FtpVerify.None, progress => ReportProgress(FtpTransferType.Download, remote, progress));

    public IList<IFtpListItem> GetListing() => GetListing(CurrentPath);

    /// <summary>
    /// Each entry keeps its name and size; kinds other than directory and link are reported as
    /// files.
    /// </summary>
    public IList<IFtpListItem> GetListing(string path)
        => client.GetListing(path).Select(item => (IFtpListItem)new FtpListItem(item.Name, item.Size, item.Type switch
        {
            FluentFTP.FtpObjectType.Directory => FtpObjectType.Directory,
            FluentFTP.FtpObjectType.Link => FtpObjectType.Link,
            _ => FtpObjectType.File,
        })).ToList();

    /// <summary>
    /// Goes up by path, since FluentFTP rejects ".." as path traversal.
    /// </summary>
    public void GotoParentDirectory()
    {
        // Trailing slashes are dropped first, so '/a/b/' and '/a/b' both go to '/a'; '/a', or a
        // path with no slash, goes to '/'.
        var current = client.GetWorkingDirectory().TrimEnd('/');
        var index = current.LastIndexOf('/');
        client.SetWorkingDirectory(index > 0 ? current.Substring(0, index) : "/");
    }

    public Stream OpenRead(string path) => client.OpenRead(path, FluentFTP.FtpDataType.Binary, 0, true);

    public void RemoveDirectory(string path) => client.DeleteDirectory(path);

    public void RemoveFile(string path) => client.DeleteFile(path);

    public void RenameFile(string oldPath, string newPath) => client.Rename(oldPath, newPath);

    public void SetWorkingDirectory(string path) => client.SetWorkingDirectory(path);

    /// <summary>
    /// Both uploads overwrite an existing remote file, create missing remote directories and report
    /// progress under the remote path.
    /// </summary>
    public void Upload(Stream stream, string remote)
        => client.UploadStream(stream, remote, FtpRemoteExists.Overwrite, true, progress => ReportProgress(FtpTransferType.Upload, remote, progress));

    public void Upload(string local, string remote)
        => client.UploadFile(local, remote, FtpRemoteExists.Overwrite, true, FtpVerify.None, progress => ReportProgress(FtpTransferType.Upload, remote, progress));

    /// <summary>
    /// The clone shares host, credentials, settings and current timeouts but starts unconnected and
    /// without this instance's event handlers.
    /// </summary>
    public IFtpClient Clone()
        => new FluentFtpClient(Host, Port, userName, password, sslMode, dataChannelType, protocolType) { ReadTimeout = ReadTimeout, WriteTimeout = WriteTimeout };

    private void ReportProgress(FtpTransferType transferType, string remotePath, FtpProgress progress)
        => OnTransferProgress(new FtpTransferInfo(transferType, remotePath, progress.TransferredBytes, progress.Progress));

    /// <summary>
    /// Called with true from the base Dispose, which raises Disposed afterwards.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
            client.Dispose();
    }
}
