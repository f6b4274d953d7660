/*
 * Data-contract-serializable bag that stores values by the string form of enum keys, so a value
 * set under one enum member is found by any enum value whose ToString gives the same text. Typed
 * reads pass stored objects through UnboxHelper. AsDictionary exposes the same underlying
 * dictionary as string pairs via a cached adapter whose reads convert values with StringConvert
 * and whose writes store strings. Merges copy entries in with the last write winning.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using System.ComponentModel;
using Jaltalia.Internal;
using Jaltalia.Serialization;

namespace Jaltalia.Collections.Generic
{
    [DataContract(Namespace = "http://jaltalia.example/Jaltalia/Collections/Generic")]
    [KnownType(typeof(System.DBNull))]
    public sealed class PropertyBag
    {
        /// <summary>
        /// Not a data member, so it is not serialized; after deserialization AsDictionary builds it
        /// again on first use.
        /// </summary>
        private DictionaryAdapter dictionaryAdapter;

        [DataMember(Name = "Values", IsRequired = true)]
        private readonly IDictionary<string, object> values;

        public PropertyBag() : this(new Dictionary<string, object>()) { }

        internal PropertyBag(IDictionary<string, object> dictionary)
        {
            this.values = dictionary ?? throw new System.ArgumentNullException(nameof(dictionary));
        }
        
        /// <summary>
        /// key.ToString() gives the member name, for example Color.Red becomes "Red", and an
        /// undefined value gives its number. A Dictionary's Add throws when the key is already
        /// present, whereas Set overwrites.
        /// </summary>
        public void Add<TKey, TValue>(TKey key, TValue value) where TKey : struct, System.Enum
        {
			values.Add(key.ToString(), value);
		}

        public bool TryGet<TKey, TValue>(TKey key, [NotNullWhen(true), MaybeNullWhen(false)]out TValue value) where TKey : struct, System.Enum
        {
            bool exists = values.TryGetValue(key.ToString(), out object item);
            // A missing key yields default and false without calling Unbox.
            value = exists ? UnboxHelper<TValue>.Unbox(item) : default;
            return exists;
        }

        /// <summary>
        /// Takes a boxed System.Enum, so any enum type works without a generic key parameter; a
        /// missing key throws KeyNotFoundException instead of returning default.
        /// </summary>
        public TValue Get<TValue>(System.Enum key)
        {
            if (key == null)
            {
                throw new System.ArgumentNullException(nameof(key));
            }
            if (!values.TryGetValue(key.ToString(), out var item))
            {
                throw new KeyNotFoundException(JaltaliaErrors.KeyNotFound.FormatWith(key));
            }
            return UnboxHelper<TValue>.Unbox(item);
        }
        
        public void Set<TKey, TValue>(TKey key, TValue value) where TKey : struct, System.Enum
        {
            values[key.ToString()] = value;
        }

        public bool IsEmpty
        {
            get
            {
                // A null dictionary counts as empty.
                return (values?.Count ?? 0) == 0;
            }
        }

        public bool HasValues
        {
            get
            {
                return !IsEmpty;
            }
        }

        /// <summary>
        /// Entries from other overwrite same-named entries here; a null argument is ignored.
        /// </summary>
        internal void Merge(IDictionary<string, object> other)
        {
            if (other != null)
            {
                foreach (var item in other)
                {
                    values[item.Key] = item.Value;
                }
            }
        }

        public void Merge<TKey, TValue>(IEnumerable<KeyValuePair<TKey, TValue>> other) where TKey : struct, System.Enum
        {
            if (other != null)
            {
                foreach (var item in other)
                {
                    values[item.Key.ToString()] = item.Value;
                }
            }
        }

        public void Merge(PropertyBag other)
        {
            if (other != null)
            {
                this.Merge(other.values);
            }
        }

        public IEnumerable<KeyValuePair<TKey, TValue>> AsEnumerable<TKey, TValue>() where TKey : struct, System.Enum
        {
            // Deferred: keys are parsed only while enumerating, and Enum.Parse throws for a stored
            // key that is not a name or value of TKey, so every entry must come from one enum
            // type.
            return values.Select(item => new KeyValuePair<TKey, TValue>((TKey)System.Enum.Parse(typeof(TKey), item.Key), UnboxHelper<TValue>.Unbox(item.Value)));
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public IDictionary<string, string> AsDictionary
        {
            get
            {
                // Created on first access and then reused; it wraps the same dictionary, so writes
                // through either view are visible to both.
                return this.dictionaryAdapter ?? (this.dictionaryAdapter = new DictionaryAdapter(values));
            }
        }
        
        private sealed class DictionaryAdapter : IDictionary<string, string>, IReadOnlyDictionary<string, string>
        {
        	private IDictionary<string, object> wrapped;

			public DictionaryAdapter(IDictionary<string, object> wrapped)
			{
				this.wrapped = wrapped;
			}

            public string this[string key] 
            {
                get => StringConvert.ToString(wrapped[key]!);
                // Stores the string itself, so a later typed Get reads back a string, not the
                // original type.
                set => wrapped[key] = value;
            }

            public ICollection<string> Keys => wrapped.Keys;

            /// <summary>
            /// Builds a new converted list on each call; changing it does not change the bag.
            /// </summary>
            public ICollection<string> Values => wrapped.Values.Select(StringConvert.ToString).ToList();

            public int Count => wrapped.Count;

            public bool IsReadOnly => wrapped.IsReadOnly;

            IEnumerable<string> IReadOnlyDictionary<string, string>.Keys => Keys;

            IEnumerable<string> IReadOnlyDictionary<string, string>.Values => Values;

            public void Add(string key, string value)
            {
                wrapped.Add(key, value);
            }

            public void Add(KeyValuePair<string, string> item)
            {
                wrapped.Add(new KeyValuePair<string, object>(item.Key, item.Value));
            }

            public void Clear()
            {
                wrapped.Clear();
            }

            public bool Contains(KeyValuePair<string, string> item)
            {
                // The pair carries the string itself, so matching depends on how the wrapped
                // dictionary compares the stored object with that string, not with its converted
                // form; the same holds for Remove of a pair.
                return wrapped.Contains(new KeyValuePair<string, object>(item.Key, item.Value));
            }

            public bool ContainsKey(string key)
            {
                return wrapped.ContainsKey(key);
            }

            public void CopyTo(KeyValuePair<string, string>[] array, int arrayIndex)
            {
            	JaltaliaAssert.EnsureNotNull(array, nameof(array), null);
                // The unsigned cast also rejects negatives: -1 becomes 4294967295, which exceeds
                // any length. An index equal to Length passes here and is left to the room check.
                if ((uint)arrayIndex > (uint)array.Length)
                    throw new System.ArgumentOutOfRangeException(nameof(arrayIndex), arrayIndex, message: null);
                // Checks room for all entries: Length 5, arrayIndex 3 and Count 3 leave 2 slots,
                // so it throws.
                if (array.Length - arrayIndex < this.Count)
                    throw new System.ArgumentOutOfRangeException(nameof(array), array, message: null);

                foreach (var item in wrapped)
                {
                    array[arrayIndex++] = new KeyValuePair<string, string>(item.Key, StringConvert.ToString(item.Value));
                }
            }

            public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
            {
                // Values are converted lazily as the enumerator advances.
                return wrapped.Select(item => new KeyValuePair<string, string>(item.Key, StringConvert.ToString(item.Value))).GetEnumerator();
            }

            public bool Remove(string key)
            {
                return wrapped.Remove(key);
            }

            public bool Remove(KeyValuePair<string, string> item)
            {
                return wrapped.Remove(new KeyValuePair<string, object>(item.Key, item.Value));
            }

            public bool TryGetValue(string key, [MaybeNullWhen(false)] out string value)
            {
                if (wrapped.TryGetValue(key, out var val))
                {
                    value = StringConvert.ToString(val);
                    return true;
                }
                // Null on a miss is permitted by MaybeNullWhen(false).
                value = null;
                return false;
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return this.GetEnumerator();
            }
        }
    }
}
