namespace Jaltalia.Net.Internal.CodeplexFtpClient;

/// <summary>
/// A connection to a file server with the events of the FTP channel: connected, disconnected, disposed,
/// server responses, invalid certificates and transfer progress.
/// </summary>
internal abstract class FtpChannelBase : IDisposable
{
    public event FtpChannelConnected? ConnectionReady;

    public event FtpChannelDisconnected? ConnectionClosed;

    public event FtpChannelDisposed? Disposed;

    public event ResponseReceived? ResponseReceived;

    public event FtpInvalidCertificate? InvalidCertificate;

    public event FtpTransferProgress? TransferProgress;

    public string Host { get; }

    public int Port { get; }

    protected FtpChannelBase(string host, int port)
    {
        Host = host;
        Port = port;
    }

    protected void OnConnected() => ConnectionReady?.Invoke(this);

    protected void OnDisconnected() => ConnectionClosed?.Invoke(this);

    protected void OnResponseReceived(string status, string response) => ResponseReceived?.Invoke(status, response);

    protected void OnTransferProgress(FtpTransferInfo info) => TransferProgress?.Invoke(info);

    /// <summary>
    /// Without a handler that ignores the error, an invalid certificate is rejected.
    /// </summary>
    protected bool OnInvalidCertificate(InvalidCertificateInfo info)
    {
        InvalidCertificate?.Invoke(this, info);
        return info.Ignore;
    }

    public void Dispose()
    {
        Dispose(true);
        Disposed?.Invoke(this);
        GC.SuppressFinalize(this);
    }

    protected abstract void Dispose(bool disposing);
}
