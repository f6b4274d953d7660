using Jaltalia.Collections.Generic;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Jaltalia
{
    /// <summary>
    /// Provides a set of extension methods for <see cref="IList{T}"/>.
    /// </summary>
    public static class ListExtensions
    {
        /// <summary>
        /// Determines whether a sequence is null or contains no elements.
        /// </summary>
        /// <typeparam name="T">The type of the elements of collection.</typeparam>
        /// <param name="collection">An <see cref="ICollection{T}"/> to check for emptiness.</param>
        /// <returns><see langword="true"/> if the <see cref="ICollection{T}"/> is null or empty; otherwise, <see langword="false"/>.</returns>
        public static bool IsNullOrEmpty<T>([NotNullWhen(false)] this ICollection<T>? collection) => collection == null || collection.Count == 0;

        /// <summary>
        /// Adds the elements of the specified array to the end of the <see cref="ICollection{T}"/>.
        /// </summary>
        /// <typeparam name="T">The type of the elements of source.</typeparam>
        /// <param name="collection">The collection whose elements should be added to the end of the <see cref="ICollection{T}"/>. Cannot be <see langword="null"/>.</param>
        /// <param name="elements">An array whose elements should be added to the end of the <see cref="ICollection{T}"/>.</param>
        public static void Add<T>(this ICollection<T>? collection, params T[]? elements)
        {
            // Null and empty arrays add nothing, and a null collection is not checked in that
            // case.
            if (ListExtensions.IsNullOrEmpty(elements))
            {
                return;
            }

            Add<T, T>(collection, elements);
        }

        /// <summary>
        /// Adds the elements of the specified enumerable to the end of the <see cref="ICollection{T}"/>.
        /// </summary>
        /// <typeparam name="T">The type of the elements of <see cref="ICollection{T}"/>.</typeparam>
        /// <typeparam name="TEnumElement">The type of the elements of source.</typeparam>
        /// <param name="collection">The collection whose elements should be added to the end of the <see cref="ICollection{T}"/>. Cannot be <see langword="null"/>.</param>
        /// <param name="elements">An <see cref="IEnumerable{T}"/> whose elements should be added to the end of the <see cref="ICollection{T}"/>.</param>
        public static void Add<T, TEnumElement>(this ICollection<T>? collection, IEnumerable<TEnumElement>? elements) where TEnumElement : T
        {
            // Null elements are a no-op even when the collection is null; only non-null input
            // requires a collection.
            if (elements == null)
            {
                return;
            }

            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            // List<T> uses AddRange; Cast converts each element, including boxing value types
            // when T is a reference type.
            if (collection is List<T> list)
            {
                list.AddRange(elements.Cast<T>());
            }
            else
            {
                foreach (TEnumElement item in elements)
                {
                    T element = item;
                    collection.Add(element);
                }
            }
        }

        /// <summary>
        /// Copies the elements of the specified dictionary to the <see cref="IDictionary{TKey, TValue}"/> if the key doesn't exist.
        /// </summary>
        /// <typeparam name="TKey">The type of keys of dictionary entries.</typeparam>
        /// <typeparam name="TValue">The type of values of dictionary entries.</typeparam>
        /// <param name="dictionary">The dictionary whose elements should be copied to the end of the <see cref="IDictionary{TKey, TValue}"/>. Cannot be <see langword="null"/>.</param>
        /// <param name="elements">A <see cref="IDictionary{TKey, TValue}"/> whose elements should be added to the end of the <see cref="ICollection{T}"/>.</param>
        public static void TryAdd<TKey, TValue>(this IDictionary<TKey, TValue>? dictionary, IDictionary<TKey, TValue>? elements)
        {
            if (elements == null || elements.Count == 0)
            {
                return;
            }

            if (dictionary == null)
            {
                throw new ArgumentNullException(nameof(dictionary));
            }

            foreach (KeyValuePair<TKey, TValue> pair in elements)
            {
                // Existing keys keep their values, so the first writer wins.
                if (!dictionary.ContainsKey(pair.Key))
                {
                    dictionary.Add(pair);
                }
            }
        }

        /// <summary>
        /// Removes the specified elements from the <see cref="ICollection{T}"/>.
        /// </summary>
        /// <typeparam name="T">The type of the elements of <see cref="ICollection{T}"/>.</typeparam>
        /// <param name="collection">The collection whose elements should be removed from the <see cref="ICollection{T}"/>. Cannot be <see langword="null"/>.</param>
        /// <param name="elements">An array whose elements should be removed from the <see cref="ICollection{T}"/>.</param>
        public static void Remove<T>(this ICollection<T>? collection, params T[]? elements)
        {
            // An empty removal list returns before the collection is checked for null.
            if (elements == null || elements.Length == 0)
            {
                return;
            }

            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            foreach (T item in elements)
            {
                // Remove drops only the first equal occurrence, so each listed element removes at
                // most one copy.
                _ = collection.Remove(item);
            }
        }

        /// <summary>
        /// Removes the specified enumerable from the <see cref="ICollection{T}"/>.
        /// </summary>
        /// <typeparam name="T">The type of the elements of <see cref="ICollection{T}"/>.</typeparam>
        /// <typeparam name="TEnumElement">The type of the elements of source.</typeparam>
        /// <param name="collection">The collection whose elements should be removed from the <see cref="ICollection{T}"/>. Cannot be <see langword="null"/>.</param>
        /// <param name="elements">An <see cref="IEnumerable{T}"/> whose elements should be removed from the <see cref="ICollection{T}"/>.</param>
        public static void Remove<T, TEnumElement>(this ICollection<T>? collection, IEnumerable<TEnumElement>? elements) where TEnumElement : T
        {
            if (elements == null)
            {
                return;
            }

            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            foreach (TEnumElement item in elements)
            {
                T element = item;
                _ = collection.Remove(element);
            }
        }

        /// <summary>
        /// Removes the specified elements from the <see cref="ICollection{T}"/>.
        /// </summary>
        /// <typeparam name="T">The type of the elements of <see cref="ICollection{T}"/>.</typeparam>
        /// <param name="collection">The collection whose elements should be removed from the <see cref="ICollection{T}"/>. Cannot be <see langword="null"/>.</param>
        /// <param name="clause">The function that verifies whether the element should be removed.</param>
        public static void RemoveWhere<T>(this ICollection<T> collection, Func<T, bool>? clause)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            if (clause == null)
            {
                throw new ArgumentNullException(nameof(clause));
            }

            // Matches are copied with ToList first, because removing during enumeration of the
            // same collection would invalidate the enumerator.
            foreach (T obj in collection.Where(clause).ToList())
            {
                _ = collection.Remove(obj);
            }
        }

        /// <summary>
        /// Creates an instance of <see cref="PrimitiveList{T}"/> from an <see cref="ICollection{T}" />.
        /// </summary>
        /// <typeparam name="T">The type of elements in collection.</typeparam>
        /// <param name="collection">The collection whose elements should be copied to the newly <see cref="PrimitiveList{T}"/>. Cannot be <see langword="null"/>.</param>
        /// <returns>An instance of <see cref="PrimitiveList{T}"/>.</returns>
        public static PrimitiveList<T> ToPrimitiveList<T>(this ICollection<T> collection) => new(collection);

        /// <summary>
        /// Removes and reorders the items in given list.
        /// </summary>
        /// <typeparam name="T">The type of elements in list.</typeparam>
        /// <param name="toSynchronize">The list to synchronize. Cannot be <see langword="null"/>.</param>
        /// <param name="source">The list which has the synchronization items.</param>
        public static void SynchronizeWith<T>(this IList<T> toSynchronize, IList<T>? source) => toSynchronize.SynchronizeWith(source, false);

        /// <summary>
        /// Removes and reorders the items in given list.
        /// </summary>
        /// <typeparam name="T">The type of elements in list.</typeparam>
        /// <param name="toSynchronize">The list to synchronize. Cannot be <see langword="null"/>.</param>
        /// <param name="source">The list which has the synchronization items.</param>
        /// <param name="isSorted">The list is sorted.</param>
        public static void SynchronizeWith<T>(this IList<T> toSynchronize, IList<T>? source, bool isSorted)
        {
            if (toSynchronize == null)
            {
                throw new ArgumentNullException(nameof(toSynchronize));
            }

            // An empty or null source empties the target.
            if (source == null || source.Count == 0)
            {
                toSynchronize.Clear();
                return;
            }

            // Get the index of items which doesn't exist in source
            BitArray mark = new(source.Count);
            List<T>? itemsToRemove = null;
            for (int i = 0; i < toSynchronize.Count; i++)
            {
                T item1 = toSynchronize[i];
                bool isFound = false;
                for (int j = 0; j < source.Count; j++)
                {
                    T item2 = source[j];
                    if (!mark.Get(j) && Equals(item1, item2))
                    {
                        mark.Set(j, true);
                        isFound = true;
                        break;
                    }
                }

                if (!isFound)
                {
                    itemsToRemove ??= new();
                    itemsToRemove.Add(item1);
                }
            }

            // Remove the items
            if (itemsToRemove != null)
            {
                // Removal goes by value, so it deletes the first equal occurrence, which may not
                // be the unmatched one.
                toSynchronize.Remove<T, T>(itemsToRemove);
            }

            // Update the sequence of items
            int lastItemIndex = 0;
            // Source items with no match are new. Sorted mode inserts them at the position counted
            // from matched items before them, and unsorted mode appends them.
            for (int i = 0; i < source.Count; i++)
            {
                if (mark.Get(i))
                {
                    ++lastItemIndex;
                    continue;
                }

                T item2 = source[i];
                if (isSorted)
                {
                    toSynchronize.Insert(lastItemIndex, item2);
                }
                else
                {
                    toSynchronize.Add(item2);
                }
            }

            // A final pass overwrites each position with the source item, so the sorted result
            // matches the source order exactly. It assumes both lists have the same length by
            // then.
            if (isSorted)
            {
                for (int i = 0; i < toSynchronize.Count; i++)
                {
                    T item1 = toSynchronize[i];
                    T item2 = source[i];
                    if (!Equals(item1, item2))
                    {
                        toSynchronize[i] = item2;
                    }
                }
            }
        }
    }
}
