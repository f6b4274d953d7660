/*
 * Decides two things about a working directory for validation tooling: whether it is a Git
 * repository root, and whether the build runs on a release branch. The branch name comes from CI
 * environment variables first, with a local git query as the fallback.
 */
using System;
using System.IO;
using System.Linq;
using Jaltalia.Diagnostics;

namespace Jaltalia.PersistenceFramework.Validation
{
	internal static class GitHelper
	{
		internal static bool IsGitRepositoryRootDirectory(
			this DirectoryInfo directory)
		{
			var result = false;
			if (directory.Exists)
			{
				// Only immediate subdirectories are checked, so a directory whose .git entry is a
				// file rather than a folder yields false.
				result = directory.GetDirectories()
					.Any(a => a.Name == ".git");
			}
			return result;
		}

		internal static bool IsReleaseBranch(
			this DirectoryInfo directory)
		{
			var result = false;
			string branch;
			// Lookup order is pull request target branch, then build source branch, then the
			// checked-out branch from git; the first non-null value wins.
			if ((branch = Environment.GetEnvironmentVariable("SYSTEM_PULLREQUEST_TARGETBRANCH")) == null)
			{
				if ((branch = Environment.GetEnvironmentVariable("BUILD_SOURCEBRANCH")) == null)
				{
					var executionResult = ProcessHelper
						.Execute("git", "symbolic-ref --short HEAD", directory.FullName, 0);

					branch = executionResult?
						.FirstOrDefault();
				}
			}

			if (branch != null)
			{
				// The match is ordinal, so it is case-sensitive: "refs/heads/Release/1" matches
				// but "release/1" does not.
				result = branch.Contains("Release/", StringComparison.Ordinal);
			}
			return result;
		}
	}
}
