/*
 * Expands one dependency entry, whose name is a path or wildcard mask relative to the
 * application's deployment folder, into file entries that pair a relative name with a full path.
 */
using System.Collections.Generic;
using System.IO;
using Jaltalia.Data.Interfaces;
using Jaltalia.Io;

namespace Jaltalia.Configuration.DataAccessServer
{
	public sealed class DeploymentDependencyConfigurationElement : JaltaliaConfigurationElementBase
	{
		public void AddFilesToList(string applicationName, ICollection<JaltaliaDeploymentFileInfo> list)
		{
			if (list == null)
				throw new System.ArgumentNullException("list");

			var fileMask = Name;
			var folder = DeploymentApplicationConfigurationElementCollection.GetFolder(applicationName);
			// Only masks containing '*' or '?' are searched on disk; any other name becomes a
			// single entry, with no check that it exists.
			if (fileMask.Contains('*') || fileMask.Contains('?'))
			{
				string subFolder = Path.GetDirectoryName(fileMask);
				var ff = new FileFinder
				{
					SearchDirectory = Path.Combine(folder, subFolder),
					FileMask = Path.GetFileName(fileMask),
					Options = FileFindOptions.AddDirectory | FileFindOptions.SearchSubdirectories,
				};

				// Length of the folder prefix to cut from found paths, plus one for the separator
				// when the folder lacks a trailing backslash. For the folder "C:\App", start is 7,
				// so for "C:\App\bin\a.dll" (16 characters) Right is asked for 9.
				var start = folder.IsNullOrEmpty() ? 0 : folder.Length;
				if (start > 0 && folder[start - 1] != '\\')
					start++;

				if (ff.Find())
				{
					foreach (var file in ff.Files)
						list.Add(new JaltaliaDeploymentFileInfo(file.Right(file.Length - start), Path.GetFullPath(file)));
				}
			}
			else
			{
				list.Add(new JaltaliaDeploymentFileInfo(fileMask, Path.GetFullPath(Path.Combine(folder, fileMask))));
			}
		}
	}
}
