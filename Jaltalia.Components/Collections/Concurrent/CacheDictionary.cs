/*
 * Extends ConcurrentDictionary with GetValue, which can make concurrent callers asking for the
 * same missing key share one run of the value factory. That mode keeps a Lazy per key in a side
 * dictionary, created on first use, until the value is stored in the main dictionary, then removes
 * it. Interface members are implemented explicitly and forward to the base dictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics.CodeAnalysis;

#pragma warning disable CA1710 // Identifiers should have correct suffix

namespace Jaltalia.Collections.Concurrent
{
	[Serializable]
    public class CacheDictionary<TKey, TValue> : ConcurrentDictionary<TKey, TValue>, ICacheDictionary<TKey, TValue>
    {
        private ConcurrentDictionary<TKey, Lazy<TValue>>? pendingFactoryCalls;
        /// <summary>
        /// EnsureInitialized may build more than one dictionary under a race but publishes only
        /// one, so every caller sees the same instance.
        /// </summary>
        private ConcurrentDictionary<TKey, Lazy<TValue>> PendingFactoryCalls  => LazyInitializer.EnsureInitialized(ref this.pendingFactoryCalls);

        public CacheDictionary()
            : base()
        {
        }

        public CacheDictionary(IEnumerable<KeyValuePair<TKey, TValue>> collection)
            : base(collection)
        {
        }

        public CacheDictionary(IEqualityComparer<TKey> comparer)
            : base(comparer ?? EqualityComparer<TKey>.Default)
        {
        }

        public CacheDictionary(IEnumerable<KeyValuePair<TKey, TValue>> collection, IEqualityComparer<TKey> comparer)
            : base(collection, comparer ?? EqualityComparer<TKey>.Default)
        {
        }

        public CacheDictionary(int concurrencyLevel, int capacity)
            : base(concurrencyLevel, capacity)
        {
        }

        public CacheDictionary(int concurrencyLevel, IEnumerable<KeyValuePair<TKey, TValue>> collection, IEqualityComparer<TKey> comparer)
            : base(concurrencyLevel, collection, comparer ?? EqualityComparer<TKey>.Default)
        {
        }

        public TValue GetValue(TKey key, Func<TKey, TValue> valueFactory)
        {
            // ConcurrentDictionary.GetOrAdd may run the factory more than once for a key when
            // callers race, keeping only one result.
            return this.GetOrAdd(key, valueFactory);
        }

        public TValue GetValue(TKey key, Func<TKey, TValue> valueFactory, bool allowConcurrentFactoryCalls)
        {
            if (allowConcurrentFactoryCalls)
            {
                return this.GetOrAdd(key, valueFactory);
            }
            else
            {
                // Checked here because the factory is only invoked later, inside the Lazy.
                if (valueFactory is null)
                {
                    throw new ArgumentNullException(nameof(valueFactory));
                }

                // Fast path: an existing value is returned without touching the pending calls.
                if (base.TryGetValue(key, out var existing))
                {
                    return existing;
                }

                // The Lazy uses its default thread-safe mode, so threads that get the same
                // instance from GetOrAdd run the factory once and share its value; extra Lazy
                // instances built in a race are discarded before running anything.
                var lazy = this.PendingFactoryCalls.GetOrAdd(key, k => new Lazy<TValue>(() => valueFactory(k)));

                // The pending entry is removed in finally even when the factory throws; a Lazy in
                // this mode caches its exception, so removal lets a later call retry with a fresh
                // Lazy.
                try
                {
                    // Make sure that even if we pass the check above we get a value 
                    // by delegating to the supplier parameter
                    return base.GetOrAdd(key, lazy.Value);
                }
                finally
                {
                    // This may already have been removed, that is okay
                    this.PendingFactoryCalls.TryRemove(key, out var _);
                }
            }
        }

		/// <summary>
		/// Removes the key and discards its value.
		/// </summary>
		public bool TryRemove(TKey key)
		{
            return base.TryRemove(key, out _);
        }

        bool ICacheDictionary<TKey, TValue>.TryAdd(TKey key, TValue value)
        {
            return base.TryAdd(key, value);
        }

        TValue ICacheDictionary<TKey, TValue>.AddOrUpdate(TKey key, Func<TKey, TValue> addValueFactory, Func<TKey, TValue, TValue> updateValueFactory)
        {
            return base.AddOrUpdate(key, addValueFactory, updateValueFactory);
        }

        TValue ICacheDictionary<TKey, TValue>.AddOrUpdate(TKey key, TValue addValue, Func<TKey, TValue, TValue> updateValueFactory)
        {
            return base.AddOrUpdate(key, addValue, updateValueFactory);
        }

        TValue ICacheDictionary<TKey, TValue>.GetOrAdd(TKey key, TValue value)
        {
            return base.GetOrAdd(key, value);
        }

        bool ICacheDictionary<TKey, TValue>.IsEmpty => base.IsEmpty;
        KeyValuePair<TKey, TValue>[] ICacheDictionary<TKey, TValue>.ToArray() => base.ToArray();
    }
}
