using System;
using System.ComponentModel;
using System.Threading;

namespace Jaltalia.Internal
{
    /// <summary>
    /// Wird intern verwendet.
    /// </summary>
    public sealed class ReentrancyMonitor
    {
        private int busyCount;

        internal int BusyCount => busyCount;

        /// <summary>
        /// True while any Enter scope on any thread is open. The counter is shared per instance,
        /// not tracked per thread.
        /// </summary>
        public bool IsBusy => busyCount > 0;

        public void Dispose()
        {
            Decrement();
        }

        private void Increment() => Interlocked.Increment( ref busyCount );
        private void Decrement() => Interlocked.Decrement( ref busyCount );

        /// <summary>
        /// Wird nur zum Kompilieren referenziert, da <FodyWeavers> zur csproj hinzugefügt wird
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Helper Enter() => new Helper(this);

        /// <summary>
        /// Wird nur zum Kompilieren referenziert, da <FodyWeavers> zur csproj hinzugefügt wird
        /// </summary>
        public readonly struct Helper : IDisposable
        {
            private readonly ReentrancyMonitor parent;

            internal Helper( ReentrancyMonitor parent )
            {
                (this.parent = parent).Increment();
            }

            public void Dispose() => parent.Decrement();
        }
    }
}
