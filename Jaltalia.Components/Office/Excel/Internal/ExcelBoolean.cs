namespace Jaltalia.Office.Excel.Internal
{
    /// <summary>
    /// Defines possible Excel results of boolean formulas.
    /// </summary>
    internal enum ExcelBoolean
    {
        /// <summary>
        /// False is zero, so the default of this enum is False.
        /// </summary>
        False,
        True
    }
}
