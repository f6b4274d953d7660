using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;

using Jaltalia.Diagnostics;

namespace Jaltalia.Collections.Concurrent
{
    /// <summary>
    /// Represents a centralized and thread-safe cache whose <c>class</c> - items will be removed after Garabge Collection is invoked and there are no references anymore to the particular item.
    /// </summary>
    /// <typeparam name="TKey">The type of the key.</typeparam>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    public class WeakReferenceCache<TKey, TValue> : ICacheDictionary<TKey, TValue>
        where TValue : class
    {
        #region Private

        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly JaltaliaLog logger = new JaltaliaLog(typeof(WeakReferenceCache<TKey, TValue>));

        /// <summary>
        /// Contains the cache.
        /// </summary>
        private readonly CacheDictionary<TKey, Jaltalia.Internal.WeakReference<TValue>> cache;
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="WeakReferenceCache{TKey, TValue}"/> class.
        /// </summary>
        /// <param name="comparer">The <see cref="IEqualityComparer{T}"/> implementation to use when hashing keys, or null to use the default <see cref="EqualityComparer{T}"/> for the type of the key.</param>
        public WeakReferenceCache(IEqualityComparer<TKey>? comparer = null)
        {
            this.cache = new CacheDictionary<TKey, Jaltalia.Internal.WeakReference<TValue>>(comparer);
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Attempts to add the specified key and value to the <see cref="ICacheDictionary{TKey,TValue}"/>.
        /// </summary>
        /// <param name="key">The key of the element to add. </param>
        /// <param name="value">The value of the element to add.</param>
        /// <returns>
        /// true if the key/value pair was added to the <see cref="WeakReferenceCache{TKey,TValue}"/> successfully; false if the key already exists.
        /// </returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="key"/> or <paramref name="value"/> is null.</exception>
        public bool TryAdd(TKey key, TValue value)
        {
            // Null is rejected because a null Target is read as "collected" throughout this class.
            if (value is null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // Only a weak reference is stored. Unless the caller keeps the value alive, it can be
            // collected at any time.
            return this.cache.TryAdd(key, new Jaltalia.Internal.WeakReference<TValue>(value));
        }

        /// <summary>
        /// Gets the value associated with the specified key.
        /// </summary>
        /// <param name="key">The key of the value to get. </param>
        /// <param name="value">When this method returns, contains the object from the <see cref="WeakReferenceCache{TKey,TValue}"/> that has the specified key, or the default value of the type if the operation failed.</param>
        /// <returns>
        /// true if the key was found in the <see cref="ICacheDictionary{TKey,TValue}"/> and its value is still alive; otherwise, false.
        /// </returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="key"/> is null.</exception>
        public bool TryGetValue(TKey key, [MaybeNullWhen(false)][NotNullWhen(true)] out TValue value)
        {
            value = null;
            var success = this.cache.TryGetValue(key, out var weakReference);

            if (success)
            {
                // Target is read once into a local. That strong reference keeps the value alive
                // for the caller, whereas a second read could return null.
                value = weakReference!.Target;
                success = value is not null;

                if (value is null)
                {
                    // Dead entries are pruned lazily when they are read.
                    _ = this.TryRemove(key);
                }
            }

            return success;
        }

        /// <summary>
        /// Adds a key/value pair to the <see cref="WeakReferenceCache{TKey,TValue}"/> if the key does not already exist.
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
        /// Adds a key/value pair to the <see cref="WeakReferenceCache{TKey,TValue}"/> if the key does not already exist.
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
            if (valueFactory is null)
            {
                throw new ArgumentNullException(nameof(valueFactory));
            }

            var weakReference = this.cache.GetValue(key, (k) => new Jaltalia.Internal.WeakReference<TValue>(valueFactory(k)), allowConcurrentFactoryCalls);
            // Target is copied to a local straight away, so the value cannot be collected between
            // the check and the return.
            var value = weakReference.Target;

            // This branch is also reached when a value just made by the factory was collected
            // before this read, since only the weak reference held it.
            if (value is null)
            {
                value = valueFactory(key);
                // The dead reference is replaced. The strong local is what is returned.
                this.cache[key] = new Jaltalia.Internal.WeakReference<TValue>(value);
            }

            return value;
        }

        /// <summary>
        /// Uses the specified <paramref name="addValueFactory" /> function to add a key/value pair if the key does not already exist, or the specified <paramref name="updateValueFactory"/> function to update the value of a key/value pair if key already exists.
        /// </summary>
        /// <param name="key">Key of the element to add or update.</param>
        /// <param name="addValueFactory">The function used to generate a value for an absent key.</param>
        /// <param name="updateValueFactory">The function used to generate a new value for an existing key
        /// based on the key's existing value.</param>
        /// <returns>The new value for the key. This will be either be the result of <paramref name="addValueFactory"/> (if the key was absent) or the result of <paramref name="updateValueFactory"/> (if the key was present).</returns>
        public TValue AddOrUpdate(TKey key, Func<TKey, TValue> addValueFactory, Func<TKey, TValue, TValue> updateValueFactory)
        {
            // When the old target was already collected, updateValueFactory receives null; the !
            // only silences the compiler.
            TValue result = null!;
            this.cache.AddOrUpdate(key, (localKey) => new Jaltalia.Internal.WeakReference<TValue>(result = addValueFactory(localKey)), (localKey, oldValue) => new Jaltalia.Internal.WeakReference<TValue>(result = updateValueFactory(localKey, oldValue.Target!)));
            return result;
        }

        /// <summary>
        /// Uses <paramref name="addValue"/> to add a key/value pair if the key does not already exist, or the specified <paramref name="updateValueFactory"/> function to update the value of a key/value pair if key already exists.
        /// </summary>
        /// <param name="key">Key of the element to add or update.</param>
        /// <param name="addValue">The value will be added if the key does not already exist.</param>
        /// <param name="updateValueFactory">The function used to generate a new value for an existing key
        /// based on the key's existing value.</param>
        /// <returns>The new value for the key. This will be either be the result of <paramref name="addValue"/> (if the key was absent) or the result of <paramref name="updateValueFactory"/> (if the key was present).</returns>
        public TValue AddOrUpdate(TKey key, TValue addValue, Func<TKey, TValue, TValue> updateValueFactory)
        {
            TValue result = null!;
            this.cache.AddOrUpdate(key, (localKey) => new Jaltalia.Internal.WeakReference<TValue>(result = addValue), (localKey, oldValue) => new Jaltalia.Internal.WeakReference<TValue>(result = updateValueFactory(localKey, oldValue.Target!)));
            return result;
        }

        /// <summary>
        /// Adds a key/value pair to the <see cref="WeakReferenceCache{TKey,TValue}"/> if the key does not already exist.
        /// </summary>
        /// <param name="key">Key of the element to add or update.</param>
        /// <param name="value">The value will be added if the key does not already exist.</param>
        /// <returns>The value by another <paramref name="key"/> or even the <paramref name="value"/> if it was not found.</returns>
        public TValue GetOrAdd(TKey key, TValue value)
        {
            // If the key exists, its current target is returned and nothing in the cache keeps the
            // passed value alive.
            var target = this.cache.GetOrAdd(key, new Jaltalia.Internal.WeakReference<TValue>(value)).Target;

            if (target is null)
            {
                this.cache[key] = new Jaltalia.Internal.WeakReference<TValue>(value);
                target = value;
            }

            return target;
        }

        /// <summary>
        /// Attempts to remove the value that has the specified key from the <see cref="WeakReferenceCache{TKey,TValue}"/>.
        /// </summary>
        /// <param name="key">The key of the element to remove.</param>
        /// <returns><c>true</c> if the element is successfully found and removed; otherwise, <c>false</c>.</returns>
        public bool TryRemove(TKey key)
        {
            var succeeded = this.cache.TryRemove(key, out _);
            // This is logged on every call, including when no entry was removed.
            logger.InfoFormat("Cache-Eintrag entfernt: {0}", key);
            return succeeded;
        }
        #endregion

        /// <summary>
        /// Gets or sets the value associated with the specified key in the <see cref="ICacheDictionary{TKey,TValue}"/>.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <value>The value associated with the specified key. If the specified key is not found, setting this property adds a new element with the specified key to the <see cref="ICacheDictionary{TKey,TValue}"/></value>
        /// <exception cref="System.ArgumentNullException"><paramref name="key"/> is null.</exception>
        /// <exception cref="System.Collections.Generic.KeyNotFoundException">The property is retrieved and key does not exist in the collection.</exception>
        public TValue this[TKey key]
        {
            get
            {
                // A collected target is reported like an absent key. Unlike TryGetValue, the dead
                // entry is left in place.
                var value = this.cache[key].Target;

                if (value is null)
                {
                    throw new KeyNotFoundException();
                }

                return value;
            }

            set
            {
                // Nothing here rejects null. A null value stored this way reads back as missing.
                this.cache[key] = new Jaltalia.Internal.WeakReference<TValue>(value);
            }
        }

        /// <summary>
        /// Removes all elements.
        /// </summary>
        public void Clear()
        {
            // Nothing is disposed here, because the cache holds values only weakly and the callers
            // own them.
            this.cache.Clear();
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="WeakReferenceCache{TKey,TValue}"/> is empty.
        /// </summary>
        /// <value>true if the <see cref="WeakReferenceCache{TKey,TValue}"/> is empty; otherwise, false.</value>
        public bool IsEmpty => this.cache.IsEmpty;

        /// <summary>
        /// Gets a collection containing the keys.
        /// </summary>
        /// <value>An <see cref="T:System.Collections.ICollection{T}"/> containing the keys in the <see cref="cache"/>.</value>
        public ICollection<TKey> Keys
        {
            get
            {
                // StrongBox lets dead entries be marked with null and filtered out, even when TKey
                // is a value type. Count still includes dead entries, so this list can be shorter.
                // A listed key's value can also be collected right after this call.
                return this.cache.ToArray()
                  .Select((entry) => entry.Value.IsAlive ? new StrongBox<TKey>(entry.Key) : null!)
                  .Where((box) => box is not null).Select((box) => box.Value).ToList();
            }
        }

        /// <summary>
        /// Gets a collection containing the values.
        /// </summary>
        /// <value>An <see cref="T:System.Collections.ICollection{T}"/> containing the values in the <see cref="WeakReferenceCache{TKey,TValue}"/>.</value>
        public ICollection<TValue> Values
        {
            // Collected targets are skipped. The returned list holds strong references, so its
            // values stay alive while the caller keeps it.
            get { return this.cache.Values.Select((entry) => entry.Target!).Where((value) => value is not null).ToList(); }
        }

        /// <summary>
        /// Gets the number of elements contained in the <see cref="WeakReferenceCache{TKey,TValue}"/>.
        /// </summary>
        /// <value>The number of elements contained in the <see cref="WeakReferenceCache{TKey,TValue}"/>.</value>
        public int Count => this.cache.Count;

        /// <summary>
        /// Copies the key and value pairs stored in the <see cref="WeakReferenceCache{TKey,TValue}" /> to a new array.
        /// </summary>
        /// <returns>A new array containing a snapshot of key and value pairs copied from the <see cref="WeakReferenceCache{TKey,TValue}" />.</returns>
        public KeyValuePair<TKey, TValue>[] ToArray()
        {
            // Target is read once per entry, so each pair either holds a live value or is dropped.
            return this.cache.ToArray().Select((entry) => new KeyValuePair<TKey, TValue>(entry.Key, entry.Value.Target!)).Where((pair) => pair.Value is not null).ToArray();
        }
    }
}
