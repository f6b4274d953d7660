namespace Jaltalia.Office.Word
{
    /// <summary>
    /// Used to marshal <see cref="T:Microsoft.Office.Interop.Word.WdCellVerticalAlignment"/>
    /// to eliminate COM references from outside Word assembly wrapper.
    /// </summary>
    public enum WordVerticalAlignment
    {
        /// <summary>
        /// Top is zero, so an unassigned alignment value equals Top.
        /// </summary>
        Top = 0,
        Center = 1,
        Bottom = 2
    }
}
