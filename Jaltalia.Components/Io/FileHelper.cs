using Jaltalia.ComponentModel;

namespace Jaltalia.Io;

/// <summary>
/// Helpers for files that another program edits.
/// </summary>
public static class FileHelper
{
    private static readonly TimeSpan pollInterval = TimeSpan.FromMilliseconds(500);

    /// <summary>
    /// Completes once the file can be opened exclusively, that is when no program holds it any more.
    /// </summary>
    public static async Task WaitForUnlockAsync(this FileInfo file)
    {
        while (IsLocked(file))
            await Task.Delay(pollInterval).ConfigureAwait(false);
    }

    /// <summary>
    /// Compares the last write time the file info holds (read before the edit) with the file's current one.
    /// </summary>
    public static EditDocumentResult GetEditResult(this FileInfo file)
    {
        var lastWriteTimeBefore = file.LastWriteTimeUtc;
        file.Refresh();
        return file.LastWriteTimeUtc != lastWriteTimeBefore ? EditDocumentResult.ChangedAndSaved : EditDocumentResult.NothingChanged;
    }

    private static bool IsLocked(FileInfo file)
    {
        if (!File.Exists(file.FullName))
            return false;

        try
        {
            using var stream = new FileStream(file.FullName, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            return false;
        }
        catch (IOException)
        {
            return true;
        }
    }
}
