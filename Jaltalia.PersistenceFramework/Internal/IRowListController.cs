/*
 * Collection of row managers acting as a context-aware controller. It tells whether a member
 * change affects it and whether given data belongs to it.
 */
using Jaltalia.ComponentModel;
using System.Collections.Generic;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal interface IRowListController<TData> : ICollection<RowManager<TData>>, IContextAwareController
        where TData : class, new()
    {
        bool IsAffectedBy(IMemberInfo memberInfo);
        bool IsMember(TData data);
    }
}
