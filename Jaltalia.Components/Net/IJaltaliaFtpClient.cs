/*
 * Public FTP client contract that keeps a current directory, exposed as CurrentPath and moved by
 * GotoDirectory and GotoParentDirectory. It lists, creates and removes entries, transfers data
 * with settable read and write timeouts, and is disposable.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Jaltalia.Net;

public interface IJaltaliaFtpClient : IDisposable
{
	TimeSpan ReadTimeout { get; set; }
	TimeSpan WriteTimeout { get; set; }
	void CreateSubdirectory( string directoryName );
	void Download( string source, string target );
	IEnumerable<IFtpListItem> GetListing();
	IEnumerable<IFtpListItem> GetListing( string directoryName );
	void GotoDirectory( string subdirectoryName );
	void GotoParentDirectory();
	string CurrentPath { get; }
	Stream OpenRead( string path );
	void RemoveDirectory( string directoryName );
	void RemoveFile( string filename );
	/// <summary>
	/// Both Upload overloads, from a stream or from a local file, take a flag for uploading as a
	/// temporary file.
	/// </summary>
	void Upload( Stream source, string target, bool uploadAsTempFile );
	void Upload( string source, string target, bool uploadAsTempFile );
	/// <summary>
	/// Clone takes a starting path, unlike the parameterless IFtpClient.Clone, so the copy can
	/// begin in another directory.
	/// </summary>
	IJaltaliaFtpClient Clone( string startingPath );
}
