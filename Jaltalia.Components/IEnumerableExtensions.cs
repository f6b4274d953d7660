using Jaltalia.ComponentModel;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

namespace Jaltalia
{
    /// <summary>
    /// Provides a set of extension methods for <see cref="IEnumerable{T}"/>.
    /// </summary>
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// Creates a <see cref="string"/> with the specified separator between each element.
        /// </summary>
        /// <typeparam name="T">The type of the elements of values.</typeparam>
        /// <param name="values">A collection that contains objects to concatenate.</param>
        /// <param name="separator">The string to use as a separator.</param>
        /// <returns>A <see cref="string"/> that consists of the elements of values delimited by the <paramref name="separator"/> string.</returns>
        public static string ToString<T>(this IEnumerable<T> values, string separator) => string.Join(separator, values);

        /// <summary>
        /// Creates a <see cref="string"/> with the specified separator between each element.
        /// </summary>
        /// <typeparam name="T">The type of the elements of values.</typeparam>
        /// <param name="values">A collection that contains objects to concatenate.</param>
        /// <param name="delimiter">The Unicode character to use as a delimiter.</param>
        /// <returns>A <see cref="string"/> that consists of the elements of values delimited by the <paramref name="delimiter"/> character.</returns>
        public static string ToString<T>(this IEnumerable<T> values, char delimiter) => string.Join(new string(delimiter, 1), values);

        /// <summary>
        /// Creates a <see cref="string"/> with the specified separator between each element.
        /// </summary>
        /// <typeparam name="TSource">The type of the elements of values.</typeparam>
        /// <typeparam name="TProperty">The type of the elements of property.</typeparam>
        /// <param name="values">A collection that contains objects to concatenate.</param>
        /// <param name="propertySelector">The property delegate of item.</param>
        /// <param name="separator">The string to use as a separator.</param>
        /// <returns>A <see cref="string"/> that consists of the elements of <paramref name="propertySelector"/> delimited by the <paramref name="separator"/> string.</returns>
        public static string ToString<TSource, TProperty>(this IEnumerable<TSource> values, Func<TSource, TProperty> propertySelector, string separator) =>
            ToStringCore(values, propertySelector).ToString(separator);

        /// <summary>
        /// Creates a <see cref="string"/> with the specified separator between each element.
        /// </summary>
        /// <typeparam name="TSource">The type of the elements of values.</typeparam>
        /// <typeparam name="TProperty">The type of the elements of property.</typeparam>
        /// <param name="values">A collection that contains objects to concatenate.</param>
        /// <param name="propertySelector">The property delegate of item.</param>
        /// <param name="delimiter">The Unicode character to use as a delimiter.</param>
        /// <returns>A <see cref="string"/> that consists of the elements of <paramref name="propertySelector"/> delimited by the <paramref name="delimiter"/> character.</returns>
        public static string ToString<TSource, TProperty>(this IEnumerable<TSource> values, Func<TSource, TProperty> propertySelector, char delimiter) =>
            ToStringCore(values, propertySelector).ToString(delimiter);

        /// <summary>
        /// Null selections and values whose string form is empty are both dropped, so no doubled
        /// separators appear; e.g. values 1, null, "" and 2 join with "," as "1,2". Formatting uses
        /// the current culture.
        /// </summary>
        private static IEnumerable<string> ToStringCore<TSource, TProperty>(IEnumerable<TSource> values, Func<TSource, TProperty> propertySelector) =>
            values.Select(propertySelector).Where(static value => value != null)
                .Select(static value => Convert.ToString(value, CultureInfo.CurrentCulture)).Where(static value => !value.IsNullOrEmpty());

        /// <summary>
        /// Creates a <see cref="SortableBindingList{T}"/> from an <see cref="IEnumerable{T}"/>.
        /// </summary>
        /// <typeparam name="T">The type of the elements of values.</typeparam>
        /// <param name="values">A collection to create a <see cref="SortableBindingList{T}"/> from.</param>
        /// <returns>A <see cref="SortableBindingList{T}"/> that contains elements from the input sequence.</returns>
        public static SortableBindingList<T> ToBindingList<T>(this IEnumerable<T> values) => new(values as IList<T> ?? values.ToList());

        /// <summary>
        /// Returns distinct values from a sequence by using the default equality comparer to compare elements.
        /// </summary>
        /// <typeparam name="T">The type of elements in source.</typeparam>
        /// <param name="values">A sequence to create a <see cref="ISet{T}"/> from.</param>
        /// <returns>An instance of <see cref="ISet{T}"/> with distinct values in source.</returns>
        public static ISet<T> ToSet<T>(this IEnumerable<T> values) => ToHashSet(values);

        /// <summary>
        /// Returns distinct values from a sequence by using a specified <see cref="IEqualityComparer{T}"/> to compare elements.
        /// </summary>
        /// <typeparam name="T">The type of elements in source.</typeparam>
        /// <param name="values">A sequence to create a <see cref="ISet{T}"/> from.</param>
        /// <param name="comparer">An <see cref="IEqualityComparer{T}"/> to compare values.</param>
        /// <returns>An instance of <see cref="ISet{T}"/> with distinct values in source.</returns>
        public static ISet<T> ToSet<T>(this IEnumerable<T> values, IEqualityComparer<T> comparer) => ToHashSet(values, comparer);

        /// <summary>
        /// Concatenates a value after a sequence.
        /// </summary>
        /// <typeparam name="TSource">The type of the elements of the input sequences.</typeparam>
        /// <param name="first">The first sequence to concatenate.</param>
        /// <param name="second">A value to concatenate to the end of the first sequence.</param>
        /// <returns>A sequence that contains the concatenated elements of the two input sequences.</returns>
        public static IEnumerable<TSource> Concat<TSource>(this IEnumerable<TSource> first, TSource second) => first.Concat(Enumerable.Repeat(second, 1));

        /// <summary>
        /// Concatenates an array of values after a sequence.
        /// </summary>
        /// <typeparam name="TSource">The type of the elements of the input sequences.</typeparam>
        /// <param name="first">The first sequence to concatenate.</param>
        /// <param name="second">A array of values to concatenate to the end of the first sequence.</param>
        /// <returns>A sequence that contains the concatenated elements of the two input sequences.</returns>
        public static IEnumerable<TSource> Concat<TSource>(this IEnumerable<TSource> first, params TSource[] second) => first.Concat((IEnumerable<TSource>)second);

        /// <summary>
        /// Returns the only element of a sequence, or a default value if the sequence is empty or contains more than one element.
        /// </summary>
        /// <typeparam name="TSource">The type of the elements of source.</typeparam>
        /// <param name="source">An <see cref="IEnumerable{T}"/> to return the only element of.</param>
        /// <returns>The only element of the input sequence, or <see langword="default"/> (<typeparamref name="TSource"/>) if the sequence does not contain exactly one element.</returns>
        [return: MaybeNull]
        public static TSource OneOrDefault<TSource>(this IEnumerable<TSource> source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            // Lists are answered by Count without enumerating them.
            if (source is IList<TSource> list)
            {
                return list.Count == 1 ? list[0] : default;
            }

            using IEnumerator<TSource> enumerator = source.GetEnumerator();
            // An empty sequence gives default.
            if (!enumerator.MoveNext())
            {
                return default;
            }

            TSource result = enumerator.Current;
            // A second element makes the result ambiguous, so default is returned instead of
            // throwing.
            return enumerator.MoveNext() ? default : result;
        }

        /// <summary>
        /// Returns the only element of a sequence that satisfies a specified condition or a default value if no such element or more than one such element exists.
        /// </summary>
        /// <typeparam name="TSource">The type of the elements of source.</typeparam>
        /// <param name="source">An <see cref="IEnumerable{T}"/> to return a single element from.</param>
        /// <param name="predicate">A function to test an element for a condition.</param>
        /// <returns>The only element of the input sequence that satisfies the condition, or <see langword="default"/> (<typeparamref name="TSource"/>) if not exactly one such element is found.</returns>
        [return: MaybeNull]
        public static TSource OneOrDefault<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (predicate == null)
            {
                throw new ArgumentNullException(nameof(predicate));
            }

            // A default match cannot be told apart from no match or several matches by the caller.
            TSource? result = default;
            int itemsCount = 0;
            foreach (TSource item in source)
            {
                if (predicate(item))
                {
                    result = item;
                    // Stops at the second match instead of scanning the rest of the sequence.
                    if (++itemsCount > 1)
                    {
                        return default;
                    }
                }
            }

            return itemsCount == 1 ? result : default;
        }

        /// <summary>
        /// Splits an <see cref="IEnumerable{T}"/> into chunks of the given size.
        /// </summary>
        /// <typeparam name="T">The type of the source type.</typeparam>
        /// <param name="source">The collection of objects to be chunked.</param>
        /// <param name="chunkSize">The maximum size of each sub-list in the chunk list.</param>
        /// <returns>A list of chunks</returns>
        public static IEnumerable<IEnumerable<T>> GetChunks<T>(this IEnumerable<T> source, int chunkSize)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            // The chunk is created only when an item arrives, so an empty source yields no chunks
            // and no trailing empty chunk appears.
            List<T>? chunk = null;
            foreach (T item in source)
            {
                chunk ??= new(chunkSize);
                chunk.Add(item);

                // Each yielded chunk is a new list and is never reused. E.g. 5 items with a size
                // of 2 give chunks of 2, 2 and 1. A size of zero or less yields one chunk per
                // item.
                if (chunk.Count >= chunkSize)
                {
                    yield return chunk;
                    chunk = null;
                }
            }

            // Yields the last partial chunk.
            if (chunk != null)
            {
                yield return chunk;
            }
        }

        /// <summary>
        /// Filters items that are not null.
        /// </summary>
        /// <typeparam name="T">The type of item.</typeparam>
        /// <param name="items">An <see cref="IEnumerable{T}"/> to be filtered.</param>
        /// <returns>An <see cref="IEnumerable{T}"/> that contains items that are not null.</returns>
        public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T?> items) where T : class => JaltaliaAssert.IsNotNull(items, nameof(items)).OfType<T>();

        /// <summary>
        /// Filters items that are not null.
        /// </summary>
        /// <typeparam name="T">The type of item.</typeparam>
        /// <param name="items">An <see cref="IEnumerable{T}"/> to be filtered.</param>
        /// <returns>An <see cref="IEnumerable{T}"/> that contains items that are not null.</returns>
        public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T?> items) where T : struct => JaltaliaAssert.IsNotNull(items, nameof(items)).OfType<T>();

        /// <summary>
        /// Determines whether a sequence is null or contains no elements.
        /// </summary>
        /// <typeparam name="T">The type of the elements of items.</typeparam>
        /// <param name="items">An <see cref="IEnumerable{T}"/> to check for emptiness.</param>
        /// <returns><see langword="true"/> if the <see cref="IEnumerable{T}"/> is null or empty; otherwise, <see langword="false"/>.</returns>
        public static bool IsNullOrEmpty<T>([NotNullWhen(false)] this IEnumerable<T>? items) => items == null || !items.Any();

        /// <summary>
        /// Casts the elements of values to a specific type.
        /// </summary>
        /// <typeparam name="T">The type of elements of list.</typeparam>
        /// <param name="values">A collection that contains elements to cast.</param>
        /// <returns>The source sequence if it is already a List.</returns>
        public static IList<T> AsList<T>(this IEnumerable<T> values) => values as IList<T> ?? values.ToList();

        /// <summary>
        /// Returns distinct values from a sequence by using the default equality comparer to compare elements.
        /// </summary>
        /// <typeparam name="T">The type of elements in source.</typeparam>
        /// <param name="values">A sequence to create a <see cref="HashSet{T}"/> from.</param>
        /// <returns>A <see cref="HashSet{T}"/> that contains elements from the input sequence.</returns>
        public static HashSet<T> ToHashSet<T>(this IEnumerable<T> values) => new(values);

        /// <summary>
        /// Returns distinct values from a sequence by using a specified <see cref="IEqualityComparer{T}"/> to compare values.
        /// </summary>
        /// <typeparam name="T">The type of elements in source.</typeparam>
        /// <param name="values">A sequence to create a <see cref="HashSet{T}"/> from.</param>
        /// <param name="comparer">An <see cref="IEqualityComparer{T}"/> to compare values.</param>
        /// <returns>A <see cref="HashSet{T}"/> that contains elements from the input sequence.</returns>
        public static HashSet<T> ToHashSet<T>(this IEnumerable<T> values, IEqualityComparer<T> comparer) => new(values, comparer);
    }
}
