/*
 * Disposable, equatable lock bound to one member of one entity.
 */
using System;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal interface IPropertyUpdateLock : IEquatable<IPropertyUpdateLock>, IDisposable
    {
        IMemberInfo MemberInfo { get; }
        IBusinessEntity Entity { get; }
    }
}
