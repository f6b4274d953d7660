/*
 * Filters TData rows by a key. It keeps a TData instance whose key fields hold the filter's
 * values, together with the key definition. These are used to test objects and rows, append query
 * parameters, remove row lists from the definition's index cache and seed new objects. Any is a
 * shared empty filter that matches every non-null object and every row.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Jaltalia.Data.Interfaces;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal sealed class RowListFilter<TData> where TData : class, new()
    {
        private static RowListFilter<TData> any;
        private readonly TData keyData;
        private readonly KeyDefinition<TData> keyDefinition;
        private readonly bool isEmpty;

        /// <summary>
        /// Empty filter: Any key, empty definition and an unused blank TData.
        /// </summary>
        private RowListFilter()
        {
            keyDefinition = KeyDefinition<TData>.Empty;
            Key = EntityKey.Any;
            isEmpty = true;
            keyData = new TData();
        }

        internal RowListFilter(EntityKey key, KeyDefinition<TData> keyDefinition)
        {
            Check.Key(key);
            Check.KeyDefinition(keyDefinition);

            this.keyDefinition = keyDefinition;

            keyData = new TData();
            // Key is the value returned after writing into keyData, which may differ from the key
            // passed in.
            Key = keyDefinition.SetAndReviseKey(keyData, key);
        }

        /// <summary>
        /// EnsureInitialized may build extra instances under concurrent first use, but only one is
        /// stored and returned.
        /// </summary>
        internal static RowListFilter<TData> Any => LazyInitializer.EnsureInitialized(ref any, () => new RowListFilter<TData>());

        internal EntityKey Key { get; }

        internal string KeyString => Key == EntityKey.Any ? string.Empty : Key.ToString();

        internal void AppendQueryParameters(ICollection<QueryObjectsParameter> parameters)
        {
            parameters.Add(keyDefinition.CreateQueryParameter(keyData, false));
        }

        /// <summary>
        /// An empty filter reports that it covers every member.
        /// </summary>
        internal bool Contains(IMemberInfo memberInfo)
        {
            return isEmpty || keyDefinition.Contains(memberInfo);
        }

        internal bool Matches(TData data)
        {
            // Null never matches, even for the empty filter.
            if (data == null)
                return false;

            return isEmpty || keyDefinition.Matches(data, keyData, keyIgnoreCase);
        }

        internal bool Matches(RowManager<TData> row)
        {
            if (isEmpty)
                return true;

            return row.Matches(keyDefinition, keyData, keyIgnoreCase);
        }

        internal bool RemoveFromCache(RowListManager<TData> rowList)
        {
            // An empty filter has no index cache entry to remove, so it reports false.
            if (isEmpty)
                return false;

            return keyDefinition.IndexCache.Remove(rowList);
        }

        internal void SetInitialValues(TData initData)
        {
            keyDefinition.SetKey(initData, Key);
        }

        /// <summary>
        /// Key comparisons ignore case when the type is not case-sensitive.
        /// </summary>
        private static readonly bool keyIgnoreCase = !PersistenceInfo<TData>.IsCaseSensitive;
    }
}
