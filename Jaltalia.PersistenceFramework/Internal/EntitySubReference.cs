/*
 * Implements a single-valued reference to an aggregated entity, which must stay inside the
 * aggregate selected by another reference on the same owner (the root reference). When the root
 * member changes and the current target belongs to a different aggregate root, the owner's key is
 * cleared. After loading, the target's root loads the path that leads to it.
 */
using System.Linq;
using Jaltalia.Data.Interfaces;

namespace Jaltalia.PersistenceFramework.Internal
{
	internal sealed class EntitySubReference<TEntity, TData, TRefEntity, TRefData> : EntityReference<TEntity, TData, TRefEntity, TRefData>
		where TEntity : BusinessEntity<TEntity, TData>, new()
		where TData : class, new()
		where TRefEntity : class, IAggregated, IBusinessEntity<TRefData>
		where TRefData : class, new()
	{
		private readonly IReferenceInfo rootInfo;

		internal EntitySubReference(ReferenceMemberInfoImplementation<TEntity, TData, TRefEntity, TRefData> referenceInfo, IReferenceInfo rootInfo)
			: base(referenceInfo)
		{
			Check.Argument(rootInfo, nameof(rootInfo));
			// A sub reference compares one target's AggregateRoot, so list references are refused
			// at construction.
			if (!referenceInfo.IsSingle)
			{
				throw ExceptionBuilder.InvalidFrameworkUsage(InternalErrors.SubReferenceMustBeSingle, referenceInfo.ToString());
			}
			this.rootInfo = rootInfo;
		}

		internal sealed override void DoMemberChanged(IMemberInfo memberInfo)
		{
			if (ReferenceEquals(memberInfo, rootInfo) && (IsLoaded || ReferenceInfo.MustExist))
			{
				var reference = Reference;
				// Only a target whose AggregateRoot is not the owner's current root value is
				// dropped; of the members changed by clearing the key, only the last one is
				// reported instead of the root member.
				if (reference != null && !ReferenceEquals(reference.AggregateRoot, rootInfo.GetValue(Owner)))
				{
					var memberInfo2 = ReferenceInfo.SetKey(Owner, null).LastOrDefault();
					if (memberInfo2 != null)
					{
						base.DoMemberChanged(memberInfo2);
					}
					return;
				}
			}
			base.DoMemberChanged(memberInfo);
		}

		internal sealed override void DoAfterLoad()
		{
			base.DoAfterLoad();
			var reference = Reference;
			reference?.AggregateRoot.LoadAggregatePath(reference);
		}
	}
}
