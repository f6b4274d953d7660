/*
 * Declares storage operations on named archives, each addressed by an archive name plus a path
 * inside it: existence and info checks, writing and reading streams, local files or bytes,
 * deleting, and listing by mask with optional recursion.
 */
using Jaltalia.Data.Interfaces;
using System.Collections.Generic;
using System.IO;

namespace Jaltalia.Data.Internal;

public interface IJaltaliaArchiving
{
	ArchiveFileInfo GetFileInfo( string archiveName, string filePath );
	bool FileExists( string archiveName, string filePath );
	/// <summary>
	/// Every read and write member takes a compressed flag, and Put and Get come in stream and
	/// local-file pairs.
	/// </summary>
	void PutStream( string archiveName, string filePath, Stream stream, bool compressed );
	/// <summary>
	/// archiveFilePath names the entry inside the archive, while localFilePath names a file on
	/// local disk.
	/// </summary>
	void PutFile( string archiveName, string archiveFilePath, string localFilePath, bool compressed );
	Stream GetStream( string archiveName, string filePath, bool compressed );
	void GetFile( string archiveName, string archiveFilePath, string localFilePath, bool compressed );
	byte[] GetBytes( string archiveName, string filePath, bool compressed );
	void DeleteFile( string archiveName, string filePath );
	ICollection<ArchiveFileInfo> ListFiles( string archiveName, string path, string fileMask, bool recursive );
}
