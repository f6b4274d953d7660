/*
 * Opens a file in Excel for interactive editing and returns only after the user closes it. When
 * Excel automation is not available, the path goes to OpenFileAsync instead. Otherwise OpenFile
 * gets a workbook through an automation instance, and EditAsync makes Excel visible, activates the
 * workbook and awaits WaitForCloseAsync. Both COM wrappers are disposed before the method waits
 * for the file to be unlocked and builds the edit result.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Jaltalia.ComponentModel;
using Jaltalia.Diagnostics;
using Jaltalia.Io;
using Jaltalia.Office.Automation.Excel.Internal;
using Jaltalia.Office.Automation.Internal;
using Jaltalia.Runtime.InteropServices.Internal;

namespace Jaltalia.Office.Automation.Excel;

public sealed partial class ExcelApplication : OfficeApplication<ExcelApplication>
{
    /// <summary>
    /// HRESULT that COM returns when the server rejects an incoming call; OpenFile's retry filter
    /// matches on it.
    /// </summary>
    private const int RPC_E_CALL_REJECTED = unchecked((int)0x80010001);

    public ExcelApplication(bool forceNewInstance) : base(forceNewInstance) {}

    public static async Task<EditDocumentResult> EditAsync(string filePath)
    {
        if (!IsAvailable)
        {
            return await filePath.OpenFileAsync().ConfigureAwait(false);
        }

        var file = new FileInfo(filePath);
        // Reloads the cached attributes so this FileInfo describes the file before Excel opens it.
        file.Refresh();

        ComWrapper<object> workbook = OpenFile(filePath, out var excel);
        using (excel)
        using (workbook)
        {
            // Set the instance of the application to be visible and activate the workbook 
            ((dynamic)excel.Instance).Visible = true;
            ((dynamic)workbook.Instance).Activate();
            await WaitForCloseAsync(workbook).ConfigureAwait(false);
        }

        // Runs after the using blocks, so the COM wrappers are already released when the wait for
        // the file lock starts.
        await file.WaitForUnlockAsync().ConfigureAwait(false);
        return file.GetEditResult();
    }

    [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope")]
    private static ComWrapper<object> OpenFile(string filePath, out ExcelApplication excel)
    {
        excel = new ExcelApplication(false);

        try
        {
            return OpenFileCore(excel, filePath);
        }
        catch (COMException ex) when (ex.HResult is RPC_E_CALL_REJECTED)
        {
            // The rejecting instance is released and replaced by one created with forceNewInstance
            // true, which skips attaching to the running Excel; a second failure propagates to the
            // caller.
            excel.Dispose();
            excel = new ExcelApplication(true);

            return OpenFileCore(excel, filePath);
        }
    }

    private static Task<object> WaitForCloseAsync(ComWrapper<object> workbook)
    {
        var source = new TaskCompletionSource<object>(TaskCreationOptions.None);

        // The task completes only when the monitor raises WorkbookClosed; if that event never
        // fires, the await in EditAsync never returns.
        new WorkbookClosedMonitor((dynamic)workbook.Instance).WorkbookClosed += (EventHandler)((s, e) => source.SetResult(null!));

        return source.Task;
    }
}
