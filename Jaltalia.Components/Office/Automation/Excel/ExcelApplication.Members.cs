using Jaltalia.Runtime.InteropServices.Internal;

namespace Jaltalia.Office.Automation.Excel;

public sealed partial class ExcelApplication
{
    /// <summary>
    /// Opens the workbook in the application.
    /// </summary>
    private static ComWrapper<object> OpenFileCore(ExcelApplication excel, string filePath)
        => new ComWrapper<object>(((dynamic)excel.Instance).Workbooks.Open(filePath));
}
