namespace Jaltalia.DirectoryServices;

/// <summary>
/// Specifies the range of entries to be searched.
/// </summary>
public enum SearchScope
{
	/// <summary>
	/// Search only the base object. The maximum number of results returned
	/// is one.
	/// </summary>
	Base,

	/// <summary>
	/// Search for all child objects immediately subordinate to the base
	/// object, but do not include the base object.
	/// </summary>
	OneLevel,

	/// <summary>
	/// Search for the base object and all child objects contained within the
	/// base object to all levels.
	/// </summary>
	Subtree
}
