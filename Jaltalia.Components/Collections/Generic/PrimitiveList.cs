/*
 * Bindable, sortable list of plain values in which each value is wrapped in a PrimitiveWrapper, so
 * list-binding code sees objects. Overloads let callers add either raw values or wrappers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jaltalia.ComponentModel;

namespace Jaltalia.Collections.Generic
{
    public sealed class PrimitiveList<T> : SortableBindingList<PrimitiveWrapper<T>>
    {
        #region Public Constructors

        /// <summary>
        /// Preallocates capacity for the source's count before copying its items.
        /// </summary>
        public PrimitiveList(ICollection<T> list) : base(new List<PrimitiveWrapper<T>>(JaltaliaAssert.IsNotNull(list, nameof(list)).Count))
        {
            this.AddRange((IEnumerable<T>) list);
        }

        /// <summary>
        /// The cast sends the array to the collection constructor rather than back to this one.
        /// </summary>
        public PrimitiveList(params T[] items) : this((ICollection<T>) items)
        {
        }
        #endregion

        #region Public Methods

        public void Add(T item)
        {
            this.Add(new PrimitiveWrapper<T>(item));
        }

        public void AddRange(IEnumerable<PrimitiveWrapper<T>> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            foreach (PrimitiveWrapper<T> item in items)
            {
                this.Add(item);
            }
        }

        public void AddRange(IEnumerable<T> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            foreach (T item in items)
            {
                this.Add(item);
            }
        }

        /// <summary>
        /// Linear scan that compares wrapped values with object.Equals, so two nulls match.
        /// </summary>
        public bool Contains(T item)
        {
            return this.Any(x => object.Equals(x.Value, item));
        }
        #endregion
    }
}
