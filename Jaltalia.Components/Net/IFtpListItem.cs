/*
 * One entry of an FTP directory listing: its name, its size, and whether it is a file, directory
 * or link.
 */
using System;

namespace Jaltalia.Net;

public interface IFtpListItem
{
	string Name { get; }
	long Size { get; }
	FtpObjectType Type { get; }
}
