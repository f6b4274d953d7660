/*
 * Keyed cache entry that reports whether it is garbage or outdated, and can be invalidated.
 */
using System;
using System.Collections.Generic;

namespace Jaltalia.PersistenceFramework.Internal
{	internal interface ICacheItem<TKey> : IKeyedItem<TKey>
		where TKey : class, IEquatable<TKey>
	{	bool IsGarbage { get; }
		bool IsOutdated { get; }

		#region Methods
		/// <summary>
		/// Returns the controllers affected by the invalidation.
		/// </summary>
		IEnumerable<IContextAwareController> Invalidate();
		#endregion
	}
}
