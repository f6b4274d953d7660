namespace Jaltalia.Net.Internal.CodeplexFtpClient;

/// <summary>
/// Defines FTP data type.
/// </summary>
internal enum FtpDataType
{
	/// <summary>
	/// ASCII transfers text, while Binary keeps bytes unchanged.
	/// </summary>
	ASCII,
	Binary
}
