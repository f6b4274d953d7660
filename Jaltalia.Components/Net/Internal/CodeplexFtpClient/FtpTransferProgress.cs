namespace Jaltalia.Net.Internal.CodeplexFtpClient;

/// <summary>
/// Represents the method that handles transfer progress event.
/// </summary>
/// <param name="e">The FTP transfer information.</param>
internal delegate void FtpTransferProgress(FtpTransferInfo e);

/// <summary>
/// Available FTP transfer types.
/// </summary>
internal enum FtpTransferType
{
	/// <summary>
	/// Direction of the transfer reported in progress events.
	/// </summary>
	Upload,
	Download
}
