namespace Jaltalia.Office.Word
{
    using System;

    /// <summary>
    /// defines which table borders to draw. Supports bitwise combinations.
    /// Members documented according WdBorderType
    /// </summary>
    [Flags]
    public enum WordTableBorders
    {
        None = 0,

        ////wdBorderLeft + wdBorderRight + wdBorderTop + wdBorderBottom
        Outer = 1,

        ////wdBorderHorizontal + wdBorderVertical
        Inner = 2,

        /// <summary>
        /// All combines both flags, so test with HasFlag or a mask rather than equality.
        /// </summary>
        All = Outer + Inner
    }
}
