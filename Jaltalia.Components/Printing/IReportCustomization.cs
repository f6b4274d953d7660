namespace Jaltalia.Printing
{
    using System.IO;

    /// <summary>
    /// customization for reports.
    /// </summary>
    public interface IReportCustomization
    {
        /// <summary>
        /// creates the customization data as <see cref="T:System.IO.Stream"/> to be loaded through off-the-shelf
        /// API functions.
        /// </summary>
        /// <returns>A <see cref="T:System.IO.Stream"/> of a (serialized) report template.</returns>
        Stream CreateDataStream();
    }
}
