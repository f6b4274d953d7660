namespace Jaltalia.Net.Internal.CodeplexFtpClient;

/// <summary>
/// Defines FTP protocol type.
/// </summary>
internal enum FtpProtocolType
{
	/// <summary>
	/// Starts at 1, so IPV6 is 2 and zero is not a valid value.
	/// </summary>
	IPV4 = 1,
	IPV6
}
