namespace Jaltalia.Office.Excel
{
    using System.ComponentModel;

    /// <summary>
    /// Defines header/footer section options.
    /// </summary>
    /// <remarks>
    /// Only TEXT may be selected for the ENTIRE header/footer.
    /// Otherwise: no sanity is guaranteed.
    /// </remarks>
    public enum SectionContentType
    {
        /// <summary>
        /// None is zero and hidden, so unset section content reads as None.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        None,

        Date,

        PageNumber,

        Text
    }
}
