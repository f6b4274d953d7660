namespace Jaltalia.Io;

using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

using Microsoft.IO;

/// <summary>
/// Some _static' methods are located here in this class.
/// </summary>
public static class IoHelper
{
	/// <summary>
	/// Static regex, so can take advantage of compiled state as time permits.
	/// </summary>
	static readonly Regex findMultipleUnderlines = new("_{2,}",
		RegexOptions.Compiled
	);

	/// <summary>
	/// Characters that are not valid in file names concat with space (' ') with underline.
	/// </summary>
	static readonly IEnumerable<char> extendedInvalidFilenameChars = Path.GetInvalidFileNameChars().Concat(' ').ToList();

	/// <summary>
	/// Indexed by the power of 1024, so the table covers values up to long.MaxValue, which lands in
	/// EB.
	/// </summary>
	static readonly string[] sizeUnits =
	{
		"B", "KB", "MB", "GB", "TB", "PB", "EB",
	};

	/// <summary>
	/// One manager shared by every stream this class creates, so their pooled blocks are reused
	/// across callers.
	/// </summary>
	static readonly RecyclableMemoryStreamManager defaultStreamManager = new();

	/// <summary>
	/// Rents the specified minimum length.
	/// </summary>
	/// <remarks>
	/// Array memory cache rent - do not use.
	/// </remarks>
	/// <typeparam name="T">The array type.</typeparam>
	/// <param name="minimumLength">The minimum length.</param>
	/// <returns>A pooled array of at least <paramref name="minimumLength"/> elements.</returns>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public static T[] Rent<T>(this int minimumLength) => System.Buffers.ArrayPool<T>.Shared.Rent(minimumLength);

	/// <summary>
	/// Returns a rented array to the pool.
	/// </summary>
	/// <remarks>
	/// Array memory cache rent - do not use.
	/// <code>
	/// byte[] buffer = Rent&lt;byte&gt;(8000);
	/// try
	/// {
	/// 	return DoIO(buffer);
	/// }
	/// finally
	/// {
	/// 	Return(buffer);
	/// }
	/// </code>
	/// </remarks>
	/// <typeparam name="T">The input array.</typeparam>
	/// <param name="array">The array.</param>
	/// <param name="clearArray">Whether the array is cleared before it is returned.</param>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public static void Return<T>(this T[] array, bool clearArray = true) => System.Buffers.ArrayPool<T>.Shared.Return(array, clearArray);

	/// <summary>
	/// Creates the recyclable memory stream.
	/// </summary>
	/// <param name="tag">A tag identifying the stream.</param>
	/// <param name="requestedSize">The initial requested size.</param>
	/// <inheritdoc cref="Rent{T}(int)" path="//remarks" />
	[EditorBrowsable(EditorBrowsableState.Never)]
	public static MemoryStream CreateRecyclableMemoryStream(string? tag = null, int requestedSize = 0) => new RecyclableMemoryStream(defaultStreamManager, tag, requestedSize);

	public static string GetLocalPath(string uncFilename)
	{
		Uri local = new(uncFilename);
		// LocalPath leaves out the fragment, so a '#' in a file name would be lost without
		// appending it back.
		return local.LocalPath + local.Fragment;
	}

	/// <summary>
	/// Determines whether the specified path is an existing root directory, for example "C:\".
	/// The directory must exist, which is checked using <see cref="Directory.Exists(string)"/>.
	/// </summary>
	public static bool IsRootDirectory(string? path)
	{
		// Length 3 matches drive roots such as "C:\"; a UNC share root or "/" is not recognised.
		return !path.IsNullOrEmpty() && Directory.Exists(path) && path.Length == 3;
	}

	/// <summary>
	/// Replaces characters in <c>value</c> that are illegal in file names,
	/// and spaces, with an underline; runs of underlines are collapsed into one.
	/// </summary>
	/// <param name="value">The data to replace illegal path characters.</param>
	/// <remarks>
	/// <para>
	/// Note the characters that are not allowed for file names can be found at
	/// <a href="https://learn.microsoft.com/en-us/dotnet/standard/io/file-path-formats#device-paths"/>
	/// which also includes specific details needed to double check for more advanced
	/// file path formats.
	/// </para>
	/// <para>
	/// <b>Use this method with caution if working with file paths.</b>
	/// Directory separators are replaced as well.
	/// </para>
	/// </remarks>
	public static string ReplaceInvalidFilenameChars(string value)
	{
		if (value == null)
			throw new ArgumentNullException(nameof(value));

		// Spaces and invalid characters become '_' first, then runs collapse, so "a  b" gives
		// "a_b" rather than "a__b".
		return findMultipleUnderlines.Replace(
			value.Replace(extendedInvalidFilenameChars, '_'),
			"_"
		);
	}

	// A 'failsafe' check that the path is usable before it is passed on
	internal static bool IsValidPath(string path)
	{
		if (path.IsNullOrWhiteSpace())
			return false;

		// Requires at least one directory separator, so a bare file name is rejected even when it
		// is otherwise valid.
		return (path.Length > 260)
			? false : path.Contains(Path.DirectorySeparatorChar, StringComparison.Ordinal);
	}

	/// <summary>
	/// Returns byte size as string:
	/// </summary>
	/// <param name="byteCount">The number of bytes.</param>
	/// <returns>The size with its unit, or <c>null</c> when <paramref name="byteCount"/> has no value.</returns>
	/// <exception cref="ArgumentOutOfRangeException">When <paramref name="byteCount"/> is negative.</exception>
	public static string? BytesAsString(long? byteCount)
	{
		if (!byteCount.HasValue)
			return null;

		if (byteCount < 0)
			throw new ArgumentOutOfRangeException(nameof(byteCount));

		if (byteCount == 0)
			return $"0 {sizeUnits[0]}";

		// The floor of log base 1024 chooses the unit: 1536 bytes gives magnitude 1, then 1536 /
		// 1024 rounds to "1.5 KB".
		int magnitude = Convert.ToInt32(Math.Floor(Math.Log(byteCount.Value, 1024)));
		// Invariant culture keeps '.' as the decimal separator whatever the user's locale.
		return $"{Math.Round(byteCount.Value / Math.Pow(1024, magnitude), 1).ToString(CultureInfo.InvariantCulture)} {sizeUnits[magnitude]}";
	}
};
