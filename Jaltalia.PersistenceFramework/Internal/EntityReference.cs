/*
 * Keeps the reference members of business entities, where each one is a lazily loaded list of
 * referenced entities selected by a key read from the owner's data. DirectReferenceMemberInfo
 * decides for each member whether it belongs to an aggregate. It then creates either a plain
 * EntityReference or an EntityAggregateReference, which loads the aggregate path after every load.
 * EntityReference resolves its data context from its owner and loads rows through the referenced
 * key definition in LoadItems. It caches the key and the list under entitiesLock and raises member
 * and binding notifications once the lock is released. It also reports update order and deletion
 * to the save pipeline through ISupportUpdate, and Initialize must set the owner first because
 * most members dereference it.
 */
using Jaltalia.Annotations;
using Jaltalia.Configuration;
using Jaltalia.Data;
using Jaltalia.Data.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;

namespace Jaltalia.PersistenceFramework.Internal
{
	internal sealed class DirectReferenceMemberInfo<TEntity, TData, TRefEntity, TRefData>
		: ReferenceMemberInfoImplementation<TEntity, TData, TRefEntity, TRefData>
		where TEntity : BusinessEntity<TEntity, TData>, new()
		where TData : class, new()
		where TRefEntity : class, IBusinessEntity<TRefData>
		where TRefData : class, new()
	{
		readonly bool aggregated;
		readonly bool intraAggregate;

		internal DirectReferenceMemberInfo(string memberName, Data.Interfaces.EntityReferenceOptions referenceOptions,
			ReferenceGetter<TEntity, TData, TRefEntity> getter, KeyDefinition<TData> myKeyDefinition,
			KeyDefinition<TRefData> theirKeyDefinition)
			: base(memberName, referenceOptions, getter, myKeyDefinition, theirKeyDefinition)
		{
			// True when the member itself is an aggregate member or the referenced type is not an
			// aggregate root; a non-member reference to an IAggregateRoot type yields false, so
			// GetRoot returns null for it.
			aggregated = this.IsAggregateMember || !typeof(IAggregateRoot).IsAssignableFrom(typeof(TRefEntity));
			// Only single, non-cloned references inside an aggregate get the
			// EntityAggregateReference variant.
			intraAggregate = aggregated && !this.MustClone && this.IsSingle;
		}

		internal sealed override BusinessEntity<TEntity, TData>.EntityReference<TRefEntity> DoCreateReference()
		{
			if (intraAggregate)
			{
				return new EntityAggregateReference<TEntity, TData, TRefEntity, TRefData>(this);
			}
			else
			{
				return new EntityReference<TEntity, TData, TRefEntity, TRefData>(this);
			}
		}


		internal sealed override IAggregateRoot GetRoot(TEntity entity)
		{
			// References that are not aggregated report no root through
			// IReferenceRoot.AggregateRoot.
			if (entity != null && aggregated)
			{
				return entity.AggregateRoot;
			}
			else
			{
				return null;
			}
		}
	}

	/// <summary>
	/// Variant for a single, non-cloned reference inside one aggregate; after each load it asks the
	/// referenced entity's aggregate root to load the path to that entity.
	/// </summary>
	internal sealed class EntityAggregateReference<TEntity, TData, TRefEntity, TRefData>
		: EntityReference<TEntity, TData, TRefEntity, TRefData>
		where TEntity : BusinessEntity<TEntity, TData>, new()
		where TData : class, new()
		where TRefEntity : class, IBusinessEntity<TRefData>
		where TRefData : class, new()
	{
		internal EntityAggregateReference(ReferenceMemberInfoImplementation<TEntity, TData, TRefEntity, TRefData> referenceInfo)
			: base(referenceInfo)
		{
			// DirectReferenceMemberInfo only creates this type for single references, so this
			// guards any other construction.
			if (!referenceInfo.IsSingle)
			{
				throw ExceptionBuilder.InvalidFrameworkUsage(InternalErrors.SubReferenceMustBeSingle, referenceInfo.ToString());
			}
		}

		internal sealed override void DoAfterLoad()
		{
			base.DoAfterLoad();
			// Reading Reference goes through InternalItems; if the referenced entity is not
			// IAggregated, nothing further happens.
			var aggregated = this.Reference as IAggregated;
			if (aggregated != null)
			{
				aggregated.AggregateRoot.LoadAggregatePath(aggregated);
			}
		}
	}

	// lifetime of this class must equal the lifetime of the hosing BusinessEntity
	internal class EntityReference<TEntity, TData, TRefEntity, TRefData>
		: BusinessEntity<TEntity, TData>.EntityReference<TRefEntity>
			, IReference
			, ISupportUpdate
			, IReferenceRoot
		where TEntity : BusinessEntity<TEntity, TData>, IBusinessEntity<TData>, new()
		where TData : class, new()
		where TRefEntity : class, IBusinessEntity<TRefData>
		where TRefData : class, new()
	{
        static readonly bool needCreationStack = ConfigurationHelper.Get<bool>("NeedReferenceRootCreationStack", false);

        readonly object entitiesLock = new object();
		readonly StackTrace creationStack;
		DataContextBase cachedContext;
		EntityKey cachedKey;
		EntityListImplementation<TRefEntity, TRefData> entities;
		bool inSetReference;
		bool inListChanged;

		internal EntityReference(ReferenceMemberInfoImplementation<TEntity, TData, TRefEntity, TRefData> referenceInfo)
        {
            Check.Argument(referenceInfo, "referenceInfo");
            this.ReferenceInfo = referenceInfo;

			// The creation stack is captured only when the NeedReferenceRootCreationStack setting
			// is true, and it is exposed through IReferenceRoot.CreationStack.
			if (needCreationStack)
			{
				creationStack = new StackTrace();
			}
		}

		public sealed override string ToString()
		{
			var owner = Jaltalia.Diagnostics.TypeDisplayHelper.GetShortTypeNameWithParameters(typeof(TEntity));
			var referenced = Jaltalia.Diagnostics.TypeDisplayHelper.GetShortTypeNameWithParameters(typeof(TRefEntity));
			if (ReferenceInfo.IsSingle)
			{
				return owner + " -> " + referenced;
			}

			// For a list reference with three loaded items this gives "Order -> List<Line>[3]"; an
			// unloaded list shows 0.
			return String.Format("{0} -> List<{1}>[{2}]", owner, referenced, Count);
		}

		internal TRefEntity Cache{ get; set; }

		internal DataContextBase Context
		{
			get
			{
				// The context is resolved once and cached until IReference.ReleaseContext clears
				// it.
				if (cachedContext != null)
				{
					return cachedContext;
				}
				else if (ReferenceInfo.ReferenceOptions.HasFlag(Data.Interfaces.EntityReferenceOptions.UseNeutralContext))
				{
					return cachedContext = DataContext.Neutral;
				}
				else if (Owner == null)
				{
					// Without an owner, tenant-aware referenced data uses the read-only context
					// and other data uses the neutral one.
					return cachedContext = PersistenceInfo<TRefData>.IsTenantAware ? DataContext.ReadOnly : DataContext.Neutral;
				}
				else
				{
					var context = Owner.Context;
					// A read-only list or a read-only owner context gives a read-only context,
					// except that a neutral tenant maps to DataContext.Neutral.
					if (ReferenceInfo.IsListReadOnly || context.IsReadOnly)
					{
						if (context.TenantInfo.IsNeutral)
						{
							return cachedContext = DataContext.Neutral;
						}

						return cachedContext = context.AsReadOnly;
					}

					return cachedContext = context;
				}
			}
		}

		public sealed override bool IsLoaded => (entities != null);

		public override bool MustRefresh
		{
			// The refresh flag is kept per reference member in the owner's row manager, so it
			// reads false when there is no owner or row manager.
			get => Owner?.RowManager?.GetMustRefresh(ReferenceInfo) == true
			;
			set
			{
				if (Owner == null)
				{
					return;
				}

				Owner.RowManager?.SetMustRefresh(ReferenceInfo, value);
			}
		}

		public sealed override int Count
		{
			get
			{
				lock (entitiesLock)
				{
					return entities?.Count ?? 0;
				}
			}
		}

		public sealed override BusinessEntityList<TRefEntity> InternalItems
		{
			get
			{
				// re-issue the query here, if the reference has already been loaded
				if ((!IsLoaded || MustRefresh))
				{
					// Passing false means a key that resolves to nothing does not throw here; the
					// list can then stay null.
					LoadItems(ReferenceInfo.GetKey(Owner), false);
				}

				Owner?.EnsureCacheConsistency();

				return entities;
			}
		}

		internal EntityListImplementation<TRefEntity, TRefData> Entities => entities;

		internal TEntity Owner { get; private set; }

		internal ReferenceMemberInfoImplementation<TEntity, TData, TRefEntity, TRefData> ReferenceInfo { get; }

		internal sealed override TRefEntity Reference
		{
			get
			{
				if (!ReferenceInfo.IsSingle)
				{
					throw ExceptionBuilder.InvalidListOperation();
				}

				// Captured before InternalItems loads, so the exceptions below can tell whether
				// the list had already been loaded.
				var wasLoaded = IsLoaded;
				var collection = InternalItems;

				if (collection != null && collection.Count > 0)
				{
					return collection[0];
				}

				// An empty list for a mandatory reference with a known key is an error: if the
				// first underlying row exists and was not newly added, it was deleted; otherwise
				// the entity was not found.
				if (ReferenceInfo.MustExist && cachedKey != null)
				{
					// Ugly - I've to use the collection from the class itself.
					var firstRow = entities?.Controller.FirstOrDefault();
					if (firstRow != null && firstRow.RowState != DataRowState.Added)
					{
						throw ExceptionBuilder.DeletedRowInaccessible<TRefEntity>(cachedKey, wasLoaded);
					}
					else
					{
						throw ExceptionBuilder.EntityNotFound<TRefEntity>(cachedKey, wasLoaded);
					}
				}
				return default;
			}
			set
			{
				if (!ReferenceInfo.IsSingle)
				{
					throw ExceptionBuilder.InvalidListOperation();
				}

				// While this flag is set, IReference.OnMemberChanged ignores the member changes
				// that SetReference raises itself.
				inSetReference = true;
				try
				{
					Cache = default;
					if (value != null)
					{
						SetReference(value, false);
					}
					else
					{
						SetReference(null, false);
					}
				}
				finally
				{
					inSetReference = false;
				}
			}
		}

		private void ReferencedListChanged(ListChangedEventArgs e)
		{
			Cache = default;

			// DoDeletion clears the list on purpose, so those removals must not trigger the checks
			// or notifications below.
			if (inDeletion)
			{
				// delete all entities in InternalDelete()
				return;
			}

			// Detached or deleted owners receive no notification.
			switch (Owner.GetRowState())
			{
				case DataRowState.Detached:
				case DataRowState.Deleted:
					// In a Deleted state, the Reference will be reloaded after EndEdit.
					// This seems to happen if that last row in the referenced table has been deleted as well.
					return;
			}

			// Removing the last entity of a mandatory, single aggregate member of an editable
			// owner, in a context in its default state, breaks the reference and throws.
			if (ReferenceInfo.IsSingle &&
				ReferenceInfo.IsAggregateMember &&
				ReferenceInfo.MustExist &&
				e.ListChangedType == ListChangedType.ItemDeleted &&
				this.Context.State == DataContextState.Default &&
				!Owner.IsReadOnly &&
				entities.Count == 0)
			{
				throw new ConstraintException($"{Owner.DisplayName} -> {ReferenceInfo.DisplayName}");
			}

			EntityInfo<TEntity, TData>.NotifyEntityProps(Owner, ReferenceInfo, e);
		}

		private void FireReferenceChanged()
		{
			FireReferenceChanged((IEnumerable<Jaltalia.IMemberInfo>)null);
		}

		private void FireReferenceChanged(IEnumerable<Jaltalia.IMemberInfo> infos)
		{
			if (Owner == null)
			{
				return;
			}

			if (infos == null)
			{
				Owner.FireMemberChanged(ReferenceInfo, true);
			}
			else
			{
				Owner.FireMemberChanged(new Jaltalia.IMemberInfo[] { ReferenceInfo }.Concat(infos));
			}

			// The flag prevents re-entry, so the binding property is raised once even if handlers
			// fire the reference change again; member Customer raises "CustomerBinding".
			if (!inListChanged && ReferenceInfo.IsSingle)
			{
				try
				{
					// special property for data binding
					inListChanged = true;
					Owner.FirePropertyChanged(ReferenceInfo.MemberName + "Binding", false);
				}
				finally
				{
					inListChanged = false;
				}
			}
		}

		bool LoadItems(EntityKey key)
		{
			// This overload throws when a mandatory key resolves to no entity.
			return this.LoadItems(key, true);
		}

		bool LoadItems(EntityKey key, bool throwIfKeyNotFound)
		{
			lock (entitiesLock)
			{
				// A pending refresh of an already loaded, non-aggregated list reloads that list in
				// place and keeps the cached key.
				if (MustRefresh && IsLoaded && !PersistenceInfo<TRefData>.IsAggregated)
				{ 
					// full refresh for list-loaded, non-aggregated References
					entities?.Refresh();
					MustRefresh = false;
					return true;
				}

				// The same key as the last load needs no work, and returning false tells callers
				// to skip the reference change notification.
				if (key == cachedKey)
				{
					return false;
				}

				Cache = default;

				// A missing key, a rollback in progress or a disposed cached context drops the
				// list; the result is true only if a list had been loaded before.
				if (key == null || this.Context.State == DataContextState.InRollback || cachedContext?.IsDisposed == true)
				{
					cachedKey = null;
					return UnwireEntities() != null;
				}

				// The flag passed below is true only for a new owner with a cloned reference whose
				// aggregate root is also new, or whose writable context sets
				// SkipLoadingReferencesForNewEntities.
				var useNewEntityMode = Owner.GetRowState() == DataRowState.Added && ReferenceInfo.MustClone;

				var rows =
					ReferenceInfo.TheirKeyDefinition.LoadRowList(key,
						 useNewEntityMode && (Owner.AggregateRoot.RowState == DataRowState.Added || this.Context.AsWritable.SpeedOptions.HasFlag(DataContextSpeedOptions.SkipLoadingReferencesForNewEntities)),
						 MustRefresh, this.Context);

				// Cleared only after LoadRowList, so the pending refresh is passed to that one
				// load.
				MustRefresh = false;

				// A row that the owner's writable context adds exists there only, so its list is
				// taken in that context.
				var referenceCollection = rows.InContext<TRefEntity>(rows.Any(row => row.RowState == DataRowState.Added && row.IsContextLocked(Owner?.Context)) ? Owner.Context : Context, this);

				// hook is set for a mandatory, editable reference of a new, cloned owner that
				// found nothing; such a reference gets an empty placeholder entity instead of an
				// exception.
				bool hook = false;
				// if the reference is not resolved and mandatory and not read only, let the reference go to the deleted state
				if (ReferenceInfo.MustExist && referenceCollection.Count == 0 && !ReferenceInfo.IsReadOnly && !Owner.IsReadOnly)
				{
					if (!useNewEntityMode)
					{
						if (throwIfKeyNotFound)
						{
							// A found row that was not newly added, and whose conversion into this
							// context does not produce an InvalidCastException, means the entity
							// was deleted; otherwise it was never found.
							var rowManager = rows.FirstOrDefault();
							if (rowManager != null && rowManager.RowState != DataRowState.Added && !(rowManager.SafeInContext<TRefEntity>(Context, ((IReferenceRoot)this).AggregateRoot, out _, this) is InvalidCastException))
							{
								throw ExceptionBuilder.DeletedRowInaccessible<TRefEntity>(key);
							}
							else
							{
								throw ExceptionBuilder.EntityReferenceNotFound<TRefEntity>(key);
							}
						}
						else
						{
							return false;
						}
					}

					hook = true;
				}

				// The cached key is taken from the loaded list rather than from the argument.
				cachedKey = referenceCollection.Key;

				// The old list is unwired before the new one is stored, so the old list stops
				// tracking this reference.
				UnwireEntities();
				entities = referenceCollection;

				if (hook)
				{
					// hook an empty entity here, as the list cannot be set without "calling EntityCollection.set_Item", 
					// which is not accessible internally
					entities.InternalAddNew(null, null, false);
				}

				// this must be a weak reference (see referenceCollection.RemoveReferenceUsage)
				entities.AddReferenceUsage(this);

				// DoAfterLoad runs while entitiesLock is still held and after the new list is in
				// place.
				DoAfterLoad();

				// great, everything worked alright
				return true;
			}
		}

		EntityListImplementation<TRefEntity, TRefData> UnwireEntities()
		{
			// Interlocked.Exchange clears the field and returns the previous list in one step, and
			// Cache is reset along with it.
			var old = Interlocked.Exchange(ref entities, null);
			Cache = default;
			old?.RemoveReferenceUsage(this);
			return old;
		}

		[MayOmitBaseMethodCall]
		internal virtual void DoAfterLoad()
		{
		}

		internal virtual void DoMemberChanged(Jaltalia.IMemberInfo memberInfo)
		{
			// safety check
			if (!ReferenceInfo.MyKeyDefinition.Contains(memberInfo))
			{
				return;
			}

			// Only changes to this reference's own key fields reach this point; the new key is
			// compared with the one last loaded.
			var key = ReferenceInfo.GetKey(Owner);
			
			lock (entitiesLock)
			{
				// do nothing if the key hasn't changed
				if (key == cachedKey)
				{
					return;
				}
			}

			bool load;

			// An unloaded optional reference with a non-null key is not loaded now, because
			// InternalItems loads it lazily; the change is still announced below.
			if (key == null || IsLoaded || ReferenceInfo.MustExist)
			{
				load = LoadItems(key);
				if (!load)
				{
					return;
				}
			}

			if (memberInfo != null)
			{
				// notify that the Reference has changed
				FireReferenceChanged();
			}
		}

		#region EntityReference.IReference members

		void IReference.ClearReference()
		{
			// Only single, non-cloned aggregate-member references whose last key field is not a
			// primary key field are cleared, and they are cleared without notifications.
			if (ReferenceInfo.IsAggregateMember && ReferenceInfo.IsSingle && !ReferenceInfo.MustClone &&
				!ReferenceInfo.MyKeyDefinition.Last().IsPrimaryKeyField)
			{
				if (Owner.IsContextDisposed)
				{
					return;
				}

				SetReference(null, true);
			}
		}

		internal sealed override void Initialize(TEntity entity)
		{
			Check.Entity(entity);
			this.Owner = entity;
		}

		void IReference.OnMemberChanged(Jaltalia.IMemberInfo memberInfo)
		{
			if (inSetReference)
			{
				return;
			}
			// Changes to this reference member itself are ignored.
			if (memberInfo == ReferenceInfo)
			{
				return;
			}

			this.DoMemberChanged(memberInfo);
		}

		void IReference.ReleaseContext()
		{
			// The old list's context is released as well only for cloned references.
			var temp = UnwireEntities();
			if (ReferenceInfo.MustClone)
			{
				temp?.ReleaseContext();
			}

			// After clearing, the next Context access resolves from the owner again and the next
			// load queries again.
			cachedContext = null;
			cachedKey = null;
			Cache = default;
		}

		void IReference.SetReference(IBusinessEntity entity)
		{
			Owner.InternalSetValue(ReferenceInfo, (TRefEntity)entity);
		}

		internal sealed override bool SetEntityProperty(TEntity entity, TRefEntity value)
		{
			Check.Entity(entity);
			// Each reference instance serves exactly the owner passed to Initialize.
			if (entity != this.Owner)
			{
				throw ExceptionBuilder.InvalidArgumentValue("owner", entity);
			}
			if (!ReferenceInfo.IsSingle)
			{
				throw ExceptionBuilder.InvalidListOperation();
			}

			using (var setLock = new ReferencePropertyUpdateLock<TEntity, TData, TRefEntity, TRefData>(this))
			{
				return setLock.SetValue(value);
			}
		}

		void IReference.ReadOnlyChanged()
		{
			if (ReferenceInfo.MustClone)
			{
				entities?.ReadOnlyChanged();
			}
		}

		bool IReference.WasModified(HashSet<IBusinessEntity> alreadyCheckedEntities)
		{
			if (ReferenceInfo.MustClone)
			{
				return entities?.WasModified(alreadyCheckedEntities) == true;
			}

			return false;
		}
		#endregion

		internal bool SetReference(TRefEntity value, bool suppressMemberChanged)
		{
			// The key is read from the new entity's data, and null clears the reference.
			EntityKey key = (value == null) ? null : ReferenceInfo.TheirKeyDefinition.GetKey(value.DataHolder);
			IEnumerable<Jaltalia.IMemberInfo> infos;
			bool load;
			lock (entitiesLock)
			{
				if (key == cachedKey)
				{
					return false;
				}

				// The key fields are written and the list is loaded while the lock is held;
				// notifications are raised after the lock is released.
				infos = ReferenceInfo.SetKey(Owner, key);
				load = LoadItems(key);
			}

			if (!suppressMemberChanged && Owner != null)
			{
				// When the list changed, the reference and binding notifications fire; otherwise
				// only the key members are reported.
				if (load)
					FireReferenceChanged(infos);
				else
					Owner.FireMemberChanged(infos);
			}

			return load;
		}

		#region ISupportUpdate Members

		UpdateOrder ISupportUpdate.GetUpdateOrder(IBusinessEntity entity)
		{
			if (entity == null)
			{
				return UpdateOrder.None;
			}

			var mustClone = ReferenceInfo.MustClone;

			if (entities == null)
			{
				// A deleted owner of a cloned reference loads its list so that the referenced
				// entities can still be ordered.
				if (mustClone && this.Owner.GetRowState() == DataRowState.Deleted)
				{
					LoadItems(ReferenceInfo.GetKey(Owner));
				}
				else
				{
					return UpdateOrder.None;
				}
			}

			// is the entity a referenced entity?
			if (entities == null || !entities.Contains(entity as TRefEntity))
			{
				return UpdateOrder.None;
			}

			var options = ReferenceInfo.ReferenceOptions;
			var refsPointFromReferencedTable = options.HasFlag(Data.Interfaces.EntityReferenceOptions.InsertBeforeReference);

			// For a mandatory reference that is not flagged InsertBeforeReference, an Added
			// referenced entity yields UpdateAfter and a Deleted one yields UpdateBefore; any
			// other state falls through to the owner's state.
			if (this.ReferenceInfo.MustExist && !refsPointFromReferencedTable)
			{
				switch (((BusinessEntityBase)entity).GetRowState())
				{
					case DataRowState.Added:
						return UpdateOrder.UpdateAfter;
					case DataRowState.Deleted:
						return UpdateOrder.UpdateBefore;
				}
			}

			// Cloned or InsertBeforeReference references give UpdateBefore for a new owner and
			// UpdateAfter for a deleted one; a modified owner gives UpdateBefore only with
			// UpdateBeforeReference.
			switch (Owner.GetRowState())
			{
				case DataRowState.Added:
					if (mustClone || refsPointFromReferencedTable)
					{
						return UpdateOrder.UpdateBefore;
					}
					break;
				case DataRowState.Deleted:
					if (mustClone || refsPointFromReferencedTable)
					{
						return UpdateOrder.UpdateAfter;
					}
					break;
				case DataRowState.Modified:
					if (options.HasFlag(Data.Interfaces.EntityReferenceOptions.UpdateBeforeReference))
					{
						return UpdateOrder.UpdateBefore;
					}
					break;
			}
			return UpdateOrder.None;
		}

		void ISupportUpdate.CheckForDeletion()
		{
			if (!ReferenceInfo.MustClone)
			{
				return;
			}

			// Reading InternalItems loads the list first if it is needed.
			var list = this.InternalItems;
			if (list != null)
			{
				foreach (var entry in list)
				{
					((ISupportUpdate)entry).CheckForDeletion();
				}
			}
		}
		
		UpdateObject ISupportUpdate.CreateUpdateObject()
		{
			// no single operation here
			return null;
		}

		bool inDeletion;

		void ISupportUpdate.DoDeletion()
		{
			if (ReferenceInfo.MustClone)
			{
				try
				{
					// While set, ReferencedListChanged ignores the removals caused by clearing the
					// list.
					inDeletion = true;

					var list = InternalItems;
					if (list == null)
					{
						return;
					}

					// if this is an aggregated reference, schedule all entities in the list of deletion - they wont be deleted on their own, because they are not dirty.
					
					// if the list is empty at this point, the reference must remain empty.
					// So the reference MUSTN'T BE LOADED when iterating in InternalDelete()
					list.Clear();
				}
				finally
				{
					inDeletion = false;
				}
			}
		}
		#endregion

		void IReference.ReferenceSourceChanged(ListChangedEventArgs e)
		{
			ReferencedListChanged(e);
		}

		string IReference.MemberName => ReferenceInfo.MemberName;

		IAggregateRoot IReferenceRoot.AggregateRoot
		{
			get => ReferenceInfo.GetRoot(Owner);
		}

		bool IReferenceRoot.DeleteOnRemove => ReferenceInfo.MustClone;

		bool IReferenceRoot.IsAggregateMember => ReferenceInfo.IsAggregateMember;

		bool IReferenceRoot.IsSingle => ReferenceInfo.IsSingle;

		// A list in another context than the reference's read-only one holds that context's entities.
		bool IReferenceRoot.EntitiesInListContext => ReferenceInfo.UseListContext || Context.IsReadOnly;

		bool IReferenceRoot.IsNew => Owner.RowState == DataRowState.Added;

		bool IReferenceRoot.IsTransactional => PersistenceInfo<TRefData>.IsTransactional;

		void IReferenceRoot.OnAddingNew(AddingNewEventArgs addingNewEventArgs)
		{
			var refAddingNewEventArgs = (AddingNewEntityEventArgsImplementation<TRefEntity, TRefData>)addingNewEventArgs;
			// A new referenced entity gets the cached key written into its data, which ties it to
			// this owner.
			ReferenceInfo.TheirKeyDefinition.SetKey(refAddingNewEventArgs.DataHolder, cachedKey);
			ReferenceInfo.DoOnAddingNew(refAddingNewEventArgs);
		}

		void IReferenceRoot.Refresh(IContextAwareController rowList)
		{
			// Aggregate members refresh through their owner, setup data through its table cache,
			// and anything else by running the query again on the list.
			if (ReferenceInfo.IsAggregateMember)
			{
				Owner?.Refresh();
			}
			else if (PersistenceInfo<TRefData>.IsSetup)
			{
				TableCache<TRefData>.Instance.Cache.Refresh();
			}
			else
			{
				RefreshQuery.Execute(rowList);
			}
		}

		void IReferenceRoot.ListChanged()
		{
			Owner.FireValidationEvent(true);
		}

		StackTrace IReferenceRoot.CreationStack => creationStack;
	}

	//some abstract helper methods
	// this class is public because it is required in the public BusinessEntityList<TEntity> API 
	public abstract class EntityReferenceBase<TEntity, TData, TRefEntity>
		where TEntity : BusinessEntity<TEntity, TData>, new()
		where TData : class, new()
		where TRefEntity : class, IBusinessEntity
	{
		/// <summary>
		/// The internal constructor limits derivation to this assembly.
		/// </summary>
		internal EntityReferenceBase()
		{
		}

		public abstract int Count { get; }

		internal abstract TRefEntity Reference { get; set; }

		public abstract BusinessEntityList<TRefEntity> InternalItems { get; }

		public abstract bool IsLoaded { get; }

		public abstract bool MustRefresh { get; set; }

		internal abstract void Initialize(TEntity entity);

		internal abstract bool SetEntityProperty(TEntity entity, TRefEntity value);
	}
}
