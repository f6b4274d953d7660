/*
 * Controllers here are cache items keyed by EntityKey and bound to a table cache. A refresh is
 * declared in steps: BeginRefresh, then query parameters and references for the refresh query,
 * then EndRefresh with the lock infos. They also build lock requests, take context notifications
 * for an entity and keep a must-refresh flag per reference.
 */
using Jaltalia.Data.Interfaces;
using Jaltalia.Locking;
using System.Collections.Generic;

namespace Jaltalia.PersistenceFramework.Internal
{	/// <summary>Defines the interface for controllers that are aware of a <see cref="DataContext"/>.</summary>
	internal interface IContextAwareController : ICacheItem<EntityKey>
	{
		#region Properties
		ITableCache TableCache { get; }

		bool IsAlive { get; }

		/// <summary>
		/// Tests membership of another controller; Count gives the number it holds.
		/// </summary>
		bool Contains(IContextAwareController controller);

		int Count { get; }
		#endregion

		#region Methods
		void AddReferencesForRefresh(IRefreshQuery query, bool onlyAggregated);
		void AppendQueryParameters(ICollection<QueryObjectsParameter> parameters);
		void NotifyRefreshedDataArrived(ISet<IContextAwareController> controllers);

		void BeginRefresh();

		ListLocksRequest CreateLockRequest();

		/// <summary>
		/// removeIfNotRefreshed and the lock infos keyed by LockKey are handed over when the
		/// refresh ends.
		/// </summary>
		void EndRefresh(bool removeIfNotRefreshed, IDictionary<LockKey, LockInfo> lockInfos);

		void OnDataContextNotification(IDataContextAware entity, DataContextAction action);

		/// <summary>Remove the entity from the cache.</summary>
		void RemoveFromCache();

		/// <summary>
		/// Reads the must-refresh flag for one reference; SetMustRefresh writes it.
		/// </summary>
		bool GetMustRefresh(IReferenceInfo referenceInfo);

		void SetMustRefresh(IReferenceInfo referenceInfo, bool value);
		#endregion
	}
}
