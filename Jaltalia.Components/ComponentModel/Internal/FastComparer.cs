/*
 * Compares two elements by the value of one property, in the given sort direction, using the
 * default comparer for the property type. The constructor resolves the property on TElement and
 * builds a getter once. That getter is a delegate bound to the property's get method when one can
 * be found, and PropertyDescriptor.GetValue otherwise, so most comparisons avoid a descriptor
 * call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Jaltalia.ComponentModel;
using Jaltalia.Reflection;

namespace Jaltalia.ComponentModel.Internal
{
    internal sealed class FastComparer<TElement, TProperty> : IComparer<TElement> where TElement : class 
    {
        #region Fields

        private readonly IComparer<TProperty> propertyComparer;

        private readonly ListSortDirection sortDirection;

        private readonly Func<TElement, TProperty> propertyGetter;
        #endregion

        #region Constructors
        public FastComparer(PropertyDescriptor propertyDescriptor, ListSortDirection sortDirection)
        {
            // A descriptor from another type is replaced by TElement's property of the same name;
            // if there is none, MissingMemberException is thrown.
            if (!propertyDescriptor.ComponentType.IsAssignableFrom(typeof(TElement)))
            {
                PropertyDescriptor? filteredPropertyDescriptor = TypeDescriptor.GetProperties(typeof(TElement)).Cast<PropertyDescriptor>().FirstOrDefault(descriptor => descriptor.Name == propertyDescriptor.Name);
                propertyDescriptor = filteredPropertyDescriptor ?? throw new MissingMemberException(typeof(TElement).Name, propertyDescriptor.Name);
            }

            this.propertyComparer = Comparer<TProperty>.Default;
            this.sortDirection = sortDirection;
            this.propertyGetter = CreatePropertyGetter(propertyDescriptor);
        }

        private static Func<TElement, TProperty> CreatePropertyGetter(PropertyDescriptor propertyDescriptor)
        {
            // Reads the descriptor's private propInfo field; when it is absent or has no public
            // getter, the slower GetValue path is used.
            System.Reflection.PropertyInfo? propInfo = propertyDescriptor.GetFieldValueOrDefault<System.Reflection.PropertyInfo>("propInfo");
            var getMethod = propInfo?.GetGetMethod();
            if (getMethod != null)
            {
                return getMethod.CreateDelegate<Func<TElement, TProperty>>();
            }
            return element => (TProperty)propertyDescriptor.GetValue(element);
        }
        #endregion

        #region Public Methods

        public int Compare(TElement? x, TElement? y)
        {
            if (ReferenceEquals(x, y))
            {
                return 0;
            }

            // Nulls sort first in both directions, because these checks run before the direction
            // is applied.
            if (x is null)
            {
                return -1;
            }

            if (y is null)
            {
                return 1;
            }

            TProperty xValue = this.propertyGetter.Invoke(x);
            TProperty yValue = this.propertyGetter.Invoke(y);
            // Descending swaps the arguments. For values 3 and 5, ascending compares 3 to 5 and
            // gets a negative result, while descending compares 5 to 3 and gets a positive one.
            return this.sortDirection == ListSortDirection.Ascending
                    ? this.propertyComparer.Compare(xValue, yValue)
                    : this.propertyComparer.Compare(yValue, xValue);
        }
        #endregion
    }
}
