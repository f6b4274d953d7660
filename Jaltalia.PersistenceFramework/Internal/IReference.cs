/*
 * Reference held by an entity member. It reports its load state and name, and sets or clears its
 * target. It reacts to member, read-only and source-list changes, releases its context, and checks
 * for modification given a set of already checked entities.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal interface IReference : ISupportUpdate, IReferenceRoot
    {
        bool IsLoaded { get; }
        string MemberName { get; }

        void ClearReference();
        void OnMemberChanged(IMemberInfo memberInfo);
        void ReadOnlyChanged();
        void ReleaseContext();
        void SetReference(IBusinessEntity entity);
        bool WasModified(HashSet<IBusinessEntity> alreadyCheckedEntities);
        void ReferenceSourceChanged(ListChangedEventArgs e);
    }
}
