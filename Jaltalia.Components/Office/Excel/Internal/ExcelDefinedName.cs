/*
 * Holds reserved defined-name strings used for workbook print title ranges.
 */
namespace Jaltalia.Office.Excel.Internal
{
    internal static class ExcelDefinedName
    {
        internal const string PrintTitles = "_xlnm.Print_Titles";
    }
}
