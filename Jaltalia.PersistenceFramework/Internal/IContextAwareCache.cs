/*
 * Holds context-aware items that are looked up by data context. It exposes a lock object for
 * synchronizing access. It passes context actions, committed-data changes and unexpected context
 * disposal on to the items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.PersistenceFramework.Internal
{	internal interface IContextAwareCache<TItem> : IEnumerable<TItem>
		where TItem : class, IDataContextAware
	{	bool HasItems { get; }
		/// <summary>
		/// May return null, so check the result or use TryGetItem.
		/// </summary>
		TItem? this[DataContextBase context] { get; }
		Object SyncRoot { get; }

		#region Methods
		void Add(TItem item);

		void Clear();

		void CommittedDataChanged(IDataContextAware entity);
		void ContextUnexpectedDisposed(DataContextBase context);

		void NotifyContextAction(DataContextAction action, DataContext? changingContext);

		void Remove(TItem item);

		/// <summary>
		/// When this returns true, displayName is not null.
		/// </summary>
		bool TryGetDisplayName([MaybeNullWhen(false), NotNullWhen(true)] out string? displayName);

		/// <summary>
		/// When this returns true, item is not null.
		/// </summary>
		bool TryGetItem(DataContextBase context, [MaybeNullWhen(false), NotNullWhen(true)] out TItem? item);
		#endregion
	}
}
