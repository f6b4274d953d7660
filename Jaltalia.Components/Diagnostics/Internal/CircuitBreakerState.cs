namespace Jaltalia.Diagnostics.Internal;

/// <summary>
/// The states of a <see cref="CircuitBreaker"/>: closed (calls run, failures are counted), open (calls
/// fail fast until the closing timeout has passed) and half open (one trial call decides).
/// The breaker calls every member under its lock.
/// </summary>
internal abstract class CircuitBreakerState
{
    protected CircuitBreakerState(CircuitBreaker circuitBreaker) => CircuitBreaker = circuitBreaker;

    protected CircuitBreaker CircuitBreaker { get; }

    internal virtual void Executing()
    {
    }

    internal virtual void ExecutionSucceeded()
    {
    }

    internal abstract void ExecutionFailed(Exception exception);

    internal sealed class Closed : CircuitBreakerState
    {
        private readonly int errorThreshold;
        private readonly TimeSpan errorPeriod;
        private readonly Queue<DateTime> failures = new();

        internal Closed(CircuitBreaker circuitBreaker, int errorThreshold, TimeSpan errorPeriod) : base(circuitBreaker)
        {
            this.errorThreshold = errorThreshold;
            this.errorPeriod = errorPeriod;
        }

        /// <summary>
        /// Opens the circuit once the failures within the error period reach the threshold.
        /// </summary>
        internal override void ExecutionFailed(Exception exception)
        {
            var now = DateTime.UtcNow;
            failures.Enqueue(now);
            while (failures.Count > 0 && now - failures.Peek() > errorPeriod)
                failures.Dequeue();

            if (failures.Count >= errorThreshold)
                CircuitBreaker.MoveToOpenState(exception);
        }
    }

    internal sealed class Open : CircuitBreakerState
    {
        private readonly Exception exception;
        private readonly DateTime openedAt = DateTime.UtcNow;

        internal Open(CircuitBreaker circuitBreaker, Exception exception) : base(circuitBreaker) => this.exception = exception;

        internal override void Executing()
        {
            if (DateTime.UtcNow - openedAt < CircuitBreaker.TimeoutForClosing)
                throw new OpenCircuitException(exception);

            CircuitBreaker.MoveToHalfOpenState(exception);
        }

        internal override void ExecutionFailed(Exception exception) => CircuitBreaker.MoveToOpenState(exception);
    }

    internal sealed class HalfOpen : CircuitBreakerState
    {
        private readonly Exception exception;
        private bool trialRunning;

        internal HalfOpen(CircuitBreaker circuitBreaker, Exception exception) : base(circuitBreaker) => this.exception = exception;

        /// <summary>
        /// Lets one trial call through; others fail fast while it runs.
        /// </summary>
        internal override void Executing()
        {
            if (trialRunning)
                throw new OpenCircuitException(exception);

            trialRunning = true;
        }

        internal override void ExecutionSucceeded() => CircuitBreaker.MoveToClosedState();

        internal override void ExecutionFailed(Exception exception) => CircuitBreaker.MoveToOpenState(exception);
    }
}
