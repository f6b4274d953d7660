/*
 * Describes the counter that an enum member stands for. GetCounters reads it when a category is
 * created, and JaltaliaPerformanceCounter.Get uses its name.
 */
namespace Jaltalia.Diagnostics
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Name, help text and type of the performance counter that an enum member stands for.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class JaltaliaPerformanceCounterAttribute : Attribute
    {
        /// <summary>
        /// Leaves the help text null, so category creation uses the counter name as the help text.
        /// </summary>
        public JaltaliaPerformanceCounterAttribute(string counterName, PerformanceCounterType counterType = PerformanceCounterType.NumberOfItems32)
            : this(counterName, null, counterType)
        {
        }

        public JaltaliaPerformanceCounterAttribute(string counterName, string counterHelp, PerformanceCounterType counterType = PerformanceCounterType.NumberOfItems32)
        {
            CounterName = counterName;
            CounterHelp = counterHelp;
            CounterType = counterType;
        }

        /// <summary>
        /// Get opens the counter by this name, and category creation registers it under the same
        /// name.
        /// </summary>
        public string CounterName { get; }

        public string CounterHelp { get; }

        public PerformanceCounterType CounterType { get; }
    }
}
