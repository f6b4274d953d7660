/*
 * Data contract namespace shared by printing types such as ReportExportFormat.
 */
namespace Jaltalia.Printing
{
    internal static class PrintingContract
    {
        internal const string Namespace = "http://jaltalia.example/Printing";
    }
}
