/*
 * Lists three choices after a file export: export only, open the file, or open it read-only.
 */
namespace Jaltalia.Diagnostics;

public enum FileExportOption
{
	ExportOnly,
	OpenFile,
	OpenFileReadOnly
}
