namespace Jaltalia.Net.Internal.CodeplexFtpClient;

/// <summary>
/// Represents the method that handles certificate verification event.
/// </summary>
/// <param name="c"><see cref="FtpChannelBase"/> instance.</param>
/// <param name="e">The invalid certificate information.</param>
internal delegate void FtpInvalidCertificate(FtpChannelBase c, InvalidCertificateInfo e);
