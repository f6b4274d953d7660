/*
 * Lists the recognized import formats; Unknown is set to zero, so it is the enum's default value.
 */
namespace Jaltalia.Io;

public enum ImportFileType
{
	Unknown = 0,
	Bitmap,
	Excel,
	Gif,
	Jpeg,
	Pdf,
	Png,
	Text
}
