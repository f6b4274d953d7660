namespace Jaltalia.Printing
{
    /// <summary>
    /// Provides methods for archiving report.
    /// </summary>
    public interface IReportArchiveProvider
    {
        /// <summary>
        /// Gets the source object together with the report built for it.
        /// </summary>
        void Archive(object printable, IJaltaliaReport report);
    }
}
