namespace Jaltalia.Io;

using System.Diagnostics.CodeAnalysis;
using System.Text;
using Internal;
using Diagnostics;

/// <summary>
/// A filesystem search for one or more files.
/// </summary>
/// <example>
/// The following would list each of the `.txt` files
/// in the _output_ directory of the Currently Executing Assembly.
/// <code>
/// var directory = Path.GetDirectoryName(
/// 	Assembly.GetExecutingAssembly().Location
/// );
/// var finder = new FileFinder
/// {
/// 	FileMask = "*.txt",
/// 	SearchDirectory = directory,
/// };
/// finder.Find();
/// foreach (var filepath in finder.Files)
/// 	Console.WriteLine(filepath);
/// </code>
/// </example>
public sealed class FileFinder
{
	static readonly JaltaliaLog logger = new(typeof(FileFinder));
	/// <summary>
	/// Resolved on each call, so the lookup reflects the main assembly at the time of the search
	/// rather than at type load.
	/// </summary>
	static Func<string> getMainDirectory = () => Path.GetDirectoryName(EnvironmentHelper.MainAssembly.Location);

	const string ExecutableExtension = ".exe";
	const string DynamicLibraryExtension = ".dll";

	/// <summary>
	/// Search for-all files (<c>*.*</c>) in the search directory.
	/// </summary>
	public const string AllFiles = "*.*";

	/// <summary>
	/// Initializes a new instance of the <see cref="FileFinder"/> class that searches for <see cref="AllFiles"/>.
	/// </summary>
	public FileFinder() => FileMask = AllFiles;

	/// <summary>
	/// Gets or sets the search filter.
	/// </summary>
	/// <value>
	/// The search pattern; "*.*" aka <see cref="AllFiles">AllFiles</see> (the default) means every file in the
	/// directory.
	/// </value>
	public string FileMask { get; set; }

	/// <summary>
	/// Gets or sets the search directory.
	/// </summary>
	/// <value>
	/// The folder to search.
	/// </value>
	public string SearchDirectory { get; set; } = string.Empty;

	/// <summary>
	/// Gets the matching filter found in the directories specified.
	/// </summary>
	/// <value>
	/// A list of the matching file names from the search.
	/// </value>
	/// <remarks>
	/// The search is done inside the <see cref="Find">Find()</see> method.
	/// </remarks>
	public IEnumerable<string> Files { get; private set; } = Array.Empty<string>();

	/// <summary>
	/// Gets or sets a value determining the kind of files that are found through this instance.
	/// </summary>
	/// <value>
	/// The <see cref="FileFindOptions">options</see> that are currently being used by this instance
	/// when the <see cref="Find">Find()</see> method is called.
	/// </value>
	/// <example>
	/// The following shows how this public field can be set.
	/// The <see cref="Find">Find()</see> method then builds
	/// the list used when returning the list in the <see cref="Files">Files</see> property.
	/// <code>
	/// search.Options = FileFindOptions.AddDirectory |
	/// 	FileFindOptions.SearchSubdirectories;
	/// search.Find();
	/// </code>
	/// Thus the above would search the subdirectories too
	/// and retain the full path of each file found.
	/// </example>
	public FileFindOptions Options { get; set; }

	/// <summary>
	/// Gets or sets a value determining the search result entries in the <see cref="Files">Files</see> list.
	/// </summary>
	/// <value>
	/// The sort order to apply when the <see cref="Find">Find()</see> method returns.
	/// </value>
	/// <example>
	/// The following would list each of the `.txt` files
	/// in the _output_ directory of the Currently Executing Assembly.
	/// <code>
	/// var directory = Path.GetDirectoryName(
	/// 	Assembly.GetExecutingAssembly().Location
	/// );
	/// var finder = new FileFinder
	/// {
	/// 	FileMask = "*.txt",
	/// 	SearchDirectory = directory,
	/// 	SortOrder = FileSortOrder.Time,
	/// };
	/// finder.Find();
	/// foreach (var filepath in finder.Files)
	/// 	Console.WriteLine(filepath);
	/// </code>
	/// </example>
	public FileSortOrder SortOrder { get; set; }

	/// <summary>
	/// Search roots in the order they are scanned; the start directory is always first, then
	/// subdirectories in depth-first order.
	/// </summary>
	readonly List<string> directories = new();
	/// <summary>
	/// Keyed by the reported name, so with AddDirectory off two folders holding the same file name
	/// collide and only the first one found is kept.
	/// </summary>
	readonly Dictionary<string, FileEntry> files = new();

	/// <summary>
	/// Builds and executes the search queries for the <see cref="Files">Files</see> property.
	/// </summary>
	/// <returns>
	/// If at least one match found in the directories found matching the <see cref="FileMask">FileMask</see>
	/// and <see cref="Options">Options</see>, then <c>true</c> is returned; if nothing is found, <c>false</c>.
	/// </returns>
	/// <exception cref="IOException">An I/O error occurred.</exception>
	/// <exception cref="PathTooLongException">Exceeds the obsolete MAX_PATH limit of 260 characters.</exception>
	public bool Find()
	{
		// Clears every result of an earlier call so one instance can run Find repeatedly with
		// changed settings.
		files.Clear();
		Files = Array.Empty<string>();
		directories.Clear();
		directories.Add(SearchDirectory);

		// Subdirectories are collected up front, before any file is read, so the whole tree is
		// walked even when StopAfterFirstHit ends the search in the start directory.
		if (Options.HasFlag(FileFindOptions.SearchSubdirectories))
			DoReadDirectories(SearchDirectory);

		bool singleHitOnly = Options.HasFlag(FileFindOptions.StopAfterFirstHit);

		foreach (string folder in directories)
		{
			DoReadFiles(folder, singleHitOnly);

			// On an early stop Files is left unsorted; with a single hit there is nothing to
			// order.
			if (singleHitOnly && files.Count > 0)
			{
				Files = files.Keys;
				return true;
			}
		}

		// SortFiles returns a deferred query over the dictionary, so Files is evaluated when
		// enumerated and sees the dictionary as it is then; a later Find clears it.
		Files = SortFiles();

		return files.Count > 0;
	}

	/// <summary>
	/// Will attempt to find the specified application; can be run in a separate thread.
	/// </summary>
	/// <param name="applicationName">
	/// An application to find.
	/// The <c>.exe</c> is appended if the provided
	/// <paramref name="applicationName"/> does not end with that extension.
	/// </param>
	/// <param name="applicationLocation">
	/// Normally publish folders are tiered; the first is the primary location where
	/// the executable should be found.  However, some publish
	/// output places the executable in a self-contained folder.  If
	/// so, search until the executable is found.
	/// </param>
	/// <returns>True if the executable application is found; and the out paramter <paramref name="applicationLocation"/> has a valid path.</returns>
	/// <exception cref="IOException">A general <see cref="IOException"/> when and error occurs during the search.</exception>
	public static bool TryFindApplication(
		string applicationName,
		[MaybeNullWhen(false), NotNullWhen(true)] out string? applicationLocation
	)
	{
		logger.InfoFormat(nameof(TryFindApplication) + "({0})", applicationName);
		// Compared case-insensitively, so "tool.EXE" keeps its extension while "tool" becomes
		// "tool.exe".
		if (!ExecutableExtension.Equals(Path.GetExtension(applicationName), StringComparison.OrdinalIgnoreCase))
			applicationName += ExecutableExtension;

		// A relative name resolves against the current working directory, so this first check
		// covers both full paths and names relative to it.
		var applicationInfo = new FileInfo(applicationName);

		if (applicationInfo.Exists)
		{
			applicationLocation = applicationInfo.FullName;
			return true;
		}

		// Any folder part is dropped here; the later searches match the bare file name only.
		applicationName = Path.GetFileName(applicationName);
		var moduleSearch = TryFindModule(getMainDirectory(), applicationName, FindModuleOptions.FindApplication);

		logger.InfoFormat(nameof(TryFindApplication) + "({0}): {1}", applicationName, moduleSearch);
		if (moduleSearch.WasModuleFound)
		{
			applicationLocation = moduleSearch.ModuleName;
			return true;
		}

		// Search the PATH last
		StringBuilder filename = new(255);
		// Passes the builder capacity as the buffer size; the native call returns the length
		// written, zero when nothing is found.
		var count = Jaltalia.Internal.NativeMethods.SearchPath(null, applicationName, null, filename.Capacity, filename, null);

		if (count != 0)
		{
			// The result is checked on disk again before it is accepted.
			applicationLocation = filename.ToString(0, count);

			if (File.Exists(applicationLocation))
				return true;
		}

		applicationLocation = null;
		return false;
	}

	/// <summary>
	/// Will attempt to find the specified managed library.
	/// </summary>
	/// <param name="libraryName">
	/// A library to find.
	/// The <c>.dll</c> is appended if the provided
	/// <paramref name="libraryName"/> does not end with that extension.
	/// </param>
	/// <param name="libraryLocation">
	/// Outputs the <c>.dll</c> location if found; otherwise a <c>null</c> value.
	/// </param>
	/// <returns>True if found; false otherwise.</returns>
	public static bool TryFindLibrary(string libraryName, [MaybeNullWhen(false), NotNullWhen(true)] out string? libraryLocation)
	{
		logger.InfoFormat(nameof(TryFindLibrary) + "({0})", libraryName);
		if (!DynamicLibraryExtension.Equals(Path.GetExtension(libraryName), StringComparison.OrdinalIgnoreCase))
			libraryName += DynamicLibraryExtension;

		// The extension was already forced to ".dll" above, so ChangeExtension only normalises its
		// casing.
		var moduleSearch = TryFindModule(getMainDirectory(), Path.ChangeExtension(libraryName, DynamicLibraryExtension), FindModuleOptions.FindModule);

		logger.InfoFormat(nameof(TryFindLibrary) + "({0}): {1}", libraryName, moduleSearch);
		libraryLocation = moduleSearch.WasModuleFound ? moduleSearch.ModuleName : null;
		return moduleSearch.WasModuleFound;
	}

	/// <summary>
	/// Searches the <paramref name="startPath"/> directory for the specified <paramref name="moduleName"/>, which should be an application or dynamic library.
	/// </summary>
	/// <param name="startPath">The search directory.</param>
	/// <param name="moduleName">The partial or full name of the module to find</param>
	/// <param name="options">The places to search.</param>
	/// <returns>Returns a <see cref="TryFindModuleResult"/> telling whether and where the file is found.</returns>
	/// <remarks>
	/// If found, the result will contain the full path of the file.
	/// Depending on <paramref name="options"/>, the method will first search the provided <paramref name="startPath"/>, next its
	/// sub-directories, then last the parent of the provided <paramref name="startPath"/>, unless that parent is a root directory.
	/// </remarks>
	/// <exception cref="PathTooLongException">
	/// If the path exceeds the system-defined maximum length.
	/// </exception>
	internal static TryFindModuleResult TryFindModule(string startPath, string moduleName, FindModuleOptions options)
	{
		FileFinder search = new() { FileMask = moduleName, SearchDirectory = startPath };
		// Every stage keeps full paths and stops at the first hit, so Files.First() below is a
		// complete path.
		FileFindOptions fileFindOptions = FileFindOptions.AddDirectory | FileFindOptions.StopAfterFirstHit;
		bool found = false;

		if (options.HasFlag(FindModuleOptions.SearchDirectory))
		{
			search.Options = fileFindOptions;
			found = search.Find();
		}

		// Re-runs the search with subdirectories; the start directory is scanned again because
		// Find always includes it.
		if (!found && options.HasFlag(FindModuleOptions.SearchSubdirectories))
		{
			search.Options = fileFindOptions | FileFindOptions.SearchSubdirectories;
			found = search.Find();
		}

		// Either parent flag enables the parent search; only SearchParentSubdirectories adds its
		// subtree.
		if (!found && EnumExtensions.AnySet(options, FindModuleOptions.SearchParentDirectory | FindModuleOptions.SearchParentSubdirectories))
		{
			// Search the directory above start
			search.SearchDirectory = Directory.GetParent(startPath)!.FullName;

			// Would check through the whole file system, so skip
			if (!IoHelper.IsRootDirectory(search.SearchDirectory))
			{
				search.Options = fileFindOptions;

				if (options.HasFlag(FindModuleOptions.SearchParentSubdirectories))
					search.Options |= FileFindOptions.SearchSubdirectories;

				found = search.Find();
			}
		}

		// found is only true when Find saw at least one file, so First() cannot run on an empty
		// sequence here.
		return !found ? TryFindModuleResult.NotFound : new TryFindModuleResult(search.Files.First());
	}

	/// <summary>
	/// Both filters are opt-in; with neither flag set every file passes without touching the disk.
	/// </summary>
	bool CanAddFile(string fileName)
	{
		bool archiveNotSet = !Options.HasFlag(FileFindOptions.OnlyWithArchiveBit);
		bool onlyWritable = Options.HasFlag(FileFindOptions.OnlyWritable);

		if (archiveNotSet && !onlyWritable)
			return true;

		var canAdd = true;

		if (!archiveNotSet)
		{
			var fa = File.GetAttributes(fileName);
			canAdd = fa.HasFlag(FileAttributes.Archive);
		}

		var notReadOnly = true;

		if (onlyWritable)
			notReadOnly = IsWritable(fileName);

		if (!archiveNotSet && onlyWritable)
			return notReadOnly && canAdd;

		if (!archiveNotSet)
			return canAdd;

		// Reached only when OnlyWritable is set and the archive filter is not, so this returns
		// notReadOnly.
		return onlyWritable ? notReadOnly : false;
	}

	/// <summary>
	/// Recursive; depth equals the folder nesting, and an unreadable folder is logged and skipped
	/// without stopping its siblings.
	/// </summary>
	void DoReadDirectories(string directoryPath)
	{
		try
		{
			// Add any subdirectories first then look
			// deeper in the next search
			foreach (string directory in Directory.GetDirectories(directoryPath))
			{
				directories.Add(directory);
				DoReadDirectories(directory);
			}
		}
		catch (DirectoryNotFoundException)
		{
			// swallow; skip to search the next folder
		}
		catch (UnauthorizedAccessException ue)
		{
			logger.Warn(nameof(DoReadDirectories), ue);
		}
	}

	void DoReadFiles(string directoryPath, bool stopAfterFirstHit)
	{
		try
		{
			// The mask is applied by Directory.GetFiles, which returns the whole list before
			// filtering starts.
			foreach (string filePath in Directory.GetFiles(directoryPath, FileMask))
			{
				if (!CanAddFile(filePath))
					continue;

				var name = Path.GetFileName(filePath);
				var fileName = (Options & FileFindOptions.AddDirectory) == FileFindOptions.AddDirectory
				  ? filePath : name;

				if (files.ContainsKey(fileName))
					continue;

				// File details are read only for sorts beyond Name; None and Name store a null
				// entry, which SortFiles never dereferences for those orders.
				if (SortOrder > FileSortOrder.Name)
					files.Add(fileName, new FileEntry(filePath, SortOrder));
				else
					files.Add(fileName, null);

				// Stops after the first accepted file in this folder; Find then ends the whole
				// search.
				if (stopAfterFirstHit)
					return;
			}
		}
		catch (DirectoryNotFoundException)
		{
			// swallow; skip to search the next folder
		}
		catch (UnauthorizedAccessException ue)
		{
			logger.Warn(nameof(DoReadFiles), ue);
		}
	}

	static bool IsWritable(string fileName)
	{
		bool isReadOnly = File.GetAttributes(fileName).HasFlag(FileAttributes.ReadOnly);

		if (isReadOnly)
			return false;

		try
		{
			// Opening for write proves the file is not locked by another writer; the handle is
			// closed straight away.
			var stream = File.Open(fileName, FileMode.Open, FileAccess.Write, FileShare.Read);
			stream.Close();
			return true;
		}
		catch (IOException)
		{
			return false;
		}
		catch (UnauthorizedAccessException)
		{
			return false;
		}
	}

	IEnumerable<string> SortFiles()
	{
#pragma warning disable IDE0010 // Add missing cases; done performance reasons
		// Ordering is ascending for every key; Name compares full paths when AddDirectory is set.
		IEnumerable<string> resultList = SortOrder switch
		{
			FileSortOrder.None => files.Keys,
			FileSortOrder.Name => from file in files orderby file.Key select file.Key,
			FileSortOrder.Time => from file in files orderby file.Value!.FileTime select file.Key,
			FileSortOrder.Size => from file in files orderby file.Value!.FileSize select file.Key,
			FileSortOrder.Extension => from file in files orderby file.Value!.Extension select file.Key,
			_ => throw BasicExceptionBuilder.SwitchClauseDefaultError(SortOrder),
		};
#pragma warning restore IDE0010
		return resultList;
	}
}
