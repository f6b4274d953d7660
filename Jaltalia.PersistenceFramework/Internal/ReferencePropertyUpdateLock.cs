/*
 * Carries one change of a single-valued reference through the update steps. IsDifferent records
 * the current and proposed values. PrepareChange rejects read-only entity types, lets
 * member-changing handlers replace the proposed value, and returns a log entry that holds the
 * original. Apply writes the final value to the reference, so IsDifferent must run before the
 * other two.
 */
using Jaltalia.Data.Interfaces;

namespace Jaltalia.PersistenceFramework.Internal
{
	internal sealed class ReferencePropertyUpdateLock<TEntity, TData, TRefEntity, TRefData> : PropertyUpdateLock<TRefEntity>
		where TEntity : BusinessEntity<TEntity, TData>, new()
		where TData : class, new()
		where TRefEntity : class, IBusinessEntity<TRefData>
		where TRefData : class, new()
	{
		private readonly EntityReference<TEntity, TData, TRefEntity, TRefData> entityReference;
		private TRefEntity originalValue;
		private TRefEntity newValue;

		internal ReferencePropertyUpdateLock(EntityReference<TEntity, TData, TRefEntity, TRefData> entityReference)
			: base(entityReference.Owner, entityReference.ReferenceInfo, true)
		{
			Check.Argument(entityReference, nameof(entityReference));
			if (!entityReference.ReferenceInfo.IsSingle)
			{
				throw ExceptionBuilder.InvalidListOperation();
			}
			this.entityReference = entityReference;
		}

		internal sealed override void Apply()
		{
			entityReference.Reference = newValue;
		}

		internal sealed override ChangeLogEntry PrepareChange()
		{
			if (EntityInfo<TEntity, TData>.IsReadOnly)
			{
				throw ExceptionBuilder.ReadOnlyFieldException(InternalErrors.ReadOnlyFieldDatabaseOrTableReadOnly, entityReference.ReferenceInfo.DisplayName);
			}
			var eventArgs = new MemberChangingEventArgsImplementation<TRefEntity>(this, newValue, newValue == null);
			Entity.FireMemberChanging(eventArgs);
			if (eventArgs.WasChanged)
			{
				newValue = eventArgs.Value;
			}
			return new ReferenceChangeLogEntry<TEntity, TData, TRefEntity, TRefData>(entityReference, originalValue);
		}

		internal sealed override bool IsDifferent(TRefEntity value)
		{
			// Both fields are overwritten on each call; equality is by reference, so an equal but
			// distinct entity counts as a change.
			return !ReferenceEquals(newValue = value, originalValue = entityReference.Reference);
		}
	}
}
