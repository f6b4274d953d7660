/*
 * Lists the files changed in a Git working copy since the branch split from origin/master, by
 * running git through ProcessHelper in the base directory. The constructor throws unless the
 * directory exists and is a repository root, so GetSinceBranchCreation can rely on a valid
 * repository.
 */
namespace Jaltalia.PersistenceFramework.Validation
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;

	using Jaltalia.Diagnostics;

	internal sealed class GitFileChangesChecker
	{
		private const int sha1Length = 40;

		private readonly DirectoryInfo baseDirectory;

		internal GitFileChangesChecker(DirectoryInfo baseDirectory)
		{
			if (baseDirectory == null)
			{
				throw new ArgumentNullException(nameof(baseDirectory));
			}

			this.baseDirectory = baseDirectory;
			this.EnsureBaseDirectoryIsGitRepository();
		}

		public IEnumerable<string> GetSinceBranchCreation()
		{
			// fetch branch creation SHA1
			var sha1 = ProcessHelper.Execute("git", "merge-base remotes/origin/master HEAD", this.baseDirectory.FullName).SingleOrDefault();
			// The merge base must come back as exactly one 40-character line. No output gives
			// null, and null or any other length yields an empty list.
			if (sha1?.Length != sha1Length)
			{
				return Array.Empty<string>();
			}

			// git diff against a commit compares it with the working tree, so uncommitted edits
			// are listed too.
			return ProcessHelper.Execute("git", "diff --name-only " + sha1, this.baseDirectory.FullName);
		}

		private void EnsureBaseDirectoryIsGitRepository()
		{
			if (!this.baseDirectory.Exists)
			{
				throw new DirectoryNotFoundException(this.baseDirectory.FullName);
			}

			if (!GitHelper.IsGitRepositoryRootDirectory(this.baseDirectory))
			{
				throw new InvalidOperationException(JaltaliaErrors.NoValidGitRepository);
			}
		}
	}
}
