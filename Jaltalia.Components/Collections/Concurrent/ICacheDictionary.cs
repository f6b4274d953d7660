/*
 * Defines a key/value cache contract shaped like a concurrent dictionary: factory-based lookup,
 * try-add and try-remove, add-or-update, get-or-add, an indexer, counts and an array snapshot. The
 * second GetValue overload adds a flag about concurrent factory calls. TryGetValue may leave value
 * null or default when it returns false, as its MaybeNullWhen annotation states.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.Collections.Concurrent
{
  public interface ICacheDictionary<TKey, TValue>
  {
    TValue GetValue(TKey key, System.Func<TKey, TValue> valueFactory);
    TValue GetValue(TKey key, System.Func<TKey, TValue> valueFactory, bool allowConcurrentFactoryCalls);

    bool TryGetValue(TKey key, [MaybeNullWhen(false)] out TValue value);

    bool TryRemove(TKey key);
    bool TryAdd(TKey key, TValue value);

    TValue AddOrUpdate(TKey key, System.Func<TKey, TValue> addValueFactory, System.Func<TKey, TValue, TValue> updateValueFactory);
    TValue AddOrUpdate(TKey key, TValue addValue, System.Func<TKey, TValue, TValue> updateValueFactory);

    TValue GetOrAdd(TKey key, TValue value);

    void Clear();

    TValue this[TKey key] { get; set; }

    bool IsEmpty { get; }

    ICollection<TKey> Keys { get; }

    ICollection<TValue> Values { get; }

    int Count { get; }

    KeyValuePair<TKey,TValue>[] ToArray();
  }
}
