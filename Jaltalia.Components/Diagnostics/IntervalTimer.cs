using System;
using System.Globalization;

namespace Jaltalia.Diagnostics
{
    /// <summary>
    /// Provides a timer based on a time offset from some current point adding in an interval.
    /// </summary>
    public sealed class IntervalTimer
    {
        /// <summary>
        /// Shared zero-interval instance: Start and Stop never change it, so its expiry stays at
        /// DateTime.MinValue and it always reports elapsed.
        /// </summary>
        internal static IntervalTimer Elapsed { get; } = new IntervalTimer(TimeSpan.Zero);

        /// <summary>
        /// A zero interval returns the shared Elapsed instance; any other interval gets a new timer
        /// that is already running.
        /// </summary>
        internal static IntervalTimer Create(TimeSpan interval) {
            if (interval == TimeSpan.Zero) {
                return Elapsed;
            }
            return new IntervalTimer(interval, true);
        }

        private readonly TimeSpan interval;
        /// <summary>
        /// DateTime.MinValue means not started; otherwise the UTC moment the timer expires.
        /// </summary>
        private DateTime utcElapsed;

        /// <summary>
        /// Initializes a new instance of the <see cref="IntervalTimer"/> class.
        /// </summary>
        /// <param name="milliseconds">The <see cref="T:System.TimeSpan"/> to wait before the timer elapses.</param>
        public IntervalTimer(int milliseconds) : this(TimeSpan.FromMilliseconds(milliseconds)) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="IntervalTimer"/> class.
        /// </summary>
        /// <param name="milliseconds">The <see cref="T:System.TimeSpan"/> to wait before the timer elapses.</param>
        /// <param name="start">Indicates if the timer is to start upon construction.</param>
        public IntervalTimer(int milliseconds, bool start) : this(TimeSpan.FromMilliseconds(milliseconds), start) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="IntervalTimer"/> class.
        /// </summary>
        /// <param name="interval">A time offset from some current point.</param>
        public IntervalTimer(TimeSpan interval) {
            this.interval = interval;
            // A timer that has not been started reads as elapsed, since MinValue is never later
            // than the current time.
            utcElapsed = DateTime.MinValue;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IntervalTimer"/> class.
        /// </summary>
        /// <param name="interval">A time offset from some current point.</param>
        /// <param name="start">Indicates if the timer is to start upon construction.</param>
        public IntervalTimer(TimeSpan interval, bool start) : this(interval) {
            // Running on construction means the interval is counted from this point.
            if (start) {
                Start();
            }
        }

        /// <summary>
        /// Indicates if the timer has been started.
        /// </summary>
        public bool IsActive => utcElapsed > DateTime.MinValue;

        /// <summary>
        /// Determines of the timer has elapsed.
        /// </summary>
        public bool IsElapsed => utcElapsed <= DateTime.UtcNow;

        /// <summary>
        /// Starts the interval timer.
        /// </summary>
        public void Start() {
            // Zero-interval timers are never started, which keeps the shared Elapsed instance
            // unchanged.
            if (interval != TimeSpan.Zero) {
                // Restarting moves the expiry forward, e.g. with a 500 ms interval the expiry is
                // always 500 ms after the latest Start call.
                utcElapsed = DateTime.UtcNow + interval;
            }
        }

        /// <summary>
        /// Cancels the timer.
        /// </summary>
        public void Stop() {
            if (interval != TimeSpan.Zero) {
                utcElapsed = DateTime.MinValue;
            }
        }

        /// <summary>
        /// The expiry is kept in UTC and converted to local time only for display.
        /// </summary>
        private DateTime ToDateTime() => utcElapsed.ToLocalTime();

        /// <inheritdoc />
        public override string ToString() => ToDateTime().ToString(CultureInfo.CurrentCulture);
    }
}
