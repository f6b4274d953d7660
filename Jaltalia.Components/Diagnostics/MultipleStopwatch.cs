using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Jaltalia.Diagnostics
{
    /// <summary>
    /// A <see cref="Stopwatch"/> which supports multiple Start commands while the time is running.
    /// </summary>
    /// <remarks>
    ///     <para>
    ///         The stopwatch is implemented based on a stack of ticks, to Standardize the precision of
    ///         time measurement it uses <see cref="Stopwatch.Frequency"/> as the base to calculate time.
    ///     </para>
    ///     <para>
    ///         This is used to measure the time of methods that internally call another instances of themselves
    ///         measuring the real execution time of the method and every inner execution independently.
    ///     </para>
    /// </remarks>
    /// <seealso cref="Stopwatch"/>
    public sealed class MultipleStopwatch 
    {
        /// <summary>
        /// Each Start pushes a timestamp and each Stop pops the most recent, so nested measurements
        /// must stop in reverse order of starting; Stop without Start throws from Stack.Pop.
        /// </summary>
        private readonly Stack<long> stack = new();

        /// <summary>
        /// Starts the execution time measurement.
        /// </summary>
        public void Start() => this.stack.Push(Stopwatch.GetTimestamp());

        /// <summary>
        /// Stops the execution time measurement.
        /// </summary>
        /// <returns>
        /// A <see cref="TimeSpan"/> representing the time elapsed since the measurement is started.
        /// </returns>
        public TimeSpan Stop()
        {
            // Read the clock before popping so stack work is not counted in the measured time.
            var current = Stopwatch.GetTimestamp();
            var start = this.stack.Pop();

            // Rounding the result to provide an efficient and standard type of precision, see remarks.
            return new TimeSpan((long)Math.Round((double)TimeSpan.TicksPerSecond * (current - start)) / Stopwatch.Frequency);
        }
    }
}
