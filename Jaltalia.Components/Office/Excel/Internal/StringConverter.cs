/*
 * Identity converter: text passes through unchanged in both directions, nulls included, and every
 * string counts as valid.
 */
namespace Jaltalia.Office.Excel.Internal
{
    internal sealed class StringConverter : IExcelConverter<string>
    {
        internal static IExcelConverter<string> Instance { get; } = new StringConverter();

        string IExcelConverter<string>.ToValue(string value)
            => value;

        string IExcelConverter<string>.ToString(string value)
            => value;

        bool IExcelConverter<string>.IsValid(string value)
            => true;
    }
}
