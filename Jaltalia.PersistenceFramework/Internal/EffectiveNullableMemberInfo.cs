/*
 * Describes an entity member whose default, effective and stored values are all the same nullable
 * struct type. Each of the three conversions the base class asks for therefore returns its
 * argument unchanged, and a null value passes through as null.
 */
using System;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal sealed class EffectiveNullableMemberInfo<TEntity, TData, TMember> : EffectiveMemberInfoBase<TEntity, TData, TMember?, TMember?, TMember?>
        where TEntity : BusinessEntity<TEntity, TData>, new()
        where TData : class, new()
        where TMember : struct
    {
        internal EffectiveNullableMemberInfo(string memberName, Func<TEntity, TMember?> getDefaultValue, IMemberAccessor<TEntity, TMember?> accessor)
            : base(memberName, getDefaultValue, accessor)
        {
        }

        /// <summary>
        /// No conversion is needed in any direction, so null and non-null values alike are handed
        /// on as they are.
        /// </summary>
        internal sealed override TMember? DefaultToEffective(TMember? value) => value;

        internal sealed override TMember? EffectiveToReal(TMember? value) => value;

        internal sealed override TMember? RealToEffective(TMember? value) => value;
    }
}
