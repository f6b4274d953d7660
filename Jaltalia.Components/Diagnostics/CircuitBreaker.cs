/*
 * Guards calls to a delegate with a replaceable state object. Each call reports its start, its
 * failure or its success to the current State under syncRoot, while the delegate itself runs
 * outside the lock, so several calls can run at once. The state objects are created with a
 * reference to this breaker. The internal MoveTo methods swap State for a new Closed, Open or
 * HalfOpen object, and the breaker starts Closed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Jaltalia.Diagnostics.Internal;
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.Diagnostics
{
    public sealed class CircuitBreaker
    {
        static readonly IEnumerable<Type> unwrapExceptionTypes = new[] { typeof(OpenCircuitException) };

        readonly object syncRoot = new();
        readonly int errorThreshold;
        readonly TimeSpan errorPeriod;
        internal TimeSpan TimeoutForClosing { get; }
        internal CircuitBreakerState State { get; private set; } = null!;

        public CircuitBreaker(int errorThreshold, TimeSpan errorPeriod, TimeSpan timeoutForClosing)
        {
            this.errorThreshold = errorThreshold;
            this.errorPeriod = errorPeriod;
            TimeoutForClosing = timeoutForClosing;
            // State is set here, so it is never null once construction ends, despite the null!
            // initializer.
            MoveToClosedState();
        }

        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        public TReply Execute<TReply>(Func<TReply> executeCore)
        {
            if (executeCore == null)
                throw new ArgumentNullException(nameof(executeCore));

            // The start is reported under the lock before the delegate runs, and the delegate is
            // only invoked if Executing returns normally.
            lock (syncRoot)
                State.Executing();

            TReply reply;
            try
            {
                reply = executeCore();
            }
            catch (Exception exception)
            {
                lock (syncRoot)
                    State.ExecutionFailed(exception);
                // The failure is reported to the state under the lock, then the original exception
                // is rethrown with its stack trace kept.
                throw;
            }

            lock (syncRoot)
                State.ExecutionSucceeded();
            return reply;
        }

        public async ValueTask<TReply> ExecuteAsync<TReply>(Func<ValueTask<TReply>> executeCore)
        {
            if (executeCore == null)
                throw new ArgumentNullException(nameof(executeCore));

            lock (syncRoot)
                State.Executing();

            TReply reply;
            try
            {
                reply = await executeCore().ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                lock (syncRoot)
                    State.ExecutionFailed(exception);
                throw;
            }

            lock (syncRoot)
                State.ExecutionSucceeded();
            return reply;
        }

        internal void MoveToClosedState()
        {
            State = new CircuitBreakerState.Closed(this, errorThreshold, errorPeriod);
        }

        internal void MoveToOpenState(Exception exception)
        {
            // The exception kept by the Open state comes from GetInnerException, with
            // OpenCircuitException as the type to unwrap; MoveToHalfOpenState does the same for
            // HalfOpen.
            State = new CircuitBreakerState.Open(this, exception.GetInnerException(unwrapExceptionTypes));
        }

        internal void MoveToHalfOpenState(Exception exception)
        {
            State = new CircuitBreakerState.HalfOpen(this, exception.GetInnerException(unwrapExceptionTypes));
        }
    }
}
