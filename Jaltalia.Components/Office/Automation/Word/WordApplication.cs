/*
 * Uses late-bound Word automation either to export a document to PDF or to open a file for editing
 * and wait until the user closes it. When Word is unavailable, EditAsync hands the file to the
 * shell instead. Otherwise it opens the document visibly and awaits the Close event that
 * WaitForCloseAsync hooks up. It then detaches that handler, waits for the file to unlock and
 * builds the edit result from the file info captured before opening.
 */
using Jaltalia.Diagnostics;
using Jaltalia.Io;
using Jaltalia.Office.Automation.Internal;
using Jaltalia.Runtime.InteropServices.Internal;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Jaltalia.Office.Automation.Word
{
    public sealed class WordApplication : OfficeApplication<WordApplication>
    {
        public static void ConvertToPdf(string sourceFilePath, string targetFilePath)
        {
            using (var word = new WordApplication())
            {
                dynamic document = word.Instance.Documents.Open(sourceFilePath);
                word.Instance.Visible = false;
                document.ExportAsFixedFormat(targetFilePath, WordExportFormatOption.Pdf, false,
                    WordExportOptimizeForOption.Print, WordExportRangeOption.AllDocument, 1, 1,
                    WordExportItemOption.DocumentContent, true, true, WordExportBookmarkOption.CreateNoBookmarks,
                    true, true, false);
                word.Instance.Quit();
            }
        }

        public static async Task<Jaltalia.ComponentModel.EditDocumentResult> EditAsync(string filePath)
        {
            if (!IsAvailable)
                return await ShellHelper.OpenFileAsync(filePath).ConfigureAwait(false);

            using (var word = new WordApplication())
            {
                FileInfo info;

                info = new FileInfo(filePath);
                // Refresh loads the file's current attributes before Word opens the file.
                info.Refresh();

                using (ComWrapper<dynamic> document = new ComWrapper<dynamic>(word.Instance.Documents.Open(filePath)))
                {
                    word.Instance.Visible = true;
                    word.Instance.Activate();

                    Action cleanup = await WaitForCloseAsync(document).ConfigureAwait(false);
                    // The Close handler is removed only after the event has fired, through the
                    // action carried back by the task.
                    cleanup?.Invoke();
                }

                await FileHelper.WaitForUnlockAsync(info).ConfigureAwait(false);

                return FileHelper.GetEditResult(info);
            }
        }

        private static Task<Action> WaitForCloseAsync(ComWrapper<dynamic> document)
        {
            var result = new System.Threading.Tasks.TaskCompletionSource<Action>(TaskCreationOptions.None);

            Action cleanup = null;
            // The lambda reads cleanup only when Close fires. By then cleanup has been assigned
            // below, so the task completes with the handler-removal action rather than null.
            Delegate onClosed = new Action(() => result.SetResult(cleanup));
            var eventInfo = new ComAwareEventInfo(typeof(Jaltalia.Office.Automation.Word.Internal.IDocumentEvents2Event), "Close");
            eventInfo.AddEventHandler(document.Instance, onClosed);

            cleanup = new Action(
                () => eventInfo.RemoveEventHandler(document.Instance, onClosed));
            return result.Task;
        }
    }
}
