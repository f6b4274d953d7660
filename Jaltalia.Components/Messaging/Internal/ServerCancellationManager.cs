/*
 * Keeps server-side cancellation state per cancellation id sent by clients. Each request obtains a
 * reference-counted wrapper for its id, then takes its token or stamps it on an
 * ICancelableRequest, and disposes the wrapper when done. A cancel for that id triggers the shared
 * CancellationTokenSource, and with it every request still holding the wrapper. Requests without
 * an id get a no-op wrapper whose token is CancellationToken.None.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Jaltalia.Diagnostics;

namespace Jaltalia.Messaging.Internal
{
    internal static class ServerCancellationManager
    {
        static readonly ConcurrentDictionary<string, IServerCancellationWrapper> wrappers = new ConcurrentDictionary<string, IServerCancellationWrapper>();

        /// <summary>
        /// The wrapper for the cancellation id, shared by all requests with that id; without an id
        /// the request cannot be cancelled. Dispose releases the reference.
        /// </summary>
        internal static IServerCancellationWrapper WithCancellation(string? cancellationId)
        {
            if (string.IsNullOrEmpty(cancellationId))
                return DummyCancellation.Instance;

            // The lock makes lookup plus reference increment one step among concurrent
            // WithCancellation calls, so callers with the same id get one wrapper and each adds a
            // reference.
            lock (wrappers)
                return wrappers.GetOrAdd(cancellationId!, id => new CancellationWrapper(id)).AddReference();
        }

        /// <summary>
        /// Cancels the requests running with the id; an unknown id is ignored.
        /// </summary>
        internal static void Cancel(string? cancellationId)
        {
            // Only ids in the map are reached, so a cancel that arrives before the first request
            // for the id, or after the last one has disposed, has no effect.
            if (!string.IsNullOrEmpty(cancellationId) && wrappers.TryGetValue(cancellationId!, out var wrapper))
                wrapper.Cancel();
        }

        sealed class DummyCancellation : IServerCancellationWrapper
        {
            internal static readonly IServerCancellationWrapper Instance = new DummyCancellation();

            /// <summary>
            /// None never fires, so work watching this token is never cancelled.
            /// </summary>
            CancellationToken IServerCancellationWrapper.CancellationToken => CancellationToken.None;

            IServerCancellationWrapper IServerCancellationWrapper.AddReference()
            {
                return this;
            }

            TRequest IServerCancellationWrapper.AdjustTokenForRequest<TRequest>(TRequest request)
            {
                return request;
            }

            void IServerCancellationWrapper.Cancel()
            {
            }

            void IDisposable.Dispose()
            {
            }
        }

        sealed class CancellationWrapper : IServerCancellationWrapper
        {
            /// <summary>
            /// One source per id, shared by every request holding this wrapper.
            /// </summary>
            readonly CancellationTokenSource cancellationTokenSource;
            readonly string cancellationId;
            int referenceCount;

            CancellationToken IServerCancellationWrapper.CancellationToken => cancellationTokenSource.Token;

            internal CancellationWrapper(string cancellationId)
            {
                this.cancellationId = cancellationId;
                this.cancellationTokenSource = new CancellationTokenSource();
            }

            IServerCancellationWrapper IServerCancellationWrapper.AddReference()
            {
                Interlocked.Increment(ref referenceCount);
                return this;
            }

            TRequest IServerCancellationWrapper.AdjustTokenForRequest<TRequest>(TRequest request)
            {
                // Only requests implementing ICancelableRequest receive the token; others are left
                // untouched, and the same instance is returned either way.
                if (request is ICancelableRequest cancelableRequest)
                    cancelableRequest.CancellationToken = ((IServerCancellationWrapper)this).CancellationToken;

                return request;
            }

            void IServerCancellationWrapper.Cancel()
            {
                cancellationTokenSource.Cancel();
            }

            void IDisposable.Dispose()
            {
                // The last reference removes the id from the map and then disposes the source, so
                // a new request with the same id builds a fresh, uncancelled source.
                if (Interlocked.Decrement(ref referenceCount) == 0)
                {
                    wrappers.TryRemove(cancellationId, out _);
                    cancellationTokenSource.Dispose();
                }
            }
        }
    }
}
