/*
 * Column-bound item located by index that can be removed or shifted left.
 */
namespace Jaltalia.Office.Excel.Internal
{
    internal interface IExcelColumnSupport
    {
        int ColumnIndex { get; }

        void Remove();

        void ShiftLeft(int offset);
    }
}
