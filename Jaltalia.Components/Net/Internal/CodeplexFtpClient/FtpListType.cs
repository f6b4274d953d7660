namespace Jaltalia.Net.Internal.CodeplexFtpClient;

/// <summary>
/// Defines types for listing directory.
/// </summary>
internal enum FtpListType
{
	/// <summary>
	/// MLSD and MLST also appear as FtpCapability flags.
	/// </summary>
	LIST,
	MLSD,
	MLST
}
