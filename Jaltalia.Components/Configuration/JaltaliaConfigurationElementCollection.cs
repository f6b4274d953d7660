/*
 * Generic base for configuration collections keyed by each element's Name. It exposes the elements
 * both as an IList<TElement> and as a BindingList for data binding, and the explicit list members
 * map onto the ConfigurationElementCollection Base* methods. The first read of BindingList
 * re-sorts the stored elements by name and wraps the collection. After that, renaming an element
 * to a name another element already has is rejected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Linq;
using Jaltalia.Collections.Generic;

namespace Jaltalia.Configuration
{
    public abstract class JaltaliaConfigurationElementCollection<TElement> : ConfigurationElementCollection, IList<TElement>, IJaltaliaConfigurationElementCollection
        where TElement : JaltaliaConfigurationElementBase, new()
    {
        protected sealed override ConfigurationElement CreateNewElement() => new TElement();

        /// <summary>
        /// Name is the key, so lookups and removals by key go by name.
        /// </summary>
        protected sealed override object GetElementKey(ConfigurationElement element) => element != null ? ((TElement)element).Name : throw new ArgumentNullException(nameof(element));

        protected new object this[string propertyName]
        {
            get => base[propertyName];
            set
            {
                // Trailing whitespace is stripped from strings before storing, as in the section
                // base class.
                if (value is string s) value = s.TrimEnd();
                base[propertyName] = value;
            }
        }

        private BindingList<TElement> bindingList;

        public BindingList<TElement> BindingList
        {
            get
            {
                if (bindingList == null)
                {
                    // ToList takes a snapshot before BaseClear empties the collection; a lazy
                    // OrderBy would enumerate the already emptied collection. Example: stored
                    // names "b", "a" are re-added as "a", "b".
                    var items = this.OrderBy(item => item.Name).ToList();

                    BaseClear();

                    foreach (TElement item in items)
                    {
                        BaseAdd(item);
                    }

                    // The BindingList wraps this collection itself, so edits made through it reach
                    // the configuration collection via the explicit IList members.
                    bindingList = new BindingList<TElement>(this);
                    bindingList.ListChanged += BindingList_ListChanged;
                }

                return bindingList;
            }
        }
        IBindingList IJaltaliaConfigurationElementCollection.BindingList => BindingList;

        private void BindingList_ListChanged(object sender, ListChangedEventArgs e)
        {
            // Only changes reported for the Name property are checked; additions, removals and
            // other edits pass through.
            if (e.ListChangedType != ListChangedType.ItemChanged || e.PropertyDescriptor?.Name != nameof(JaltaliaConfigurationElementBase.Name)) return;

            TElement changedItem = bindingList[e.OldIndex];
            // Names are compared with string ==, which is ordinal and case-sensitive, so "Mail"
            // and "mail" do not count as duplicates here.
            var item = bindingList.FirstOrDefault(i => i != changedItem && i.Name == changedItem.Name);
            if (item != null) throw new ConstraintException(JaltaliaErrors.DuplicateName.FormatWith(item.Name));
        }

        /// <summary>
        /// Wraps the non-generic base enumerator so foreach, OrderBy and CopyTo see TElement items.
        /// </summary>
        public new IEnumerator<TElement> GetEnumerator() => new EnumeratorWrapper<TElement>(base.GetEnumerator());

        #region IList<TElement> Members

        int IList<TElement>.IndexOf(TElement item) => BaseIndexOf(item);
        void IList<TElement>.Insert(int index, TElement item) => BaseAdd(index, item);

        TElement IList<TElement>.this[int index]
        {
            get => (TElement)BaseGet(index);
            // Removing and then inserting at the same index keeps the replaced element's position.
            set
            {
                BaseRemoveAt(index);
                BaseAdd(index, value);
            }
        }

        #endregion

        #region ICollection<TElement> Members

        void ICollection<TElement>.Add(TElement item) => BaseAdd(item);
        void ICollection<TElement>.Clear() => BaseClear();
        bool ICollection<TElement>.Contains(TElement item) => BaseIndexOf(item) >= 0;
        /// <summary>
        /// Copies in enumeration order starting at arrayIndex; an array that is too short throws
        /// once the index runs past its end.
        /// </summary>
        void ICollection<TElement>.CopyTo(TElement[] array, int arrayIndex) { foreach (TElement item in this) array[arrayIndex++] = item; }
        bool ICollection<TElement>.IsReadOnly => IsReadOnly();

        bool ICollection<TElement>.Remove(TElement item)
        {
            if (BaseIndexOf(item) < 0) return false;

            // Removal is by key, i.e. by name, after confirming the item is present.
            BaseRemove(GetElementKey(item));

            return true;
        }

        void IList<TElement>.RemoveAt(int index) => BaseRemoveAt(index);

        #endregion
    }
}
