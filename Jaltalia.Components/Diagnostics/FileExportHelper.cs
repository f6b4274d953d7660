/*
 * Creates an export file through ExportHelper.CreateExport, hands its full path to the caller's
 * export delegate and returns the file. The synchronous Execute blocks on the async path.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading.Tasks;
using Jaltalia.Internal;

namespace Jaltalia.Diagnostics
{
    public static class FileExportHelper
    {
        public static void Execute([Localizable(true)] string filename, Action<string> export, FileExportOption option = FileExportOption.OpenFileReadOnly)
        {
            // The task is waited on, so errors from the export reach this caller and
            // it returns after the export is done.
            ExecuteAsync(filename, export, option).GetAwaiter().GetResult();
        }

        public static async Task<System.IO.FileInfo> ExecuteAsync([Localizable(true)] string filename, Action<string> export, FileExportOption option = FileExportOption.OpenFileReadOnly)
        {
            JaltaliaAssert.IsNotNull(filename, nameof(filename));
            JaltaliaAssert.IsNotNull(export, nameof(export));

            var file = await ExportHelper.CreateExport(filename, option).ConfigureAwait(false);

            try
            {
                export(file.FullName);
            }
            catch(Exception exception)
            {
                // A failure in the delegate is wrapped with a message naming the file and keeps
                // the original as the inner exception; failures in CreateExport pass through
                // unwrapped.
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, ComponentErrors.ExportFailed, file.Name), exception);
            }

            return file;
        }
    }
}
