/*
 * Update hooks hidden from editor browsing: the update order relative to a given entity, creation
 * of an UpdateObject, a deletion check and the deletion step.
 */
using Jaltalia.Data.Interfaces;
using System.ComponentModel;

namespace Jaltalia.PersistenceFramework.Internal
{
    public interface ISupportUpdate
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        UpdateOrder GetUpdateOrder(IBusinessEntity entity);
        [EditorBrowsable(EditorBrowsableState.Never)]
        UpdateObject CreateUpdateObject();
        [EditorBrowsable(EditorBrowsableState.Never)]
        void CheckForDeletion();
        [EditorBrowsable(EditorBrowsableState.Never)]
        void DoDeletion();
    }
}
