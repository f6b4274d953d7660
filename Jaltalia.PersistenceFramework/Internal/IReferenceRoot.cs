/*
 * Shared state of a reference root: its aggregate root and flags for delete-on-remove, aggregate
 * membership, single-valued, new and transactional status. It also has a settable MustRefresh
 * flag, hooks for adding, refreshing and list changes, and a creation stack trace.
 */
using System.ComponentModel;
using System.Diagnostics;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal interface IReferenceRoot
    {
        IAggregateRoot AggregateRoot { get; }
        bool DeleteOnRemove { get; }
        bool IsAggregateMember { get; }
        bool IsSingle { get; }
        bool EntitiesInListContext { get; }
        bool IsNew { get; }
        bool IsTransactional { get; }
        bool MustRefresh { get; set; }

        void OnAddingNew(AddingNewEventArgs addingNewEventArgs);
        void Refresh(IContextAwareController controller);
        void ListChanged();

        StackTrace CreationStack { get; }
    }
}
