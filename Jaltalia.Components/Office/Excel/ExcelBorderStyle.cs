/*
 * Border styles with explicit values that do not rise with line thickness.
 */
namespace Jaltalia.Office.Excel
{
    public enum ExcelBorderStyle
    {
        None = 0,

        Hair = 7,

        Thin = 1,

        Thick = 5
    }
}
