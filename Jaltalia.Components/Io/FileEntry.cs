/*
 * Keeps the one file attribute that the sort order asks for: creation time in ticks, length in
 * bytes or extension, while the other two stay 0 or empty.
 */
using System;
using System.IO;

namespace Jaltalia.Io
{
    internal sealed class FileEntry
    {
        internal String Extension { get; } = String.Empty;

        internal Int64 FileSize { get; }

        internal Int64 FileTime { get; }

        internal FileEntry(String fileName, FileSortOrder sortOrder)
        {
            if (sortOrder == FileSortOrder.Time)
            {
                FileTime = File.GetCreationTime(fileName).Ticks;
            }
            else if (sortOrder == FileSortOrder.Size)
            {
                FileSize = new FileInfo(fileName).Length;
            }
            else if (sortOrder == FileSortOrder.Extension)
            {
                // Includes the leading dot, for example ".txt", and is empty when the name has no
                // extension.
                Extension = Path.GetExtension(fileName);
            }
        }
    }
}
