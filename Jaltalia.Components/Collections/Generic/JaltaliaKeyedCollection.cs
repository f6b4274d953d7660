/*
 * Keyed collection base that adds a try-style lookup by key and makes ICollection<TItem>.Contains
 * test items rather than keys. Both methods use the base class's key dictionary when it exists and
 * otherwise scan the items, matching keys with the collection's comparer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.Collections.Generic
{
    [DebuggerTypeProxy(typeof(CollectionDebugView<object>))]
    public abstract class JaltaliaKeyedCollection<TKey, TItem> : KeyedCollection<TKey, TItem>, ICollection<TItem> where TKey : notnull
    {
        /// <summary>
        /// A threshold of 0 makes the base class build its dictionary as soon as the first item is
        /// added.
        /// </summary>
        protected JaltaliaKeyedCollection() : this(null, 0)
        {
        }

        protected JaltaliaKeyedCollection(IEqualityComparer<TKey>? comparer) : this(comparer, 0)
        {
        }

        protected JaltaliaKeyedCollection(IEqualityComparer<TKey>? comparer, int dictionaryCreationThreshold) : base(comparer, dictionaryCreationThreshold)
        {
        }

        public virtual bool TryGetItem(TKey key, [NotNullWhen(true)]out TItem? item)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (this.Dictionary != null)
            {
                // A key that maps to a null item counts as not found.
                return this.Dictionary.TryGetValue(key, out item) && item != null;
            }

            foreach (TItem tmpItem in this.Items)
            {
                if (tmpItem != null && this.Comparer.Equals(this.GetKeyForItem(tmpItem), key))
                {
                    item = tmpItem; 
                    return true;
                }
            }

            item = default;
            return false;
        }

        public bool ContainsItem(TItem item)
        {
            TKey key;
            IDictionary<TKey, TItem>? dict = this.Dictionary;
            // Falls back to the list's own equality when there is no dictionary or the item yields
            // a null key.
            if (dict == null || (key = this.GetKeyForItem(item)) == null)
            {
                return this.Items.Contains(item);
            }

            // Checking the stored item as well means that a different item with the same key is
            // not reported as contained.
            return dict.TryGetValue(key, out TItem? itemInDict) && EqualityComparer<TItem>.Default.Equals(itemInDict, item);
        }

        bool ICollection<TItem>.Contains(TItem item)
        {
            return this.ContainsItem(item);
        }
    }
}
