/*
 * Declares the abstract metadata for a reference member that points from an entity to another
 * business entity type. List loading, member creation, root lookup and reference creation are left
 * to subclasses. The class raises AddingNewEntity through OnAddingNew. Before CreateReference asks
 * a subclass for a reference object, it makes sure the referenced entity type has been inspected.
 */
using System;
using System.Collections.Generic;
using Jaltalia.Data.Interfaces;
using System.ComponentModel;
using Jaltalia.Collections.Concurrent;
using Jaltalia.Configuration;
using Jaltalia.Linq;

namespace Jaltalia.PersistenceFramework.Internal
{
	public abstract class ReferenceMemberInfo<TEntity, TData, TRefEntity> : EntityMemberInfo<TEntity, TData, TRefEntity>
		, IReferenceMemberInfoInternal
		where TEntity : BusinessEntity<TEntity, TData>, new()
		where TData : class, new()
		where TRefEntity : class, IBusinessEntity
	{
		public abstract IList<TRefEntity> LoadLists(IEnumerable<IBusinessEntity> entities, bool mustRefresh = false);

		internal abstract BusinessEntity<TEntity, TData>.EntityMemberInfo<TMember> CreateMember<TMember>(string memberName, IMemberAccessor<TRefEntity, TMember> accessor);

		internal abstract IAggregateRoot GetRoot(TEntity entity);
		internal ReferenceMemberInfo(string memberName)
			: base(memberName) { }

		IEnumerable<IBusinessEntity> IReferenceMemberInfoInternal.LoadLists(IEnumerable<IBusinessEntity> entities, bool mustRefresh) => LoadLists(entities, mustRefresh);

		public event EventHandler<AddingNewEntityEventArgs<TRefEntity>> AddingNewEntity;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public BusinessEntity<TEntity, TData>.EntityReference<TRefEntity> CreateReference()
		{
			EnsureReferenceInspected();
			return DoCreateReference();
		}

		internal abstract BusinessEntity<TEntity, TData>.EntityReference<TRefEntity> DoCreateReference();

		/// <summary>
		/// The flag is static per closed generic type, so every reference member with the same
		/// TEntity, TData and TRefEntity shares it; if InspectEntityType returns false the flag
		/// stays false and the next call tries again.
		/// </summary>
		internal static void EnsureReferenceInspected()
		{
			if (!inspected)
			{
				inspected = DataContextHelper<TRefEntity>.InspectEntityType();
			}
		}

		internal void OnAddingNew(AddingNewEntityEventArgs<TRefEntity> addingNewEventArgs)
		{
			AddingNewEntity?.Invoke(this, addingNewEventArgs);
		}

		private static bool inspected;
	}
}
