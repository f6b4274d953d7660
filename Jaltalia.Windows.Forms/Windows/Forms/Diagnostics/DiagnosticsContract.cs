/*
 * Data-contract namespace for diagnostics types, used by FormMonitoringEntryType.
 */
namespace Jaltalia.Windows.Forms.Diagnostics
{
    internal static class DiagnosticsContract
    {
        internal const string Namespace = @"http://jaltalia.example/Jaltalia/Forms/Diagnostics";
    }
}
