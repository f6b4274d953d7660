/*
 * Declares the locking performance counters under one category, each a per-second rate: locks
 * requested, acquired, failed, released and refreshed, plus calls to RefreshLocks.
 */
using System.Diagnostics;

using Jaltalia.Diagnostics;

namespace Jaltalia.Data.Server.Diagnostics
{
    [JaltaliaPerformanceCategory("Data Access DB-Locking")]
    public enum DbLockingPerformance
    {
        [JaltaliaPerformanceCounter("Requested Locks per Second", "Anzahl der angeforderten Locks (pro Sekunde)", PerformanceCounterType.RateOfCountsPerSecond32)]
        RequestedLocksPerSecond,

        [JaltaliaPerformanceCounter("Acquired Locks per Second", "Anzahl der erhaltenen Locks (pro Sekunde)", PerformanceCounterType.RateOfCountsPerSecond32)]
        AcquiredLocksPerSecond,

        [JaltaliaPerformanceCounter("Failed Locks per Second", "Anzahl der fehlgeschlagenen Locks (pro Sekunde)", PerformanceCounterType.RateOfCountsPerSecond32)]
        FailedLocksPerSecond,

        [JaltaliaPerformanceCounter("Released Locks per Second", "Anzahl der freigegebenen Locks (pro Sekunde)", PerformanceCounterType.RateOfCountsPerSecond32)]
        ReleasedLocksPerSecond,

        [JaltaliaPerformanceCounter("Refreshed Locks per Second", "Anzahl der erneuerten Locks (pro Sekunde)", PerformanceCounterType.RateOfCountsPerSecond32)]
        RefreshedLocksPerSecond,

        /// <summary>
        /// Unlike RefreshedLocksPerSecond, this counts calls to RefreshLocks rather than individual
        /// locks.
        /// </summary>
        [JaltaliaPerformanceCounter("RefreshLocks-Calls per Second", "Anzahl der Aufrufe von RefreshLocks (pro Sekunde)", PerformanceCounterType.RateOfCountsPerSecond32)]
        RefreshLocksCallsPerSecond
    }
}
