using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using DevExpress.XtraPivotGrid;
using Jaltalia.Collections.Generic;
using Jaltalia.Windows.Forms.Internal;

namespace DevExpress.XtraPivotGrid
{
    /// <summary>
    /// Provides extension methods for the <see cref="PivotGridControl"/> class.
    /// </summary>
    public static class PivotGridControlExtensions
    {
        /// <summary>
        /// Saves the layout of the pivot grid into the specified <see cref="PropertyBag"/> instance using the default form property key.
        /// </summary>
        /// <param name="grid"> The pivot grid control. </param>
        /// <param name="bag"> The property bag used to save the layout. </param>
        /// <exception cref="ArgumentNullException"> <paramref name="grid"/> or <paramref name="bag"/> is <c>null</c>. </exception>
        public static void SaveLayoutToPropertyBag(this PivotGridControl grid, PropertyBag bag)
        {
            // Delegates to the generic overload so the default key and the caller-supplied key
            // share one save path and store the same byte format.
            SaveLayoutToPropertyBag(grid, bag, FormProperty.GridLayout);
        }

        /// <summary>
        /// Saves the layout of the pivot grid into the specified <see cref="PropertyBag"/> instance using the specified key.
        /// </summary>
        /// <typeparam name="TKey"> The type of the key. </typeparam>
        /// <param name="grid"> The pivot grid control. </param>
        /// <param name="bag"> The property bag used to save the layout. </param>
        /// <param name="key"> The property bag key used to save the layout. </param>
        /// <exception cref="ArgumentNullException"> <paramref name="grid"/> or <paramref name="bag"/> is <c>null</c>. </exception>
        public static void SaveLayoutToPropertyBag<TKey>(this PivotGridControl grid, PropertyBag bag, TKey key) where TKey : struct, Enum
        {
            if (grid == null)
            {
                throw new ArgumentNullException(nameof(grid));
            }

            if (bag == null)
            {
                throw new ArgumentNullException(nameof(bag));
            }

            // The layout is written to memory and stored as a byte array, so the bag holds a
            // self-contained copy that no longer depends on the stream once it is disposed.
            using (var stream = new MemoryStream())
            {
                grid.SaveLayoutToStream(stream);
                // Whether an existing entry under the same key is replaced or rejected depends on
                // PropertyBag.Add; saving twice with one key relies on that behaviour.
                bag.Add(key, stream.ToArray());
            }
        }

        /// <summary>
        /// Restores the layout of the pivot grid from the specified <see cref="PropertyBag"/> instance using the default form property key.
        /// </summary>
        /// <param name="grid"> The pivot grid control. </param>
        /// <param name="bag"> The property bag with the layout. </param>
        /// <exception cref="ArgumentNullException"> <paramref name="grid"/> or <paramref name="bag"/> is <c>null</c>. </exception>
        public static void RestoreLayoutFromPropertyBag(this PivotGridControl grid, PropertyBag bag)
        {
            // Uses the same default key as SaveLayoutToPropertyBag, so a layout saved without a
            // key is restored from the same entry.
            RestoreLayoutFromPropertyBag(grid, bag, FormProperty.GridLayout);
        }

        /// <summary>
        /// Restores the layout of the pivot grid from the specified <see cref="PropertyBag"/> instance using the specified key.
        /// </summary>
        /// <param name="grid"> The pivot grid control. </param>
        /// <param name="bag"> The property bag with the layout. </param>
        /// <param name="key"> The key of the layout in the property bag. </param>
        /// <exception cref="ArgumentNullException"> <paramref name="grid"/> or <paramref name="bag"/> is <c>null</c>. </exception>
        public static void RestoreLayoutFromPropertyBag(this PivotGridControl grid, PropertyBag bag, Enum key)
        {
            if (grid == null)
            {
                throw new ArgumentNullException(nameof(grid));
            }

            if (bag == null)
            {
                throw new ArgumentNullException(nameof(bag));
            }

            // Whatever bag.Get returns for the key is passed directly to the stream constructor,
            // so a missing or differently typed entry surfaces here rather than being skipped.
            using (var stream = new MemoryStream(bag.Get<byte[]>(key)))
            {
                // The stream must hold bytes produced by SaveLayoutToStream, as stored by the save
                // overloads.
                grid.RestoreLayoutFromStream(stream);
            }
        }
    }
}
