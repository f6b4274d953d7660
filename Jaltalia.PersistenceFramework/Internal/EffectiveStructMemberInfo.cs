/*
 * Describes an entity member that is stored as a nullable struct but whose default and effective
 * values are the plain struct. Only the two conversions that touch the stored value do real work:
 * one wraps the value and the other unwraps it.
 */
using System;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal sealed class EffectiveStructMemberInfo<TEntity, TData, TMember> : EffectiveMemberInfoBase<TEntity, TData, TMember?, TMember, TMember>
        where TEntity : BusinessEntity<TEntity, TData>, new()
        where TData : class, new()
        where TMember : struct
    {
        internal EffectiveStructMemberInfo(string memberName, Func<TEntity, TMember> getDefaultValue, IMemberAccessor<TEntity, TMember?> accessor)
            : base(memberName, getDefaultValue, accessor)
        {
        }

        internal sealed override TMember DefaultToEffective(TMember value) => value;

        /// <summary>
        /// Wrapping never yields null, so writing through this member always stores a value.
        /// </summary>
        internal sealed override TMember? EffectiveToReal(TMember value) => new TMember?(value);

        /// <summary>
        /// A null stored value makes Value throw InvalidOperationException, so this conversion must
        /// only be reached when a stored value exists.
        /// </summary>
        internal sealed override TMember RealToEffective(TMember? value) => value.Value;
    }
}
