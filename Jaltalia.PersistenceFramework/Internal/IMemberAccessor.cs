/*
 * Typed get and set of one member on an entity. SetEntityProperty returns a bool, and TryValidate
 * returns failures as an immutable list of exceptions.
 */
using System;
using System.Collections.Immutable;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal interface IMemberAccessor<TEntity, TMember>
        where TEntity : class, IBusinessEntity
    {
        IMemberInfo MemberInfo { get; }
        bool IsRequired { get; }
        TMember GetEntityProperty(TEntity entity);
        bool SetEntityProperty(TEntity entity, TMember value);
        IImmutableList<Exception> TryValidate(TEntity entity);
    }
}
