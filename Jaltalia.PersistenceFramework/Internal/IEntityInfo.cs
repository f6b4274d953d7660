/*
 * Metadata for entities of one data type: the entity, interface and aggregate root types, its
 * references and its discriminator. It also looks up members by name and registers
 * validate-on-change links between a member and a reference.
 */
using System;
using System.Collections.Generic;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal interface IEntityInfo<TData> where TData :class, new()
    {
        Type AggregateRootType { get; }
        IEnumerable<IReferenceInfo<TData>> ReferenceInfos { get; }
        IDiscriminator<TData> Discriminator { get; }
        Type EntityType { get; }
        Type InterfaceType { get; }
        bool HasDefaultDiscriminator { get; }
        bool IsAbstract { get; }

        IMemberInfo ResolveEntityMember(string memberName);
        void AddValidateOnChange(string memberName, string referenceName);
    }
}
