/*
 * Keeps items in one dictionary under their keys and lock infos in another by LockKey, with every
 * read and write of both under one syncRoot lock. Enumeration, Refresh and GetOutdatedItems work
 * on a list copied under the lock, so callers iterate without holding it. An item can stay under
 * an older key after its own Key changes; KeyOf then finds it by reference, which ChangeKey,
 * Remove and ItemCommitted rely on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Jaltalia.Locking;

namespace Jaltalia.PersistenceFramework.Internal
{
    /// <summary>
    /// Thread-safe cache of items keyed by their own key, with the lock infos of the cached items.
    /// </summary>
    internal sealed class KeyedItemCache<TKey, TItem> : ICache<TKey, TItem>
        where TKey : class, IEquatable<TKey>
        where TItem : class, ICacheItem<TKey>
    {
        private readonly object syncRoot = new object();
        private readonly Dictionary<TKey, TItem> items = new Dictionary<TKey, TItem>();
        private readonly Dictionary<LockKey, LockInfo> lockInfos = new Dictionary<LockKey, LockInfo>();

        public int Count { get { lock (syncRoot) return items.Count; } }

        /// <summary>
        /// Copied under the lock; IsOutdated, Invalidate and RefreshQuery then run outside it.
        /// </summary>
        private List<TItem> Snapshot() { lock (syncRoot) return items.Values.ToList(); }

        public void Add(TItem item)
        {
            // A second item with the same key makes Dictionary.Add throw.
            Check.Item(item);
            lock (syncRoot)
                items.Add(item.Key, item);
        }

        /// <summary>
        /// Returns false when the item is not held or another item already holds newKey; otherwise
        /// it moves, e.g. an item held under 'A' moves to 'B' when 'B' is free.
        /// </summary>
        public bool ChangeKey(TItem item, TKey newKey)
        {
            lock (syncRoot)
            {
                var oldKey = KeyOf(item);
                if (oldKey is null || (!oldKey.Equals(newKey) && items.ContainsKey(newKey)))
                    return false;
                items.Remove(oldKey);
                items[newKey] = item;
                return true;
            }
        }

        public void Clear()
        {
            lock (syncRoot)
            {
                items.Clear();
                lockInfos.Clear();
            }
        }

        /// <summary>
        /// ToList copies the matches first, since removing while enumerating the dictionary would
        /// throw.
        /// </summary>
        public void CollectGarbage()
        {
            lock (syncRoot)
                foreach (var pair in items.Where(pair => pair.Value.IsGarbage).ToList())
                    items.Remove(pair.Key);
        }

        /// <summary>
        /// factory runs while the lock is held, so other threads wait for it; a factory that throws
        /// leaves nothing added.
        /// </summary>
        public TItem GetOrAdd(TKey key, Func<TKey, TItem> factory)
        {
            Check.Key(key);
            lock (syncRoot)
            {
                if (!items.TryGetValue(key, out var result))
                    items.Add(key, result = factory(key));
                return result;
            }
        }

        public IEnumerable GetOutdatedItems() => Snapshot().Where(item => item.IsOutdated).ToList();

        /// <summary>A committed item stays cached under its current key.</summary>
        public void ItemCommitted(TItem item)
        {
            // Only when nothing is held under the item's current key does ChangeKey move it there;
            // an item not held at all makes ChangeKey return false and nothing is added. The
            // nested lock in ChangeKey is re-entrant for this thread.
            if (item?.Key is { } key)
                lock (syncRoot)
                    if (!items.ContainsKey(key))
                        ChangeKey(item, key);
        }

        public bool Remove(TItem item)
        {
            lock (syncRoot)
            {
                // Removes under the key the item is held under, even if its own Key has changed
                // since.
                var key = KeyOf(item);
                return key is not null && items.Remove(key);
            }
        }

        /// <summary>The key the item is held under: its own key, or the one it had before a key change.</summary>
        private TKey? KeyOf(TItem item)
            => item?.Key is { } key && items.TryGetValue(key, out var held) && ReferenceEquals(held, item)
                ? key
                : items.FirstOrDefault(pair => ReferenceEquals(pair.Value, item)).Key;

        public bool TryGetItem(TKey key, [MaybeNullWhen(false), NotNullWhen(true)] out TItem? item)
        {
            lock (syncRoot)
                return items.TryGetValue(key, out item);
        }

        public LockInfo? GetLockInfo(LockKey lockKey)
        {
            // A null or unknown key gives LockInfo.Empty rather than null.
            lock (syncRoot)
                return lockKey is not null && lockInfos.TryGetValue(lockKey, out var result) ? result : LockInfo.Empty;
        }

        public void LockReleased(LockKey lockKey)
        {
            if (lockKey is not null)
                lock (syncRoot)
                    lockInfos.Remove(lockKey);
        }

        /// <summary>Stores the given lock infos; null forgets all of them.</summary>
        public void RefreshLockInfo(IDictionary<LockKey, LockInfo> lockInfos)
        {
            lock (syncRoot)
            {
                // Entries absent from the given dictionary are kept; only null clears them.
                if (lockInfos is null)
                    this.lockInfos.Clear();
                else
                    foreach (var pair in lockInfos)
                        this.lockInfos[pair.Key] = pair.Value;
            }
        }

        /// <summary>Invalidates the items of the given keys, or all items if keys is null.</summary>
        public IEnumerable<IContextAwareController> Invalidate(IList<TKey> keys)
        {
            List<TItem> toInvalidate;
            // Keys with no held item are skipped; item.Invalidate runs after the lock is released,
            // and its controllers are collected into one list.
            lock (syncRoot)
                toInvalidate = keys is null ? items.Values.ToList()
                    : keys.Select(key => items.TryGetValue(key, out var item) ? item : null).Where(item => item is not null).ToList()!;
            return toInvalidate.SelectMany(item => item.Invalidate()).ToList();
        }

        /// <summary>
        /// Only items that are IContextAwareController are passed to RefreshQuery.
        /// </summary>
        public void Refresh() => RefreshQuery.Execute(Snapshot().OfType<IContextAwareController>().ToList());

        /// <summary>
        /// Iterates a copy, so items added or removed after the call are not seen.
        /// </summary>
        public IEnumerator<TItem> GetEnumerator() => Snapshot().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
