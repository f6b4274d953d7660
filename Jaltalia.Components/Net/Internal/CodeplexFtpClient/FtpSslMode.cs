namespace Jaltalia.Net.Internal.CodeplexFtpClient;

/// <summary>
/// Flags of ssl op
/// </summary>
internal enum FtpSslMode
{
	/// <summary>
	/// No ssl connection.
	/// </summary>
	None,

	/// <summary>
	/// Explicit SSL mode.
	/// </summary>
	Explicit,

	/// <summary>
	/// Implicit SSL mode.
	/// </summary>
	Implicit
}
