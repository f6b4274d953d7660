/*
 * Defines a reference from an owning entity to one referenced entity or to a list of them, matched
 * by a key on the owner's data and a key on the referenced data. The constructor turns
 * EntityReferenceOptions into flags, marks key uniqueness and registers the member with
 * EntityInfo. Per-entity reads and writes go through the getter delegate to the entity's
 * EntityReference. Bulk loading and refresh work on the referenced key's index cache, looking rows
 * up by the owner key.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Jaltalia.Collections.Concurrent;
using Jaltalia.Data.Interfaces;
using Jaltalia.Diagnostics;
using Jaltalia.Linq;

namespace Jaltalia.PersistenceFramework.Internal
{
	internal abstract class ReferenceMemberInfoImplementation<TEntity, TData, TRefEntity, TRefData> : BusinessEntity<TEntity, TData>.ReferenceMemberInfo<TRefEntity>
		, IReferenceInfo<TData>
		where TEntity : BusinessEntity<TEntity, TData>, IBusinessEntity, new()
		where TData : class, new()
		where TRefEntity : class, IBusinessEntity<TRefData>
		where TRefData : class, new()
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly ReferenceGetter<TEntity, TData, TRefEntity> getter;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly bool mustClone;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly bool isListReadonly;

		private KeyDefinition<TRefData> subKeyDefinition;

		private IFieldInfo lcidField;

		internal ReferenceMemberInfoImplementation(string memberName, EntityReferenceOptions referenceOptions, ReferenceGetter<TEntity, TData, TRefEntity> getter, KeyDefinition<TData> myKeyDefinition, KeyDefinition<TRefData> theirKeyDefinition)
			: base(memberName)
		{
			Check.Argument(getter, nameof(getter));
			Check.KeyDefinition(myKeyDefinition);
			Check.KeyDefinition(theirKeyDefinition);
			this.getter = getter;
			ReferenceOptions = referenceOptions;
			IsAggregateMember = referenceOptions.HasFlag(EntityReferenceOptions.SourceOwnsReference);
			IsSingle = referenceOptions.HasFlag(EntityReferenceOptions.ReferenceIsSingle);
			// Cloning needs both ownership and cascade delete; MustClone also turns it off when
			// the referenced entity type is read-only.
			mustClone = IsAggregateMember && referenceOptions.HasFlag(EntityReferenceOptions.CascadeDelete);
			MustExist = referenceOptions.HasFlag(EntityReferenceOptions.ReferenceMustExist);
			// GetReadOnly uses this to keep a single reference writable while its key fields are
			// read-only.
			UseListContext = IsAggregateMember || referenceOptions.HasFlag(EntityReferenceOptions.CanEditReferencedItems);
			isListReadonly = referenceOptions.AllClear((EntityReferenceOptions)0xF010);
			MyKeyDefinition = myKeyDefinition;
			// Uniqueness is set on the key definition objects passed in, which the caller also
			// holds.
			MyKeyDefinition.IsUnique = referenceOptions.AnySet((EntityReferenceOptions)0x9);
			TheirKeyDefinition = theirKeyDefinition;
			theirKeyDefinition.IsUnique = referenceOptions.AnySet((EntityReferenceOptions)0xA);
			EntityInfo<TEntity, TData>.Add(this);
		}

		#region Public members

		public bool IsAggregateMember { get; }

		internal bool IsListReadOnly => IsReadOnly || isListReadonly;

		internal KeyDefinition<TData> MyKeyDefinition { get; }
		internal KeyDefinition<TRefData> TheirKeyDefinition { get; }
		internal EntityReferenceOptions ReferenceOptions { get; }

		public bool IsSingle { get; }

		public bool MustClone => mustClone && !EntityInfo<TRefEntity, TRefData>.IsReadOnly;

		public bool MustExist { get; }

		public sealed override bool IsRequired => MustExist;

		#endregion

		internal bool UseListContext { get; }

		#region EntityMemberInfo<TRefEntity> implementation
		internal sealed override BusinessEntity<TEntity, TData>.EntityMemberInfo<TMember> CreateMember<TMember>(string memberName, IMemberAccessor<TRefEntity, TMember> accessor)
		{
			Check.Argument(accessor, nameof(accessor));
			// A single reference yields mirrored members; a list reference yields localized
			// members.
			return IsSingle
				? (BusinessEntity<TEntity, TData>.EntityMemberInfo<TMember>)new MirroredMemberInfo<TEntity, TData, TRefEntity, TRefData, TMember>(memberName, this, accessor)
				: new LocalizedMemberInfo<TEntity, TData, TRefEntity, TRefData, TMember>(memberName, this, accessor);
		}
		#endregion

		internal void DoOnAddingNew(AddingNewEntityEventArgsImplementation<TRefEntity, TRefData> eventArgs)
		{
			var recreateObject = true;
			if (eventArgs.SubkeyLength > 0)
			{
				if (subKeyDefinition == null)
				{
					// The subkey is the referenced primary key minus the fields matched by
					// TheirKeyDefinition; for example, primary key (OrderId, LineNo) with their
					// key (OrderId) gives subkey (LineNo), length 1. CompareExchange keeps the
					// first definition stored when two threads race.
					Interlocked.CompareExchange(ref subKeyDefinition, ReferenceHelper.DefineListKey(PersistenceInfo<TRefData>.PrimaryKey.Except(TheirKeyDefinition)), null);
				}
				recreateObject = eventArgs.SetSubkey(subKeyDefinition);
			}
			OnAddingNew(eventArgs);
			// This can only happen after a subkey was applied and SetSubkey returned false, so
			// subKeyDefinition is set; a handler that supplies NewObject prevents the exception.
			if (!recreateObject && eventArgs.NewObject == null)
			{
				throw ExceptionBuilder.KeyLengthMismatch(subKeyDefinition.Length, eventArgs.SubkeyLength);
			}
		}

		internal sealed override TRefEntity GetEntityProperty(TEntity entity)
		{
			return GetReference(entity).Reference;
		}

		internal EntityKey GetKey(TEntity entity)
		{
			// A null entity, or one whose context is disposed, yields null without reading its
			// data holder.
			return ((entity != null) && (!entity.IsContextDisposed))
				? MyKeyDefinition.GetKey(entity.DataHolder)
				: null;
		}

		internal sealed override bool GetReadOnly()
		{
			// A single reference is read-only only when its key is read-only and it uses no list
			// context; a list reference uses the option mask alone, without the IsReadOnly term
			// that IsListReadOnly adds.
			return IsSingle
				? MyKeyDefinition.IsReadOnly && !UseListContext
				: isListReadonly;
		}

		#region IReferenceInfo implementation

		IEnumerable<IFieldInfo> IReferenceInfo.MyKeyDefinition => MyKeyDefinition.Cast<IFieldInfo>();

		IEnumerable<IFieldInfo> IReferenceInfo.TheirKeyDefinition => TheirKeyDefinition.Cast<IFieldInfo>();

		IFieldInfo IReferenceInfo.LcidField
		{
			get
			{
				// Only a reference whose options are exactly TranslationTable has a language field;
				// combined options return null.
				if (ReferenceOptions != EntityReferenceOptions.TranslationTable)
				{
					return null;
				}
				if (lcidField == null)
				{
					// Single throws unless exactly one primary-key field is left over, and that
					// field must be of type long; the result is cached after the first successful
					// lookup.
					var field = PersistenceInfo<TRefData>.PrimaryKey.Except(TheirKeyDefinition).Single();
					Check.TypeIs<long>(field.MemberType);
					lcidField = field as IFieldInfo;
				}
				return lcidField;
			}
		}

		IBusinessEntityList IReferenceInfo.GetList(IBusinessEntity entity)
		{
			Check.Entity(entity);
			// An entity of another type throws InvalidCast rather than returning null.
			return entity is TEntity typedEntity
				? (IBusinessEntityList)GetReference(typedEntity).InternalItems
				: throw ExceptionBuilder.InvalidCast(entity.GetType(), typeof(TEntity));
		}

		IBusinessEntity IReferenceInfo.GetValue(IBusinessEntity entity)
		{
			Check.Entity(entity);
			return entity is TEntity typedEntity
				? (IBusinessEntity)GetEntityProperty(typedEntity)
				: throw ExceptionBuilder.InvalidCast(entity.GetType(), typeof(TEntity));
		}

		bool IReferenceMemberInfo.IsReferenceLoaded(object entity) => entity is TEntity typedEntity && getter(typedEntity).IsLoaded;

		void IReferenceInfo.SetValue(IBusinessEntity entity, IBusinessEntity value)
		{
			Check.Entity(entity);
			var typedEntity = entity as TEntity;
			if (typedEntity == null)
			{
				throw ExceptionBuilder.InvalidCast(entity.GetType(), typeof(TEntity));
			}

			var typedValue = value as TRefEntity;
			// A null value passes through as null; only a non-null value of the wrong type throws.
			if ((value != null) && (typedValue == null))
			{
				throw ExceptionBuilder.InvalidCast(value.GetType(), typeof(TRefEntity));
			}

			SetEntityProperty(typedEntity, typedValue);
		}
		#endregion

		internal IEnumerable<IMemberInfo> SetKey(TEntity entity, EntityKey key)
		{
			return MyKeyDefinition.SetKey(entity, key);
		}

		internal EntityReference<TEntity, TData, TRefEntity, TRefData> GetReference(TEntity entity)
		{
			// For owned references, the owner's cache consistency is ensured before the reference
			// object is read.
			if (IsAggregateMember)
			{
				((IBusinessEntity)entity).EnsureCacheConsistency();
			}
			return (EntityReference<TEntity, TData, TRefEntity, TRefData>)getter(entity);
		}

		internal sealed override bool SetEntityProperty(TEntity entity, TRefEntity value)
		{
			return getter(entity).SetEntityProperty(entity, value);
		}

		public sealed override string ToString() => $"{TypeDisplayHelper.GetShortTypeName(typeof(TEntity))} => {TypeDisplayHelper.GetShortTypeName(typeof(TRefEntity))} ({ReferenceOptions})";

		public sealed override IList<TRefEntity> LoadLists(IEnumerable<IBusinessEntity> entities, bool mustRefresh = false)
		{
			// Owners are deduplicated first; their non-null, distinct keys are then loaded in a
			// single call to the referenced index cache.
			entities = entities.ToHashSet();

			var keys = entities.Cast<IBusinessEntity<TData>>()
				.Select(entity => MyKeyDefinition.GetKey(entity.DataHolder))
				.Where(key => key != null)
				.Distinct()
				.ToList();

			// The first entity in a writable context supplies the load context; if there is none,
			// mainContext is null, the test below evaluates to false and rootTable stays null.
			var mainContext = entities.FirstOrDefault(entity => !entity.Context.IsReadOnly)?.Context;
			ITableCache rootTable = null;
			if (PersistenceInfo<TRefData>.IsAggregated)
			{
				if (!mainContext?.IsReadOnly ?? false)
				{
					rootTable = PersistenceInfo<TRefData>.AggregateRootInfo.RootTable;
				}
			}

			var lists = TheirKeyDefinition.IndexCache.LoadRowLists(keys, false, mustRefresh, mainContext, rootTable, true);
			try
			{
				// When TEntity's base type is not BusinessEntity<,> itself, the member of the same
				// name is looked up for each entity's runtime type; both paths reset MustRefresh
				// and treat a missing list as empty.
				var refEntities = typeof(TEntity).BaseType.GetGenericTypeDefinition() != typeof(BusinessEntity<,>)
					? entities.SelectMany(ReferencesForType.GetList)
					: entities.SelectMany(entity => GetInternalItems(entity));
				// ToList runs before the finally block, so every item is read before each row list
				// is told that bulk loading has finished.
				return refEntities.Distinct().ToList();
			}
			finally
			{
				foreach (var list in lists)
				{
					list.BulkLoadFinished();
				}
			}
		}

		private IEnumerable<TRefEntity> GetInternalItems(IBusinessEntity entity)
		{
			var reference = GetReference((TEntity)entity);
			reference.MustRefresh = false;
			return reference.InternalItems ?? Enumerable.Empty<TRefEntity>();
		}

		private sealed class ReferencesForTypeCache : CacheDictionary<Type, IReferenceInfo<TData>>
		{
			private readonly Func<Type, IReferenceInfo<TData>> factory;

			internal ReferencesForTypeCache(string memberName)
			{
				// Looks up the reference member of this name on the given runtime entity type.
				factory = type => (IReferenceInfo<TData>)QueryHelper.GetHelper(type).GetMemberInformation(memberName);
			}

			internal IEnumerable<TRefEntity> GetList(IBusinessEntity entity)
			{
				var reference = GetValue(entity.GetType(), factory);
				reference.GetReference((IBusinessEntity<TData>)entity).MustRefresh = false;
				return reference.GetList(entity)?.Cast<TRefEntity>() ?? Enumerable.Empty<TRefEntity>();
			}
		}

		private ReferencesForTypeCache referencesForType;

		private ReferencesForTypeCache ReferencesForType => referencesForType 
			?? (referencesForType = new ReferencesForTypeCache(MemberName));

		#region IReferenceInfo<TData> implementation

		KeyDefinition<TData> IReferenceInfo<TData>.OwnerKeyDefinition => MyKeyDefinition;

		public void AddReferencesForRefresh(IRefreshQuery query, TData data, bool onlyAggregated)
		{
			Check.Argument(query, nameof(query));
			if (!TheirKeyDefinition.HasCache)
			{
				return;
			}
			// When only aggregated references are wanted, or the referenced data is setup data,
			// references that are not owned are skipped.
			if (onlyAggregated || PersistenceInfo<TRefData>.IsSetup)
			{
				if (!IsAggregateMember)
				{
					return;
				}
			}
			var key = MyKeyDefinition.GetKey(data);
			if ((key != null) && TheirKeyDefinition.IndexCache.TryGetItem(key, out var rowList))
			{
				// A primary-key match with exactly one row hands that row to the query; otherwise
				// the whole row list is added.
				IContextAwareController controller = TheirKeyDefinition.IsPrimary && (rowList.Count == 1)
					? (IContextAwareController)rowList.First()
					: rowList;
				if (query.Add(controller))
				{
					// The query recurses into the referenced rows only when Add returned true, and
					// only for owned references or for transactional data with automatic refresh
					// configured.
					if (IsAggregateMember || (FrameworkConfig.Cache.AutoRefreshTransactionalData && PersistenceInfo<TRefData>.IsTransactional))
					{
						controller.AddReferencesForRefresh(query, onlyAggregated);
					}
				}
			}
		}

		void IReferenceInfo<TData>.NotifyRefreshedDataArrived(IContextAwareController owner, ISet<IContextAwareController> controllers, TData data)
		{
			if (!TheirKeyDefinition.HasCache || !PersistenceInfo<TRefData>.IsTransactional)
			{
				return;
			}
			var key = MyKeyDefinition.GetKey(data);
			if ((key != null) && TheirKeyDefinition.IndexCache.TryGetItem(key, out var rowList))
			{
				// For non-aggregated referenced data, the owner is also flagged to refresh this
				// reference; the same single-row-or-list choice as above picks who gets the
				// notification.
				if (!PersistenceInfo<TRefData>.IsAggregated)
				{
					owner.SetMustRefresh(this, true);
				}
				(TheirKeyDefinition.IsPrimary && (rowList.Count == 1)
					? rowList.First()
					: (IContextAwareController)rowList
				).NotifyRefreshedDataArrived(controllers);
			}
		}

		void IReferenceInfo<TData>.AddAggregateSubtree(AggregateTreeNode parentNode)
		{
			EnsureReferenceInspected();
			EntityInfo<TRefEntity, TRefData>.CreateAggregateTree(parentNode);
		}

		void IReferenceInfo<TData>.EnsureRowListManagerCreated(IObjectQuery<TData> query)
		{
			var cache = TheirKeyDefinition.IndexCache;
			// Creates an index cache entry for each queried row's owner key.
			query.QueryResult.ForEach(data => cache.GetOrAdd(MyKeyDefinition.GetKey(data)));
		}

		IReference IReferenceInfo<TData>.GetReference(IBusinessEntity<TData> entity) => getter != null && entity is TEntity typedEntity
			? (IReference)getter(typedEntity)
			: null;

		void IReferenceInfo<TData>.Initialize(IBusinessEntity<TData> entity)
		{
			// Entities of another type, and a null reference object from the getter, are ignored.
			if (getter != null)
			{
				if (entity is TEntity typedEntity)
				{
					getter(typedEntity)?.Initialize(typedEntity);
				}
			}
		}
		#endregion
	}
}
