/*
 * Reference member that loads lists for a batch of entities. The return type is nullable, so
 * callers must handle a null result.
 */
#nullable enable
using System.Collections.Generic;
using System.ComponentModel;

namespace Jaltalia.PersistenceFramework.Internal
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IReferenceMemberInfoInternal : IMemberInfo
    {
        IEnumerable<IBusinessEntity>? LoadLists(IEnumerable<IBusinessEntity> entities, bool mustRefresh);
    }
}
