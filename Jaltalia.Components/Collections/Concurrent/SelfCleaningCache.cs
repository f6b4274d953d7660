using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Jaltalia.Diagnostics;
using Jaltalia.Internal;

namespace Jaltalia.Collections.Concurrent
{
    /// <summary>
    /// Represents a centralized and thread-safe cache for caching expensive to request or create objects.
    /// </summary>
    /// <typeparam name="TKey">The type of the key cache.</typeparam>
    /// <typeparam name="TValue">The type of the value cache.</typeparam>
    public class SelfCleaningCache<TKey, TValue> : IDisposable, ICacheDictionary<TKey, TValue>
    {
        private static readonly JaltaliaLog logger = new JaltaliaLog(typeof(SelfCleaningCache<TKey, TValue>));

        /// <summary>
        /// Contains the cache.<para/>The value type is <see cref="CacheItemContainer"/> for tracking the <see cref="CacheItemContainer.LastAccess"/>.
        /// </summary>
        private readonly CacheDictionary<TKey, CacheItemContainer> cache;

        /// <summary>
        /// Minimum time in seconds before a cache item is automatically removable if the cache is not used anymore.
        /// </summary>
        private readonly int minSecondsCacheItem;

        /// <summary>
        /// Maximum of items to remove by calling <see cref="Cleanup"/>.
        /// </summary>
        private readonly int maxItemsToRemove;

        /// <summary>
        /// Maximum lifetime of an cache item after which it will not be used until it was recreated.
        /// </summary>
        private readonly TimeSpan maxLifetime;

        /// <summary>
        /// Initializes a new instance of the <see cref="SelfCleaningCache{TKey,TValue}"/> class.
        /// </summary>
        /// <param name="minSecondsCacheItem">The minimum seconds before a cache item can be removed. If the cache item is older, an automatically cleanup is started by <see cref="SelfCleaningCache{TKey,TValue}"/>.<para/>By add or update a cache item, its 'lifetime' will be set to zero again.</param>
        /// <param name="maxItemsToRemove">Maximum of items to remove by calling <see cref="Cleanup()"/>. The default value is 1.</param>
        /// <param name="maxLifetime">Maximum lifetime of a cacheitem. An item will not be used after this time. The default value is <see cref="TimeSpan.MaxValue"/>.</param>
        /// <param name="comparer">The <see cref="IEqualityComparer{T}"/> implementation to use when hashing keys, or null to use the default <see cref="EqualityComparer{T}"/> for the type of the key.</param>
        public SelfCleaningCache(int minSecondsCacheItem, int maxItemsToRemove = 1, TimeSpan maxLifetime = default, IEqualityComparer<TKey>? comparer = null)
        {
            // Whole seconds, at least 1, that an entry must go unread before Cleanup may remove
            // it.
            if (minSecondsCacheItem < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(minSecondsCacheItem));
            }

            if (maxItemsToRemove < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(maxItemsToRemove));
            }

            // The default TimeSpan (zero) means no lifetime limit.
            if (maxLifetime == default)
            {
                maxLifetime = TimeSpan.MaxValue;
            }

            // A finite lifetime shorter than PoolBoy.MinInterval is rejected. TimeSpan.MaxValue
            // always passes.
            if (maxLifetime < PoolBoy.MinInterval)
            {
                throw new ArgumentOutOfRangeException(nameof(maxLifetime));
            }

            this.cache = new CacheDictionary<TKey, CacheItemContainer>(comparer);
            this.minSecondsCacheItem = minSecondsCacheItem;
            this.maxItemsToRemove = maxItemsToRemove;
            this.maxLifetime = maxLifetime;
            // Dispose unsubscribes with the same interval, so both calls must stay in step.
            PoolBoy.Subscribe(this.Cleanup, PoolBoy.DefaultInterval);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SelfCleaningCache{TKey,TValue}"/> class.
        /// </summary>
        /// <param name="maxLifetime">This time uses always a timeout for a cache item and the item will not be used after this time.<para/>Also the whole seconds of this <see cref="TimeSpan"/> value
        /// define the minimum time before a cache item can be removed by the automatic cleanup.</param>
        /// <param name="comparer">The <see cref="IEqualityComparer{T}"/> implementation to use when hashing keys, or null to use the default <see cref="EqualityComparer{T}"/> for the type of the key.</param>
        public SelfCleaningCache(TimeSpan maxLifetime, IEqualityComparer<TKey>? comparer = null)
            : this((int)maxLifetime.TotalSeconds, maxItemsToRemove: int.MaxValue, comparer: comparer, maxLifetime: maxLifetime)
        {
        }

        /// <summary>
        /// Attempts to add the specified key and value to the <see cref="CacheDictionary{TKey,TValue}"/>.
        /// </summary>
        /// <param name="key">The key of the element to add. </param>
        /// <param name="value">The value of the element to add.</param>
        /// <returns>
        /// true if the key/value pair was added to the <see cref="SelfCleaningCache{TKey,TValue}"/> successfully; false if the key already exists.
        /// </returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="key"/> is null.</exception>
        public bool TryAdd(TKey key, TValue value)
        {
            var cacheItem = new CacheItemContainer(value);
            var success = this.cache.TryAdd(key, cacheItem);

            // Dispose unused cacheItem.
            if (!success)
            {
                // Disposing the unused container also disposes the passed value when it implements
                // IDisposable, so a caller's value is disposed if the key already exists.
                cacheItem.Dispose();
            }

            return success;
        }

        /// <summary>
        /// Gets the value associated with the specified key.
        /// </summary>
        /// <param name="key">The key of the value to get. </param>
        /// <param name="value">When this method returns, contains the object from the <see cref="SelfCleaningCache{TKey,TValue}"/> that has the specified key, or the default value of the type if the operation failed.</param>
        /// <returns>
        /// true if the key was found in the <see cref="CacheDictionary{TKey,TValue}"/>; otherwise, false.
        /// </returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="key"/> is null.</exception>
        public bool TryGetValue(TKey key, out TValue value)
        {
            // The comparison is strict. For example, with maxLifetime of 5 minutes at 12:00 the
            // limit is 11:55, and an item created at 11:54 is reported as missing. An expired
            // entry stays stored until Cleanup or an overwrite. Only a successful read touches
            // Value and refreshes LastAccess.
            var success = this.cache.TryGetValue(key, out var cacheItem) && cacheItem.CreationDate > this.LifetimeLimit;
            value = success ? cacheItem!.Value : default!;
            return success;
        }

        /// <summary>
        /// Adds a key/value pair to the <see cref="SelfCleaningCache{TKey,TValue}"/> if the key does not already exist.<para/>
        /// Also if the cache item is found but the 'lifetime' already exceeded the maximum time out, the item will be recreated.
        /// </summary>
        /// <param name="key">The key of the element to add.</param>
        /// <param name="valueFactory">The function used to generate a value for the key.</param>
        /// <returns>The value for the key. This will be either the existing value for the key if the key is already in the cache, or the new value returned by <paramref name="valueFactory" />.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="key" /> is null.<para /> -or-<para /><paramref name="valueFactory" /> is null.
        /// </exception>
        public TValue GetValue(TKey key, Func<TKey, TValue> valueFactory)
        {
            return this.GetValue(key, valueFactory, true);
        }

        /// <summary>
        /// Adds a key/value pair to the <see cref="SelfCleaningCache{TKey,TValue}"/> if the key does not already exist.<para/>
        /// Also if the cache item is found but the 'lifetime' already exceeded the maximum time out, the item will be recreated.
        /// </summary>
        /// <param name="key">The key of the element to add.</param>
        /// <param name="valueFactory">The function used to generate a value for the key.</param>
        /// <param name="allowConcurrentFactoryCalls">Whether <paramref name="valueFactory"/> can run concurrent. The default value is <c>true</c>.</param>
        /// <returns>
        /// The value for the key. This will be either the existing value for the key if the key is already in the
        /// cache, or the new value returned by <paramref name="valueFactory" />.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="key" /> is null.<para /> -or-<para /><paramref name="valueFactory" /> is null.
        /// </exception>
        public TValue GetValue(TKey key, Func<TKey, TValue> valueFactory, bool allowConcurrentFactoryCalls)
        {
            if (valueFactory == null)
            {
                throw new ArgumentNullException(nameof(valueFactory));
            }

            var cacheItem = this.cache.GetValue(key, (localKey) => new CacheItemContainer(valueFactory(localKey)!), allowConcurrentFactoryCalls);

            // Newly created items pass this check because maxLifetime is at least MinInterval. An
            // expired item is refreshed in place: the Value setter disposes the old value and
            // resets both timestamps.
            if (cacheItem.CreationDate < this.LifetimeLimit)
            {
                cacheItem.Value = valueFactory(key);
            }

            // Reading Value refreshes LastAccess, which keeps the entry away from Cleanup.
            return cacheItem.Value;
        }

        /// <summary>
        /// Uses the specified <paramref name="addValueFactory" /> function to add a key/value pair if the key does not already exist, or the specified <paramref name="updateValueFactory"/> function to update the value of a key/value pair if key already exists.
        /// Also if the cache item is found but the 'lifetime' already exceeded the maximum time out, the item will be recreated.
        /// </summary>
        /// <param name="key">Key of the element to add or update.</param>
        /// <param name="addValueFactory">The function used to generate a value for an absent key.</param>
        /// <param name="updateValueFactory">The function used to generate a new value for an existing key
        /// based on the key's existing value.</param>
        /// <returns>The new value for the key. This will be either be the result of <paramref name="addValueFactory"/> (if the key was absent) or the result of <paramref name="updateValueFactory"/> (if the key was present).</returns>
        public TValue AddOrUpdate(TKey key, Func<TKey, TValue> addValueFactory, Func<TKey, TValue, TValue> updateValueFactory)
        {
            return this.cache.AddOrUpdate(key, (localKey) => new CacheItemContainer(addValueFactory(localKey)), (localKey, oldValue) =>
            {
                // An expired entry goes through addValueFactory instead of the update. The
                // container is reused, and its setter disposes the old value.
                oldValue.Value = oldValue.CreationDate < this.LifetimeLimit ? addValueFactory(localKey) : updateValueFactory(localKey, oldValue.Value);
                return oldValue;
            }).Value;
        }

        /// <summary>
        /// Adds a key/value pair to the <see cref="SelfCleaningCache{TKey,TValue}"/> if the key does not already exist.<para/>
        /// Also if the cache item is found but the 'lifetime' already exceeded the maximum time out, the item will be recreated with <paramref name="addValue"/>.
        /// </summary>
        /// <param name="key">Key of the element to add or update.</param>
        /// <param name="addValue">The value will be added if the key does not already exist or the existing item exceeded the maximum lifetime.</param>
        /// <param name="updateValueFactory">The function used to generate a new value for an existing key
        /// based on the key's existing value.</param>
        /// <returns>The new value for the key. This will be either be the result of <paramref name="addValue"/> (if the key was absent) or the result of <paramref name="updateValueFactory"/> (if the key was present).</returns>
        public TValue AddOrUpdate(TKey key, TValue addValue, Func<TKey, TValue, TValue> updateValueFactory)
        {
            return this.cache.AddOrUpdate(key, (localKey) => new CacheItemContainer(addValue), (localKey, oldValue) =>
            {
                // As in the factory overload, an expired entry is reset to addValue rather than
                // updated.
                oldValue.Value = oldValue.CreationDate < this.LifetimeLimit ? addValue : updateValueFactory(localKey, oldValue.Value);
                return oldValue;
            }).Value;
        }

        /// <summary>
        /// Adds a key/value pair to the <see cref="SelfCleaningCache{TKey,TValue}"/> if the key does not already exist.
        /// </summary>
        /// <param name="key">Key of the element to add.</param>
        /// <param name="value">The value will be added if the key does not already exist.</param>
        /// <returns>The value by another <paramref name="key"/> or even the <paramref name="value"/> if it was not found.</returns>
        public TValue GetOrAdd(TKey key, TValue value)
        {
            // No lifetime check is done here, so an expired value can be returned. If the key
            // exists, the new container is dropped without being disposed.
            return this.cache.GetOrAdd(key, new CacheItemContainer(value)).Value;
        }

        /// <summary>
        /// Attempts to remove the value that has the specified key from the <see cref="SelfCleaningCache{TKey,TValue}"/>.
        /// </summary>
        /// <param name="key">The key of the element to remove.</param>
        /// <returns><c>true</c> if the element is successfully found and removed; otherwise, <c>false</c>.</returns>
        public bool TryRemove(TKey key)
        {
            var success = this.cache.TryRemove(key, out var cacheContainer);

            if (success)
            {
                // Disposing the removed container disposes its value when it implements
                // IDisposable.
                logger.Info("Cache-Eintrag entfernt: " + key);
                cacheContainer?.Dispose();
            }

            return success;
        }

        /// <summary>
        /// Gets or sets the value associated with the specified key in the <see cref="CacheDictionary{TKey,TValue}"/>.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <value>The value associated with the specified key. </value>
        public TValue this[TKey key]
        {
            // No lifetime check is done here, so an expired value is still returned. Reading it
            // refreshes LastAccess.
            get => this.cache[key].Value;

            set
            {
                // Avoid unnecessary disposes when the value is unchanged.
                if (this.cache.TryGetValue(key, out var existingValue) && existingValue.Value is not null && existingValue.Value.Equals(value))
                {
                    // Keeping the existing container also keeps its CreationDate, so an equal
                    // value does not restart the lifetime.
                    return;
                }

                // The old value is disposed before the new container is stored.
                existingValue?.Dispose();

                // Replace the item.
                this.cache[key] = new CacheItemContainer(value);
            }
        }

        /// <summary>
        /// Removes all elements.
        /// </summary>
        public void Clear()
        {
            // The snapshot is taken before Clear because the containers can no longer be reached
            // afterwards to dispose them.
            var containers = this.cache.Values.ToList();
            this.cache.Clear();

            // Dispose all removed containers.
            containers.ForEach((item) => item.Dispose());
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="CacheDictionary{TKey,TValue}"/> is empty.
        /// </summary>
        /// <value>true if the <see cref="SelfCleaningCache{TKey,TValue}"/> is empty; otherwise, false.</value>
        public bool IsEmpty => this.cache.IsEmpty;

        /// <summary>
        /// Gets a collection containing the keys.
        /// </summary>
        /// <value>An <see cref="T:System.Collections.ICollection{T}"/> containing the keys in the <see cref="cache"/>.</value>
        public ICollection<TKey> Keys => this.cache.Keys;

        /// <summary>
        /// Gets a collection containing the values.
        /// </summary>
        /// <value>An <see cref="T:System.Collections.ICollection{T}"/> containing the values in the <see cref="SelfCleaningCache{TKey,TValue}"/>.</value>
        public ICollection<TValue> Values => this.cache.Values.Select((item) => item.Value).ToList();

        /// <summary>
        /// Gets the number of elements contained in the <see cref="SelfCleaningCache{TKey,TValue}"/>.
        /// </summary>
        /// <value>The number of elements contained in the <see cref="CacheDictionary{TKey,TValue}"/>.</value>
        public int Count => this.cache.Count;

        /// <summary>
        /// Gets the maximum lifetime of an item after which it will not be used anymore until it is recreated.
        /// </summary>
        /// <value>The lifetime limit.</value>
        private DateTime LifetimeLimit => this.maxLifetime == TimeSpan.MaxValue ? DateTime.MinValue : Jaltalia.Diagnostics.EnvironmentHelper.Now - this.maxLifetime;

        /// <summary>
        /// Copies the key and value pairs stored in the <see cref="SelfCleaningCache{TKey,TValue}" /> to a new array.
        /// </summary>
        /// <returns>A new array containing a snapshot of key and value pairs copied from the <see cref="SelfCleaningCache{TKey,TValue}" />.</returns>
        public KeyValuePair<TKey, TValue>[] ToArray()
        {
            // Every Value read here refreshes LastAccess, so a ToArray call postpones Cleanup for
            // all entries.
            return this.cache.ToArray().Select((entry) => new KeyValuePair<TKey, TValue>(entry.Key, entry.Value.Value)).ToArray();
        }

        /// <summary>
        /// Outdates the last access of all entries.<para/>
        /// This call updates all cache items and marks them as they are not in use anymore. The <see cref="Cleanup"/> methods knows which cacheitems are be removable.<para/>
        /// </summary>
        internal void OutdateLastAccessOfAllEntries()
        {
            foreach (var item in this.cache.Values)
            {
                // MinValue is older than any cutoff Cleanup computes, so every entry becomes
                // removable. Each round still removes at most maxItemsToRemove.
                item.LastAccess = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Outdates the creation date of all entries.<para/>
        /// This call updates all cache items and recreates them on next usage because they are outdated now. The <see cref="Cleanup"/> methods knows which cacheitems are be removableed.<para/>
        /// </summary>
        internal void OutdateCreationDateOfAllEntries()
        {
            foreach (var item in this.cache.Values)
            {
                // With a finite maxLifetime, every entry now counts as expired for reads,
                // refreshes and Cleanup.
                item.CreationDate = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose managed state (managed objects).
                PoolBoy.Unsubscribe(this.Cleanup, PoolBoy.DefaultInterval);
                this.Clear();
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            this.Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Removes cache entries by algorithm.
        /// </summary>
        public virtual void Cleanup()
        {
            // Example: with minSecondsCacheItem of 60 at 10:05:00 the cutoff is 10:04:00, so an
            // entry last read at 10:03:30 is removable.
            var outdatedAccess = Diagnostics.EnvironmentHelper.Now - TimeSpan.FromSeconds(this.minSecondsCacheItem);
            var lifetimeLimit = this.LifetimeLimit;

            // The least recently read entries go first, then the oldest. The query is lazy;
            // OrderBy buffers all matches when the foreach starts, so removals in the loop do not
            // disturb the order. Reading LastAccess and CreationDate does not go through Value, so
            // it refreshes nothing.
            var keysToRemove = this.cache.Where((cacheEntry) => cacheEntry.Value.LastAccess < outdatedAccess || cacheEntry.Value.CreationDate < lifetimeLimit)
              .OrderBy((cacheEntry) => cacheEntry.Value.LastAccess).ThenBy((cacheEntry) => cacheEntry.Value.CreationDate).Select((cacheEntry) => cacheEntry.Key);

            int removedItems = 0;

            foreach (var key in keysToRemove)
            {
                // TryRemove can fail when another thread removed the key first; only actual
                // removals count.
                if (this.TryRemove(key))
                {
                    removedItems++;
                }

                // The limit is checked after each key, so one round removes at most
                // maxItemsToRemove entries. The default is 1; the TimeSpan constructor passes
                // int.MaxValue.
                if (removedItems >= this.maxItemsToRemove)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Contains a cache item with <see cref="SelfCleaningCache{TKey,TValue}"/> required meta data.
        /// </summary>
        private sealed class CacheItemContainer : IDisposable
        {
            private TValue item;

            internal DateTime LastAccess { get; set; }

            internal DateTime CreationDate { get; set; }

            internal CacheItemContainer(TValue value)
            {
                this.item = value;
                this.CreationDate = EnvironmentHelper.Now;
                this.LastAccess = this.CreationDate;
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal TValue Value
            {
                get
                {
                    // Every read refreshes LastAccess, and Cleanup depends on that timestamp.
                    this.LastAccess = EnvironmentHelper.Now;
                    return this.item;
                }

                set
                {
                    if (!ReferenceEquals(this.item, value))
                    {
                        (this.item as IDisposable)?.Dispose();
                    }

                    // The previous value was disposed first, unless it is the same instance as
                    // the new one.
                    this.item = value;
                    // Both timestamps are reset, so a replaced value starts a new lifetime.
                    this.CreationDate = EnvironmentHelper.Now;
                    this.LastAccess = this.CreationDate;
                }
            }

            public void Dispose()
            {
                (this.item as IDisposable)?.Dispose();
            }
        }
    }
}
