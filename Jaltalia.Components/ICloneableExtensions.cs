using System;
using System.Collections.Generic;

namespace Jaltalia
{
    /// <summary>
    /// Provides a set of extension methods for the <see cref="ICloneable"/> type.
    /// </summary>
    public static class ICloneableExtensions
    {
        /// <summary>
        /// Creates a shallow copy of a list.
        /// </summary>
        /// <typeparam name="T">The type of elements of the list.</typeparam>
        /// <param name="source">The list to clone.</param>
        /// <returns>A new instance containing copies of <paramref name="source"/> elements.</returns>
        public static List<T> CloneList<T>(this ICollection<T> source) where T : class, ICloneable
        {
            // A null source gives null, not an empty list.
            if (source == null)
            {
                return null;
            }

            // Presized to the source count, since exactly one entry is added per element.
            List<T> result = new(source.Count);
            foreach (T obj in source)
            {
                // Null elements stay null in the result, so its count always equals the source
                // count.
                result.Add((T)obj?.Clone());
            }

            return result;
        }

        /// <summary>
        /// Creates a shallow copy of a given object.
        /// </summary>
        /// <typeparam name="T">The type of elements of the list.</typeparam>
        /// <param name="source">The object to clone.</param>
        /// <returns>A new instance containing copy of <paramref name="source"/>.</returns>
        public static T CloneObject<T>(this T source) where T : class, ICloneable => (T)source?.Clone();
    }
}
