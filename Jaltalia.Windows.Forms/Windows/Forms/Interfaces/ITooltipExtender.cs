namespace Jaltalia.Windows.Forms.Interfaces
{
    /// <summary>
    /// Takes no arguments; the implementer finds the tooltip it extends.
    /// </summary>
    internal interface ITooltipExtender
    {
        /// <summary>
        /// Extends the tooltip.
        /// </summary>
        void ExtendTooltip();
    }
}
