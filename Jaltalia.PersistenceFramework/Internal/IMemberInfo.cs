/*
 * Entity-aware member metadata: whether the member is required, and whether it is read-only in the
 * GUI for an entity. It also provides a change notification hook and validation that returns an
 * immutable list of exceptions.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal interface IMemberInfo<in TEntity> : IMemberInfo
        where TEntity : class, IBusinessEntity
    {
        bool IsRequired { get; }
        bool IsReadOnlyInGui(TEntity entity);
        void MemberChanged(TEntity entity, IMemberInfo memberInfo, ListChangedEventArgs eventArgs);
        IImmutableList<Exception> TryValidate(TEntity entity);
    }
}
