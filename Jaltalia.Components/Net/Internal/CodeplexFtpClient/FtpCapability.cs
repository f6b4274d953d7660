using System;

namespace Jaltalia.Net.Internal.CodeplexFtpClient;

/// <summary>
/// Represents capabilities or feature support on server.
/// </summary>
[Flags]
internal enum FtpCapability
{
	/// <summary>
	/// EMPTY is -1, so every bit is set; test the other flags only after ruling it out.
	/// </summary>
	EMPTY = -1,
	NONE = 0,
	MLST =1,
	MLSD =2,
	SIZE =4,
	MDTM =8,
	REST =16,
	EPSV = 32,
	EPRT = 64,
	MDTMDIR = 128
}
