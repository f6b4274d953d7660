/*
 * Holds workflow context properties as a string-to-string dictionary that travels through data
 * contract serialization. Set and Get key each entry by the enum member's name, so keys from
 * different enum types with the same member name share one entry. Typed values are turned into and
 * out of text by StringConvert. Merge copies another container's entries over this one, and
 * enumeration yields the raw string pairs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Jaltalia.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.Workflow
{
    [DataContract(Namespace = "http://vendor.example/Workflow")]
    [SuppressMessage("Naming", "CA1710:Identifiers should have correct suffix")]
    public sealed class ContextPropertyContainer : IEnumerable<KeyValuePair<string, string>>
    {
        #region ------------------------------------------------------ Fields

        /// <summary>
        /// This dictionary is the only state, and it is serialized under the name
        /// ContextProperties, so renaming the field does not change the wire format.
        /// </summary>
        [DataMember(Name = "ContextProperties")]
        private readonly IDictionary<string, string> contextProperties = new Dictionary<string, string>();


        #endregion

        #region ------------------------------------------------- Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public ContextPropertyContainer()
        {
            // no action
        }

        #endregion

        #region ----------------------------------------------------- Methods

        /// <summary>
        /// Gets a context property
        /// </summary>
        public TValue Get<TValue>(Enum key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            // The key is the enum's ToString, so Color.Red becomes "Red". A missing key returns
            // default(TValue), such as 0 or null, without calling StringConvert.
            if (contextProperties.TryGetValue(key.ToString(), out string stringValue))
            {
                return StringConvert.ToValue<TValue>(stringValue);
            }

            return default(TValue);
        }

        /// <summary>
        /// Gets a context property, but only if it has been set to a non-default value
        /// </summary>
        public bool TryGet<TValue>(Enum key, [NotNullWhen(true),MaybeNullWhen(false)] out TValue value)
        {
            value = Get<TValue>(key);

            if (value != null)
            {
                // A found value equal to the type's default also counts as unset, so an entry that
                // reads back as 0 for int gives false with value 0.
                return !object.Equals(default(TValue), value);
            }

            return false;
        }

        /// <summary>
        /// Sets a context property
        /// </summary>
        public void Set<TValue>(Enum key, TValue value)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            contextProperties[key.ToString()] = StringConvert.ToString<TValue>(value);
        }

        /// <summary>
        /// Merges the context properties of one container into another
        /// </summary>
        public void Merge(ContextPropertyContainer other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            foreach (KeyValuePair<string, string> item in other.contextProperties)
            {
                // Entries from other overwrite keys of the same name here; keys found only in this
                // container are kept.
                contextProperties[item.Key] = item.Value;
            }
        }

        #endregion

        #region ------------------------------------- Interface implementations

        IEnumerator<KeyValuePair<string, string>> IEnumerable<KeyValuePair<string, string>>.GetEnumerator()
        {
            return contextProperties.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return contextProperties.GetEnumerator();
        }

        #endregion
    }
}
