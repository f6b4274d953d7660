namespace Jaltalia.Net.Internal.CodeplexFtpClient;

/// <summary>
/// Represents method that handles connected event.
/// </summary>
/// <param name="c">The FTP channel.</param>
internal delegate void FtpChannelConnected(FtpChannelBase c);

/// <summary>
/// Represents method that handles disconnected event.
/// </summary>
/// <param name="c">The FTP channel.</param>
internal delegate void FtpChannelDisconnected(FtpChannelBase c);

/// <summary>
/// Represents method that handles disposed event.
/// </summary>
/// <param name="c">The FTP channel.</param>
internal delegate void FtpChannelDisposed(FtpChannelBase c);
