/*
 * Thread-safe set that stores its elements as keys of a ConcurrentDictionary whose values are
 * unused nulls; every operation forwards to that dictionary.
 */
using Jaltalia.Linq;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace Jaltalia.Collections.Concurrent
{
    [Serializable]
    [ComVisible(false)]
    [DebuggerDisplay("Count = {Count}")]
    public sealed class ConcurrentHashSet<T> : IEnumerable<T>, ICollection<T>
    {
        private readonly ConcurrentDictionary<T, object?> items = null!;

        public ConcurrentHashSet()
            : this(default(IEnumerable<T>))
        {
        }

        public ConcurrentHashSet(IEnumerable<T>? collection)
        {
            // Distinct is needed because the ConcurrentDictionary constructor throws on duplicate
            // keys in the supplied pairs.
            items = collection is null
                ? new ConcurrentDictionary<T, object?>()
                : new ConcurrentDictionary<T, object?>(collection.Distinct().Select(item => new KeyValuePair<T, object?>(item, default)));
        }

        public int Count => items.Count;

        public bool TryAdd(T value)
        {
            return items.TryAdd(value, default);
        }

        public bool Contains(T item)
        {
            return items.ContainsKey(item);
        }

        public bool TryRemove(T value)
        {
            return items.TryRemove(value, out object? _);
        }

        public void Clear()
        {
            items.Clear();
        }

        public T[] ToArray()
        {
            // Keys returns a snapshot, so ToArray, ToList and enumeration see the set as of the
            // call, unaffected by later changes.
            return items.Keys.ToArray();
        }

        public IList<T> ToList()
        {
            return items.Keys.ToList();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.Keys.GetEnumerator();
        }

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        void ICollection<T>.Add(T item)
        {
            // The TryAdd result is dropped, so adding an existing element is silently ignored.
            this.TryAdd(item);
        }

        void ICollection<T>.CopyTo(T[] array, int _)
        {
            // Always throws, whatever the arguments.
            throw new NotSupportedException(JaltaliaErrors.NoThreadSafeImplementationPossible);
        }

        /// <summary>
        /// Reports the dictionary's own read-only flag, which is false for ConcurrentDictionary.
        /// </summary>
        bool ICollection<T>.IsReadOnly => ((ICollection<KeyValuePair<T, object?>>)this.items).IsReadOnly;

        bool ICollection<T>.Remove(T item)
        {
            return this.TryRemove(item);
        }
    }
}
