/*
 * Carries one progress report of an upload or download, built by FluentFtpClient.ReportProgress
 * and raised through the TransferProgress event, with remote path, bytes moved and percent
 * complete.
 */
namespace Jaltalia.Net.Internal.CodeplexFtpClient;

/// <summary>
/// Progress of one upload or download.
/// </summary>
internal sealed class FtpTransferInfo
{
    internal FtpTransferInfo(FtpTransferType transferType, string remotePath, long transferred, double percentComplete)
    {
        TransferType = transferType;
        RemotePath = remotePath;
        Transferred = transferred;
        PercentComplete = percentComplete;
    }

    public FtpTransferType TransferType { get; }

    public string RemotePath { get; }

    public long Transferred { get; }

    public double PercentComplete { get; }
}
