using System;

namespace Jaltalia.Diagnostics
{
    /// <summary>
    /// Represents an abstract thread safe list of <see cref="JaltaliaPerformanceCounter"/>.
    /// </summary>
    internal abstract class PerformanceCounterListBase : IDisposable
    {
        /// <summary>
        /// Gets the <see cref="JaltaliaPerformanceCounter"/> at the specified index.
        /// </summary>
        /// <value>
        /// The <see cref="JaltaliaPerformanceCounter"/> element at the given index.
        /// </value>
        internal abstract JaltaliaPerformanceCounter Get<TEnum>(TEnum value, string instanceName)
            where TEnum : Enum;

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public abstract void Dispose();
    }
}
