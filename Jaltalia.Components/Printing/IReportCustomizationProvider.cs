namespace Jaltalia.Printing
{
    /// <summary>
    /// Provides report customization.
    /// </summary>
    /// <remarks>
    /// Normally this is not done manually, but using a <see cref="T:Printing.v1.PrintingContext"/>
    /// that already contains a valid customization provider.
    /// <see cref="T:Printing.v1.PrintingContext.CreateIsolated(Jaltalia.Printing.IReportProvider)"/> and
    /// <see cref="M:Printing.v1.PrintingContext.CreateShared(Jaltalia.Printing.IReportProvider)"/> will
    /// both provide customizations according to established framework rules.
    /// </remarks>
    public interface IReportCustomizationProvider
    {
        /// <summary>
        /// Returns the report customization for the given report and layout.
        /// </summary>
        /// <param name="report">The report instance.</param>
        /// <param name="layout">The layout name.</param>
        IReportCustomization GetCustomization(IJaltaliaReport report, string layout);
    }
}
