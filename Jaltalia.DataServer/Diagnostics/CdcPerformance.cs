/*
 * Declares the change data capture performance counters: changed records as a per-second rate, and
 * the size of the capture queue.
 */
using System.Diagnostics;

using Jaltalia.Diagnostics;

namespace Jaltalia.Data.Server.Diagnostics
{
    [JaltaliaPerformanceCategory("Data Access ChangeDataCapturing")]
    public enum CdcPerformance
    {
        [JaltaliaPerformanceCounter("Changed Records per Second", "Anzahl der geänderten Zeilen pro Sekunde", PerformanceCounterType.RateOfCountsPerSecond32)]
        ChangedRecordsPerSecond,

        [JaltaliaPerformanceCounter("Queue Size", "Größe der Warteschlange für das CDC")]
        QueueSize
    }
}
