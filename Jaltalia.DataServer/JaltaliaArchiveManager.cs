/*
 * Serves file reads, writes, deletes and listings inside configured archive folders for named
 * applications. Every public method first resolves the caller's path through GetFullFilePath. That
 * method finds the archive, checks that the application is configured for it, keeps the path
 * inside the archive root and enforces the read, write or delete permission. Listings then turn
 * absolute file names back into paths relative to the archive root.
 */
using Jaltalia.Configuration.DataAccessServer;
using Jaltalia.Data.Interfaces;
using Jaltalia.Data.Server.Internal;
using Jaltalia.Io;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Jaltalia.Data.Server
{
	internal static class JaltaliaArchiveManager
	{
		#region Methods

		private static string GetFullFilePath(string applicationName, string archiveName, string filePath, ArchiveAccessOption archiveAccess)
		{
			if (filePath == null)
				throw new ArgumentNullException(nameof(filePath));

			// Archives are looked up across all configuration sections, and the first section that
			// knows the name supplies the configuration.
			var archive = JaltaliaServerConfigurationSection.AllSettings
				.Select(settings => settings.Archives.GetArchiveConfig(archiveName))
				.FirstOrDefault(config => config != null);
			if (archive == null)
				throw new DirectoryNotFoundException(ServerErrors.ArchiveUnknown.FormatWith(archiveName));

			ArchiveApplicationConfigurationElement application = archive.Applications.GetApplicationConfig(applicationName);
			if (application == null)
				throw UnauthorizedAccess(ServerErrors.ArchiveNotConfiguredForApplication, archiveName, applicationName);

			string rootPath = Path.GetFullPath(archive.Path);
			string fullFilePath = Path.GetFullPath(Path.Combine(rootPath, filePath));
			string rootPrefix = rootPath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal)
				? rootPath
				: rootPath + Path.DirectorySeparatorChar;
			// Comparing against the root plus a separator keeps a sibling folder such as C:\arc2
			// from matching the root C:\arc. The equality test still admits the root itself, which
			// ListFiles asks for with an empty path. A path such as ..\x.txt resolves to C:\x.txt
			// and is rejected.
			if (!fullFilePath.StartsWith(rootPrefix, StringComparison.OrdinalIgnoreCase) &&
				!string.Equals(fullFilePath, rootPath, StringComparison.OrdinalIgnoreCase))
				throw UnauthorizedAccess(ServerErrors.FileIsNotPartOfArchive, filePath, archiveName);

			switch (archiveAccess)
			{
				case ArchiveAccessOption.Read:
					if (!application.AllowRead)
						throw UnauthorizedAccess(ServerErrors.ReadFromArchiveNotAllowed, applicationName, archiveName);
					break;

				case ArchiveAccessOption.Write:
					if (!application.AllowWrite)
						throw UnauthorizedAccess(ServerErrors.WriteToArchiveNotAllowed, applicationName, archiveName);

					// Overwriting an existing file counts as deleting it, so it also needs
					// AllowDelete.
					if (File.Exists(fullFilePath) & !application.AllowDelete)
						throw UnauthorizedAccess(ServerErrors.OverwriteInArchiveNotAllowed, applicationName, archiveName);

					// Creates any missing folders so that the caller can open the file for writing
					// straight away.
					Directory.CreateDirectory(Path.GetDirectoryName(fullFilePath));
					break;

				case ArchiveAccessOption.Delete:
					if (!application.AllowDelete)
						throw UnauthorizedAccess(ServerErrors.DeleteFromArchiveNotAllowed, applicationName, archiveName);
					break;

				default:
					throw new ArgumentOutOfRangeException(nameof(archiveAccess));
			}

			return fullFilePath;
		}

		/// <summary>
		/// The two values fill the message's format slots in the order given. Callers pass
		/// different pairs, such as the file path and the archive name.
		/// </summary>
		private static UnauthorizedAccessException UnauthorizedAccess(string errorMessage, string applicationName, string archiveName)
		{
			return new UnauthorizedAccessException(errorMessage.FormatWith(applicationName, archiveName));
		}

		public static ArchiveFileInfo GetFileInfo(string applicationName, string archiveName, string filePath)
		{
			// Returns null instead of throwing when the path passes the checks but no file exists
			// there.
			var info = new FileInfo(GetFullFilePath(applicationName, archiveName, filePath, ArchiveAccessOption.Read));
			if (!info.Exists)
				return null;

			return new ArchiveFileInfo
			{
				ArchiveName = archiveName,
				FileSize = info.Length,
				FilePath = filePath,
				Timestamp = info.LastWriteTimeUtc,
			};
		}

		public static Stream DownloadStream(string applicationName, string archiveName, string filePath)
		{
			// The caller owns the returned stream. The value 64 << 10 sets a 65536-byte buffer,
			// and other readers may open the file at the same time.
			return new FileStream(GetFullFilePath(applicationName, archiveName, filePath, ArchiveAccessOption.Read), FileMode.Open,
				FileAccess.Read, FileShare.Read, 64 << 10);
		}

		public static void UploadStream(UploadArchiveFileRequest request)
		{
			// FileMode.Create truncates an existing file, which GetFullFilePath allows only with
			// delete permission.
			using (var writeStream = new FileStream(GetFullFilePath(request.ApplicationName, request.ArchiveName, request.FilePath, ArchiveAccessOption.Write), FileMode.Create,
				FileAccess.Write, FileShare.None, 64 << 10))
				StreamExtensions.Write(writeStream, request.Content);
		}

		public static void DeleteFile(string applicationName, string archiveName, string filePath)
		{
			File.Delete(GetFullFilePath(applicationName, archiveName, filePath, ArchiveAccessOption.Delete));
		}

		public static IEnumerable<ArchiveFileInfo> ListFiles(string applicationName, string archiveName, string path, string fileMask, bool recursive)
		{
			// Unless the base ends in a separator, GetRelativePath skips one extra character.
			// For example, base "C:\arc" and file "C:\arc\a\b.txt" give "a\b.txt".
			string basePath = Path.GetFullPath(GetFullFilePath(applicationName, archiveName, string.Empty, ArchiveAccessOption.Read));
			// The search folder goes through the same root and read checks as the base path.
			var fileFinder = new FileFinder
			{
				FileMask = fileMask,
				SearchDirectory = GetFullFilePath(applicationName, archiveName, path, ArchiveAccessOption.Read),
				Options = FileFindOptions.AddDirectory,
				SortOrder = FileSortOrder.Name,
			};
			if (recursive)
				fileFinder.Options |= FileFindOptions.SearchSubdirectories;

			fileFinder.Find();
			// The projection is lazy, so each file's size and time are read only when the result
			// is enumerated.
			return fileFinder.Files.Select(file => CreateArchiveFileInfo(archiveName, file, basePath));
		}

		private static ArchiveFileInfo CreateArchiveFileInfo(string archiveName, string fileName, string basePath)
		{
			var info = new FileInfo(fileName);
			return new ArchiveFileInfo
			{
				ArchiveName = archiveName,
				FilePath = GetRelativePath(info, basePath),
				FileSize = info.Length,
				Timestamp = info.LastWriteTimeUtc,
			};
		}

		private static string GetRelativePath(FileInfo file, string basePath)
		{
			// A file outside the base path throws. Otherwise Right keeps the trailing characters:
			// base C:\ and file C:\a.txt give 8 - 3 - 0 = 5 characters, which is a.txt.
			if (!file.FullName.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
				throw new ArgumentOutOfRangeException(nameof(file));

			return file.FullName.Right(file.FullName.Length - basePath.Length -
				(basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal) ? 0 : 1));
		}

		#endregion Methods

		#region Nested types

		/// <summary>
		/// Selects which permission GetFullFilePath checks; any other value throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		private enum ArchiveAccessOption
		{
			Delete,
			Read,
			Write,
		}

		#endregion Nested types
	}
}
