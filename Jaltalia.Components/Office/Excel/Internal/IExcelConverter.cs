/*
 * Converts typed values to and from cell text; IsValid tests text.
 */
namespace Jaltalia.Office.Excel.Internal
{
    internal interface IExcelConverter<TValue>
    {
        TValue ToValue(string value);

        string ToString(TValue value);

        bool IsValid(string value);
    }
}
