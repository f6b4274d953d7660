/*
 * Typed reference metadata. It supplies the owner's key definition and hooks to add references to
 * a refresh query and to handle refreshed data. It also builds aggregate subtrees, sets up a row
 * list manager for a query, and looks up and initializes the reference for an entity.
 */
using System.Collections.Generic;
using Jaltalia;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal interface IReferenceInfo<TData> : IReferenceInfo
        where TData : class, new()
    {
        KeyDefinition<TData> OwnerKeyDefinition { get; }

        void AddReferencesForRefresh(IRefreshQuery query, TData data,
            bool onlyAggregated);

        void NotifyRefreshedDataArrived(IContextAwareController owner,
            ISet<IContextAwareController> controllers, TData data);

        void AddAggregateSubtree(AggregateTreeNode parentNode);
        void EnsureRowListManagerCreated(IObjectQuery<TData> query);
        IReference GetReference(IBusinessEntity<TData> entity);
        void Initialize(IBusinessEntity<TData> entity);
    }
}
