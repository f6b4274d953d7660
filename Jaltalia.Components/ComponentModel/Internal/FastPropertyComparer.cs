/*
 * Comparer for a property whose type is known only at run time: it builds the matching
 * FastComparer<TElement, TProperty> by reflection and forwards each comparison to it.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Jaltalia.ComponentModel.Internal
{
    internal sealed class FastPropertyComparer<TElement> : Comparer<TElement> 
    {
        private readonly IComparer<TElement> fastComparer;

        internal FastPropertyComparer(PropertyDescriptor propertyDescriptor, ListSortDirection sortDirection)
        {
            // MakeGenericType throws ArgumentException if TElement is a value type, because
            // FastComparer requires a class.
            System.Type comparerType = typeof(FastComparer<,>).MakeGenericType(typeof(TElement), propertyDescriptor.PropertyType);
            this.fastComparer = (IComparer<TElement>)System.Activator.CreateInstance(comparerType, propertyDescriptor, sortDirection);
        }

        public override int Compare(TElement? x, TElement? y)
        {
            return this.fastComparer.Compare(x, y);
        }
    }

}
