using Jaltalia.ComponentModel;
using System;

namespace Jaltalia.PersistenceFramework
{	/// <summary>Defines the interface for all keyed items in the framework, i.e. those,
	/// that need a key for uniqueness at least within the context of its parent.
	/// Typically, the type of the key will be <see cref="EntityKey"/>.</summary>
	/// <typeparam name="TKey">Identifies the type of the key.</typeparam>
	public interface IKeyedItem<out TKey> : IKeyedItemBase where TKey : class, IEquatable<TKey>
	{	/// <summary>Returns the key of type <typeparamref name="TKey"/>.</summary>
		/// <summary>
		/// The new modifier hides the base Key and narrows it to TKey.
		/// </summary>
		new TKey Key { get; }
	}
}
