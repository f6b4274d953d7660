/*
 * Keyed cache whose keys are reference types with value equality. Beyond lookup, add and remove,
 * it can re-key an item, collect garbage, list outdated items and track lock info per lock key.
 * Invalidating by key returns the controllers that were affected.
 */
using Jaltalia.Locking;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.PersistenceFramework.Internal
{	internal interface ICache<TKey, TItem> : IEnumerable<TItem>, ICache
		where TKey : class, IEquatable<TKey>
		where TItem : class, ICacheItem<TKey>
	{
		#region Methods
		bool ChangeKey(TItem item, TKey newKey);

		void Clear();

		void CollectGarbage();

		TItem GetOrAdd(TKey key, Func<TKey, TItem> factory);

		void Add(TItem item);

		IEnumerable GetOutdatedItems();

		void ItemCommitted(TItem item);

		bool Remove(TItem item);

		/// <summary>
		/// When this returns true, item is not null.
		/// </summary>
		bool TryGetItem(TKey key, [MaybeNullWhen(false), NotNullWhen(true)] out TItem? item);

		LockInfo? GetLockInfo(LockKey lockKey);
		void LockReleased(LockKey lockKey);
		void RefreshLockInfo(IDictionary<LockKey, LockInfo> lockInfos);

		IEnumerable<IContextAwareController> Invalidate(IList<TKey> keys);
		#endregion
	}
}
