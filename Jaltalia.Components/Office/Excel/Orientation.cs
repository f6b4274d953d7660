namespace Jaltalia.Office.Excel
{
    using System.ComponentModel;

    /// <summary>
    /// Defines <seealso cref="T:Microsoft.Office.Interop.Excel.XlPageOrientation"/> independently from COM.
    /// </summary>
    public enum Orientation
    {
        /// <summary>
        /// None is hidden from IntelliSense and is the unassigned default.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        None = 0,

        Portrait = 1,

        Landscape = 2
    }
}
