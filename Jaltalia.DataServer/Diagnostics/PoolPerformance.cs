/*
 * Declares the pooling performance counters in a multi-instance category, so their values can be
 * reported per instance.
 */
using System.Diagnostics;

using Jaltalia.Diagnostics;

namespace Jaltalia.Data.Server.Diagnostics
{
    [JaltaliaPerformanceCategory("Data Access Pooling", PerformanceCounterCategoryType.MultiInstance)]
    public enum PoolPerformance
    {
        PoolSize,

        [JaltaliaPerformanceCounter("Calls per second", PerformanceCounterType.RateOfCountsPerSecond32)]
        CallsPerSecond,
        
        [JaltaliaPerformanceCounter("Duration", PerformanceCounterType.AverageTimer32)]
        Duration,

        /// <summary>
        /// An AverageTimer32 counter is computed against the AverageBase counter directly after it,
        /// so DurationBase must stay right after Duration.
        /// </summary>
        [JaltaliaPerformanceCounter("Duration-Base", PerformanceCounterType.AverageBase)]
        DurationBase
    }
}
