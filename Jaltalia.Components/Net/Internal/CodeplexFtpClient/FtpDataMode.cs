namespace Jaltalia.Net.Internal.CodeplexFtpClient;

/// <summary>
/// Defines FTP data mode.
/// </summary>
internal enum FtpDataMode
{
	/// <summary>
	/// Stream mode.
	/// </summary>
	Stream,

	/// <summary>
	/// Block mode.
	/// </summary>
	Block
}
