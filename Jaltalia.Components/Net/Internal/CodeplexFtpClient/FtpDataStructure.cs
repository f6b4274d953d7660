namespace Jaltalia.Net.Internal.CodeplexFtpClient;

/// <summary>
/// Defines FTP data structure.
/// </summary>
internal enum FtpDataStructure
{
	/// <summary>
	/// File is the only structure.
	/// </summary>
	File
}
