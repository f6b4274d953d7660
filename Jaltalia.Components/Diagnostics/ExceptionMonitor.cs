/*
 * Reports exceptions to UnhandledException subscribers at most once per exception chain within a
 * short window. TryHandleException logs every exception and records it and its inner exceptions in
 * a weakly referenced set. It raises the event only when none of them was already recorded.
 * TryAsync runs an async action and routes its non-fatal failures through the same path. Entries
 * older than one second are dropped on the next recording, so the same exception can be raised
 * again after that.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Jaltalia.Collections.Concurrent;

namespace Jaltalia.Diagnostics
{
    public static class ExceptionMonitor
    {
        const string creationTime = nameof(creationTime);

        public static event EventHandler<ThreadExceptionEventArgs>? UnhandledException;

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool TryHandleException(Exception? exception)
        {
            if(exception == null)
                return false;

            logger.Error(nameof(TryHandleException), exception);
            // A false result means this exception or one of its inner exceptions was already
            // recorded, so it counts as handled without raising the event again.
            if(!TryAdd(exception))
                return true;

            EventHandler<ThreadExceptionEventArgs>? handler = UnhandledException;

            // With no subscriber the method returns false, and TryAsync then logs the exception a
            // second time.
            if(handler == null)
                return false;

            handler(typeof(ExceptionMonitor), new ThreadExceptionEventArgs(exception));

            return true;
        }

        [SuppressMessage("Major Code Smell", "S2139:Exceptions should be either logged or rethrown but not both",
                         Justification = "<Pending>")]
        public static async Task TryAsync(Func<Task> action, CancellationToken cancellationToken = default)
        {
            try
            {
                // Cancellation is swallowed only when a non-default token was passed and the
                // exception carries that same token; exceptions for which IsFatal is true are not
                // caught.
                await JaltaliaAssert.IsNotNull(action, nameof(action)).Invoke().ConfigureAwait(continueOnCapturedContext: true);
            }
            catch(OperationCanceledException exception) when(cancellationToken != default && exception.CancellationToken == cancellationToken)
            {
            }
            catch(Exception exception) when(!exception.IsFatal())
            {
                if(!TryHandleException(exception))
                    logger.Error(nameof(TryAsync), exception);
            }
        }

        static readonly JaltaliaLog logger = new JaltaliaLog(typeof(ExceptionMonitor));
        static readonly WeakReferenceHashSet<Exception> handledExceptions = new WeakReferenceHashSet<Exception>();
        static readonly TimeSpan expirationTime = TimeSpan.FromSeconds(1);

        static bool TryAdd(Exception exception)
        {
            Cleanup();
            if(!handledExceptions.Add(exception))
                return false;

            // The recording time is kept in the exception's Data so Cleanup can expire it; the
            // outer exception is added before its inner one is checked.
            exception.Data[creationTime] = EnvironmentHelper.Now;
            return exception.InnerException == null || TryAdd(exception.InnerException);
        }

        static void Cleanup()
        {
            if(handledExceptions.Count > 0)
            {
                var removeBefore = EnvironmentHelper.Now - expirationTime;
                lock(handledExceptions.SyncRoot)
                {
                    handledExceptions.Cleanup();
                    // Entries whose stored time is older than expirationTime are removed: with the
                    // one-second window, an exception recorded at 10.0 s is gone on a call at 11.5
                    // s.
                    handledExceptions.RemoveWhere(exception => (DateTime)exception.Data[creationTime]! < removeBefore);
                }
            }
        }
    }
}
