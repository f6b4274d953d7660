using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;

using Jaltalia.Collections.Concurrent.Internal;
using Jaltalia.Diagnostics;
using Jaltalia.Internal;

namespace Jaltalia.Collections.Concurrent
{
    #pragma warning disable SA1649
    /// <summary>
    /// Pool for using <typeparamref name="TPoolItem"/> expensive to create instances in parallel.
    /// </summary>
    /// <typeparam name="TPoolItem">Type of expensive to create instance.</typeparam>
    public sealed class Pool<TPoolItem> : IDisposable
        where TPoolItem : class, IDisposable
    {
        #region Private

        #pragma warning disable SA1310
        /// <summary>
        /// The maximum inactive time.
        /// </summary>
        private static readonly TimeSpan maxInactiveTime = TimeSpan.FromMinutes(10);
        #pragma warning restore SA1310

        /// <summary>
        /// The semaphore used for ensure <see cref="maxSize"/>.
        /// </summary>
        private readonly IPoolSemaphore semaphore;

        /// <summary>
        /// The initializer.
        /// </summary>
        private readonly Func<TPoolItem> initializer;

        /// <summary>
        /// The inactive time after which an unused instance is removed.
        /// </summary>
        private readonly TimeSpan inactiveTime;

        /// <summary>
        /// The items lock.
        /// </summary>
        private readonly object itemsLock = new object();

        /// <summary>
        /// The items.
        /// </summary>
        private readonly System.Collections.Generic.List<PoolEntry<TPoolItem>> items = new System.Collections.Generic.List<PoolEntry<TPoolItem>>();

        /// <summary>
        /// Gets the current size.
        /// </summary>
        /// <value>The current size.</value>
        internal int Size => items.Count;

        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly JaltaliaLog logger = new JaltaliaLog(TypeDisplayHelper.GetTypeName(typeof(Pool<TPoolItem>), true, true));
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Pool{TPoolItem}"/> class.
        /// </summary>
        /// <param name="maxSize">Maximum size of the pool.</param>
        /// <param name="timeout">Maximum time to wait for getting an instance if the pool is at maximum size.<para/><c>null</c> or <see cref="TimeSpan.Zero"/> sets no time limit and waits indefinitely.</param>
        /// <param name="inactiveTime">Maximum time an instance will be usable if not used anymore until it will be removed and disposed.<para/>Expiring <see cref="TimeSpan"/> values will be increased at least to <see cref="PoolBoy.MinInterval"/>.<para/>The default value is 10 minutes.</param>
        /// <param name="initializer">Optional factory for creating <typeparamref name="TPoolItem"/> instances.</param>
        public Pool(int maxSize = int.MaxValue, TimeSpan? timeout = null, TimeSpan? inactiveTime = null, Func<TPoolItem>? initializer = null)
        {
            // maxSize must be at least 1; a pool that can hold no item could never run a callback.
            if (maxSize < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(maxSize));
            }

            // The default int.MaxValue means no limit, so the boundless semaphore is used and
            // timeout is not passed on.
            this.semaphore = maxSize == int.MaxValue
                ? (IPoolSemaphore)new BoundlessPoolSemaphore()
                : new PoolSemaphore(maxSize, timeout);

            // A null inactiveTime falls back to the 10 minute default.
            this.inactiveTime = inactiveTime ?? maxInactiveTime;
            // Cleanup is registered with inactiveTime as its key. Dispose unsubscribes with the
            // same pair, so the field must not change after this point.
            PoolBoy.Subscribe(this.Cleanup, this.inactiveTime);
            // Without a factory, TPoolItem needs a public parameterless constructor.
            // Activator.CreateInstance<T> throws only when the first item is created, not here.
            this.initializer = initializer ?? Activator.CreateInstance<TPoolItem>;
        }

        #endregion Constructor

        #region Public methods

        /// <summary>
        /// Invokes a function on a free <typeparamref name="TPoolItem"/> instance or on a new one, if there is no free one or the maximum size of the pool is hit.
        /// </summary>
        /// <typeparam name="TResult">The type of the function result.</typeparam>
        /// <param name="callback">The function to execute on a <typeparamref name="TPoolItem"/> instance.</param>
        /// <returns>The function result.</returns>
        [SuppressMessage("Code Analysis", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Any exception is forwarded.")]
        public TResult Invoke<TResult>(Func<TPoolItem, TResult> callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException(nameof(callback));
            }

            // The slot is taken before an item is fetched. Because of the nesting, the wrapper is
            // disposed first and the slot is released last, even when the callback throws.
            using (this.semaphore.Enter())
            using (var wrapper = this.CreateWrapper())
            {
                return callback(wrapper.PoolItem);
            }
        }

        /// <summary>
        /// Invokes an action on a free <typeparamref name="TPoolItem"/> instance or on a new one, if there is no free one or the maximum size of the pool is hit.
        /// </summary>
        /// <param name="callback">The action to execute on a <typeparamref name="TPoolItem"/> instance.</param>
        [SuppressMessage("Code Analysis", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Any exception is forwarded.")]
        public void Invoke(Action<TPoolItem> callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException(nameof(callback));
            }

            using (this.semaphore.Enter())
            using (var wrapper = this.CreateWrapper())
            {
                callback(wrapper.PoolItem);
            }
        }
        #endregion Public methods

        #region Internal methods

        /// <summary>
        /// Gets an unused <typeparamref name="TPoolItem"/> instance or creates a new one.
        /// </summary>
        /// <returns>Returns a <typeparamref name="TPoolItem"/> instance.</returns>
        private PoolItemWrapper<TPoolItem> CreateWrapper()
        {
#pragma warning disable SA1306
            // The scan and the claim happen under one lock, so two threads can never pick the same
            // free entry.
            PoolEntry<TPoolItem>? freeEntry = null;
            lock (this.itemsLock)
            {
                for (var i = 0; i < this.items.Count; i++)
                {
                    var entry = this.items[i];
                    if (entry.Active)
                    {
                        continue;
                    }

                    logger.DebugFormat("Entry reused: {0} (active: {1})", entry, entry.Active);
                    // Setting Active inside the lock is what makes the claim exclusive.
                    entry.Active = true;
                    freeEntry = entry;
                    break;
                }
            }

            if (freeEntry == null)
            {
                // The entry is built outside the lock, so a slow initializer does not block
                // threads that reuse or release entries. If the initializer throws, nothing is
                // added to items.
                freeEntry = new PoolEntry<TPoolItem>(this, this.initializer);
                logger.DebugFormat("Entry created: {0} ({1})", freeEntry, freeEntry.Active);
                lock (this.itemsLock)
                {
                    this.items.Add(freeEntry);
                }
            }
#pragma warning restore
            return new PoolItemWrapper<TPoolItem>(freeEntry);
        }

        /// <summary>
        /// Removes the unused <typeparamref name="TPoolItem"/> instances by <see cref="inactiveTime"/>.
        /// </summary>
        internal void Cleanup()
        {
            IDisposable? disposeEntry = null;
            // Reading Count without the lock is only a cheap early exit. TryEnter with a zero
            // timeout skips this round instead of blocking callers that hold the lock.
            if (this.items.Count > 0 && Monitor.TryEnter(this.itemsLock, 0))
            {
                try
                {
                    // The walk runs backwards so that RemoveAt cannot shift indices not yet
                    // visited. It stops after the first hit, so each round removes at most one
                    // entry; three idle entries take three rounds.
                    for (var i = this.items.Count - 1; i >= 0; i--)
                    {
                        var entry = this.items[i];
                        if (!entry.Active && DateTime.UtcNow - entry.LastAccess > this.inactiveTime)
                        {
                            this.items.RemoveAt(i);
                            disposeEntry = entry;
                            break;
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(this.itemsLock);
                }
            }

            // The entry was already taken out of items, so disposing it outside the lock does not
            // hold up other threads.
            disposeEntry?.Dispose();
        }

        /// <summary>
        /// Removes <paramref name="entry"/> from pool.
        /// </summary>
        /// <param name="entry">The <see cref="PoolEntry{TPoolItem}"/> to remove.</param>
        internal void RemoveEntry(PoolEntry<TPoolItem> entry)
        {
            lock (this.itemsLock)
            {
                // Removing an entry that is no longer listed is a no-op.
                _ = this.items.Remove(entry);
            }
        }
        #endregion

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            lock (this.itemsLock)
            {
                // Don't use foreach for thread safety reasons.
                while (this.items.Count > 0)
                {
                    // The loop ends only if disposing an entry takes it out of items. C# lock is
                    // reentrant, so a RemoveEntry call on this thread can take itemsLock again.
                    this.items[0].Dispose();
                }
            }

            this.semaphore.Dispose();
            // The interval must be the same value that was passed to Subscribe in the constructor.
            PoolBoy.Unsubscribe(this.Cleanup, this.inactiveTime);
        }
    }
    #pragma warning restore SA1649
}
