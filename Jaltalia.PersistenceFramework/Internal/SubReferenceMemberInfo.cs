/*
 * Describes a reference to an aggregated entity whose aggregate is chosen by another reference on
 * the same owner. It hands that root reference to each EntitySubReference it creates. It resolves
 * an entity's aggregate root by reading the root reference's value, and returns null for a null
 * entity.
 */
using Jaltalia.Data.Interfaces;

namespace Jaltalia.PersistenceFramework.Internal
{
	internal sealed class SubReferenceMemberInfo<TEntity, TData, TRefEntity, TRefData, TRootEntity> : ReferenceMemberInfoImplementation<TEntity, TData, TRefEntity, TRefData>
		where TEntity : BusinessEntity<TEntity, TData>, new()
		where TData : class, new()
		where TRefEntity : class, IBusinessEntity<TRefData>, IAggregated
		where TRefData : class, new()
		where TRootEntity : class, IAggregateRoot
	{
		private readonly IReferenceInfo rootInfo;

		internal SubReferenceMemberInfo(string memberName, IReferenceInfo rootInfo, EntityReferenceOptions referenceOptions, ReferenceGetter<TEntity, TData, TRefEntity> getter, KeyDefinition<TData> myKeyDefinition,
			KeyDefinition<TRefData> theirKeyDefinition)
			: base(memberName, referenceOptions, getter, myKeyDefinition, theirKeyDefinition)
		{
			this.rootInfo = Check.Argument(rootInfo, nameof(rootInfo));
		}

		internal sealed override BusinessEntity<TEntity, TData>.EntityReference<TRefEntity> DoCreateReference()
		{
			return new EntitySubReference<TEntity, TData, TRefEntity, TRefData>(this, rootInfo);
		}

		internal sealed override IAggregateRoot GetRoot(TEntity entity)
		{
			// A null root value casts to null, while a value that is not an IAggregateRoot throws
			// InvalidCastException.
			return entity == null ? null : (IAggregateRoot)rootInfo.GetValue(entity);
		}
	}
}
