/*
 * Internal FTP client contract with explicit Connect and Disconnect and an IsConnected flag. It
 * offers path-based directory operations, listings returned as IList, uploads and downloads by
 * stream or local file, and file renaming.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Jaltalia.Net.Internal;

internal interface IFtpClient : IDisposable
{
	bool IsConnected { get; }
	void Connect();
	void Disconnect();
	TimeSpan ReadTimeout { get; set; }
	TimeSpan WriteTimeout { get; set; }
	void CreateDirectory( string path );
	void Download( string remote, string local );
	IList<IFtpListItem> GetListing();
	IList<IFtpListItem> GetListing( string path );
	void GotoParentDirectory();
	Stream OpenRead( string path );
	void RemoveDirectory( string path );
	void RemoveFile( string path );
	/// <summary>
	/// RenameFile appears only here; the public IJaltaliaFtpClient has no rename member.
	/// </summary>
	void RenameFile( string oldPath, string newPath );
	void SetWorkingDirectory( string path );
	string CurrentPath { get; }
	void Upload( Stream stream, string remote );
	void Upload( string local, string remote );
	/// <summary>
	/// Takes no arguments, unlike the public client's Clone, which takes a starting path.
	/// </summary>
	IFtpClient Clone();
}
