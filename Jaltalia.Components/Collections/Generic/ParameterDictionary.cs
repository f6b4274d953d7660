/*
 * String-keyed dictionary of loosely typed values that also accepts enum keys, storing them under
 * the enum's name. It offers typed reads and two bulk operations: Merge and SynchronizeWith, both
 * of which raise Merged so listeners can react to bulk changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Jaltalia.Collections.Generic
{
    [Serializable]
    public sealed class ParameterDictionary : Dictionary<string, object?>
    {
        /// <summary>
        /// Used by the serializer to rebuild an instance.
        /// </summary>
        private ParameterDictionary(SerializationInfo? info, StreamingContext context) : base(info, context)
        {
        }

        public ParameterDictionary()
        {
        }

        #region Events

        public event EventHandler<EventArgs>? Merged;
        #endregion

        #region Public Methods

        /// <summary>
        /// Enum keys become their ToString text, so Color.Red and the string "Red" name the same
        /// entry.
        /// </summary>
        public bool TryGetValue<TValue>(Enum key, out TValue value)
        {
            return this.TryGetValue(JaltaliaAssert.IsNotNull(key, nameof(key)).ToString(), out value);
        }

        public object? this[Enum key]
        {
            get => this[JaltaliaAssert.IsNotNull(key, nameof(key)).ToString()];
            set => this[JaltaliaAssert.IsNotNull(key, nameof(key)).ToString()] = value;
        }

        public void Add<TValue>(Enum key, TValue value)
        {
            this.Add(JaltaliaAssert.IsNotNull(key, nameof(key)).ToString(), value);
        }

        public bool Remove(Enum key)
        {
            return this.Remove(JaltaliaAssert.IsNotNull(key, nameof(key)).ToString());
        }

        /// <summary>
        /// Returns false and the default value when the key is absent; a stored value that is not a
        /// TValue makes the cast throw.
        /// </summary>
        public bool TryGetValue<TValue>(string key, out TValue value)
        {
            bool found = base.TryGetValue(key, out object? tmpValue);
            TValue result = found
                            ? (TValue)tmpValue
                            : default;
            value = result;
            return found;
        }

        /// <summary>
        /// Adds or overwrites each entry of other but never removes any; Merged fires whenever
        /// other is non-empty, even if nothing changed.
        /// </summary>
        public void Merge(IDictionary<string, object?>? other)
        {
            if (other == null || !other.Any())
            {
                return;
            }

            foreach (KeyValuePair<string, object?> keyValuePair in other)
            {
                this[keyValuePair.Key] = keyValuePair.Value;
            }

            this.FireMerged();
        }

        /// <summary>
        /// Makes this dictionary hold exactly the entries of other and returns whether anything
        /// changed; Merged fires only on a change.
        /// </summary>
        public bool SynchronizeWith(IDictionary<string, object?>? other)
        {
            bool hasChanges = false;
            if (other == null || !other.Any())
            {
                // A null or empty source empties this dictionary, and the result is true only if
                // it had entries. Merged is not raised in this branch.
                hasChanges = this.Any();
                this.Clear();
                return hasChanges;
            }

            foreach (KeyValuePair<string, object?> keyValuePair in other)
            {
                // Values are compared with object.Equals, so equal boxed numbers or strings are
                // not rewritten.
                if (!base.TryGetValue(keyValuePair.Key, out object? val) || !object.Equals(val, keyValuePair.Value))
                {
                    hasChanges = true;
                    this[keyValuePair.Key] = keyValuePair.Value;
                }
            }

            // ToList copies the keys first, because removing from the dictionary while enumerating
            // its Keys throws.
            foreach (string key in this.Keys.ToList())
            {
                if (!other.ContainsKey(key))
                {
                    hasChanges = true;
                    this.Remove(key);
                }
            }

            if (hasChanges)
            {
                this.FireMerged();
            }

            return hasChanges;
        }

        #endregion

        #region Private Methods

        void FireMerged()
        {
            this.Merged?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
