/*
 * Starts files and URLs through the Windows shell, looks up the executable associated with a
 * file's extension, and creates shortcut files through COM. Opening, printing and URL display all
 * use Process with UseShellExecute set, either through the verb-based helper or by starting the
 * file directly. The two async open methods change the file's read-only attribute around the start
 * and reset it after a one-second delay, so callers must await them before the attribute settles.
 * The handler lookup queries the association twice: first for the buffer size, then for the text.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Jaltalia.ComponentModel;
using Jaltalia.Internal;
using IO = System.IO;

namespace Jaltalia.Diagnostics
{
    public static partial class ShellHelper
    {
        private const string VerbOpen = "open";
        private const string VerbPrint = "print";
        private const string DefaultBaseUrl = "http://";

        /// <summary>
        /// Used by both async open methods as the time the attribute is left in place after the
        /// file has been started.
        /// </summary>
        private static readonly TimeSpan setFileWritableDelay = TimeSpan.FromSeconds(1);

        private static readonly Type shellClass = Marshal.GetTypeFromCLSID(new Guid("13709620-C279-11CE-A49E-444553540000"));

        private static void ExecuteShellCommand(string filename, string action)
        {
            // The Process is disposed as soon as Start returns, which releases only the local
            // handle. The started program keeps running.
            using (Process application = new Process())
            {
                ExecuteShellCommandCore(application, filename, action);
            }
        }

        private static void ExecuteShellCommandCore(Process application, string filename, string action)
        {
            application.StartInfo.UseShellExecute = true;
            application.StartInfo.Verb = action;
            application.StartInfo.FileName = filename;
            application.Start();
        }

        [SuppressMessage("Microsoft.Design", "CA1054:UriParametersShouldNotBeStrings", MessageId = "0#", Justification = "MMu: Der Aufrufer hat im Normalfall nur einen String!")]
        public static void ShowUrl(string url)
        {
            ShellHelper.ExecuteShellCommand(CompleteUrl(url).ToString(), VerbOpen);
        }

        public static void OpenFile(string filename)
        {
            ProcessStartInfo pi = new ProcessStartInfo(filename) { UseShellExecute = true };
            // Process.Start can return null when the shell hands the file to an already running
            // process, so Dispose is null-conditional.
            Process.Start(pi)?.Dispose();
        }

        public static async Task OpenFileReadOnly(string filename)
        {
            IO.FileInfo fi = new IO.FileInfo(filename);
            bool oldValue = fi.IsReadOnly;
            try
            {
                fi.IsReadOnly = true;
                OpenFile(filename);
            }
            finally
            {
                // Only a flag that was clear on entry is reset, so a file that was already
                // read-only stays read-only. The delay keeps the file read-only while the
                // shell-started program opens it.
                if (!oldValue)
                {
                    await Task.Delay(setFileWritableDelay).ConfigureAwait(false);
                    fi.IsReadOnly = false;
                }
            }
        }

        public static async Task<EditDocumentResult> OpenFileAsync(this string filename)
        {
            IO.FileInfo fi = new IO.FileInfo(filename);
            bool oldValue = fi.IsReadOnly;
            try
            {
                OpenFile(filename);

                const int MaxTries = 100;
                // Polls up to 100 times at 10 ms intervals, about one second in total. Each pass
                // that still finds the file read-only clears the flag and waits again. The loop
                // ends once the flag reads clear.
                for (int i = 0; i < MaxTries; i++)
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(10)).ConfigureAwait(false);
                    if (!fi.IsReadOnly) { break; }
                    fi.IsReadOnly = false;
                }

                return EditDocumentResult.NothingChanged;
            }
            catch (Exception ex)
            {
                // Any failure, from the shell start or from the attribute writes, is rethrown
                // wrapped. The finally block still restores the attribute.
                throw new InvalidOperationException(ComponentErrors.OpenFileAsyncNotSupported, ex);
            }
            finally
            {
                // Puts back the attribute value from entry after one second, whether the open
                // succeeded or failed.
                await Task.Delay(setFileWritableDelay).ConfigureAwait(false);
                fi.IsReadOnly = oldValue;
            }
        }

        public static void PrintFile(string filename)
        {
            ExecuteShellCommand(filename, VerbPrint);
        }

        public static string GetFileHandler(string filename, string action)
        {
            string ret;
            // The bool result is dropped, so on failure the caller receives the empty string that
            // TryGetFileHandler assigns first.
            TryGetFileHandler(filename: filename, action: action, fileHandler: out ret);
            return ret;
        }


        private static bool TryGetFileHandler(string filename, string action, [NotNull] out string fileHandler)
        {
            fileHandler = string.Empty;

            string ext = IO.Path.GetExtension(filename);

            // The first call passes no buffer, so pcchOut receives the needed length. The code
            // expects 1 from this size query.
            uint pcchOut = 0;
            if (NativeMethods.AssocQueryString(NativeMethods.AssocF.None, NativeMethods.AssocStr.Executable, ext, action, null, ref pcchOut) != 1u)
            {
                return false;
            }

            StringBuilder pszOut = new StringBuilder((int)pcchOut);
            // The second call fills the buffer, with pcchOut serving as its capacity, and must
            // return 0.
            if (NativeMethods.AssocQueryString(NativeMethods.AssocF.None, NativeMethods.AssocStr.Executable, ext, action, pszOut, ref pcchOut) != 0u)
            {
                return false;
            }

            fileHandler = pszOut.ToString();

            return true;

        }

        public static void CreateShortcut(string shortcutPath, string targetPath, string description)
        {
            NativeMethods.IShellLink link = (NativeMethods.IShellLink)new NativeMethods.ShellLink();
            link.SetPath(targetPath);
            link.SetDescription(description);

            var file = (System.Runtime.InteropServices.ComTypes.IPersistFile)link;
            // Passing false tells the link object not to treat shortcutPath as its current file
            // after saving.
            file.Save(shortcutPath, false);
        }

    }

}
