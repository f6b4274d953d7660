namespace Jaltalia.Net;

/// <summary>
/// Defines the valid values for the type of an entity found on an FTP server.
/// </summary>
public enum FtpObjectType
{
	/// <summary>
	/// The type of the entity could not be determined. This value should not be seen.
	/// </summary>
	Unknown,

	/// <summary>
	/// The entity is a directory.
	/// </summary>
	Directory,

	/// <summary>
	/// The enity is a file.
	/// </summary>
	File,

	/// <summary>
	/// The enity is a link to another file or directory.
	/// </summary>
	Link
}
