/*
 * Declares a single performance counter: the per-second rate of SerializeObjects calls.
 */
using System.Diagnostics;

using Jaltalia.Diagnostics;

namespace Jaltalia.Data.Server.Diagnostics
{
    [JaltaliaPerformanceCategory("Data Access ObjectStream")]
    public enum ObjectStreamPerformance
    {
        [JaltaliaPerformanceCounter("SerializeObjects Calls per Second", "Anzahl der Aufrufe von SerializeObjects (pro Sekunde)", PerformanceCounterType.RateOfCountsPerSecond32)]
        SerializeObjects
    }
}
