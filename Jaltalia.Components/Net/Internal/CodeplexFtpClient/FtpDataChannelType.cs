namespace Jaltalia.Net.Internal.CodeplexFtpClient;

/// <summary>
/// Active and passive data channels, each with an extended form.
/// </summary>
internal enum FtpDataChannelType
{
	Active,
	ExtendedActive,
	Passive,
	ExtendedPassive
}
