using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Jaltalia.ComponentModel;
using Jaltalia.Data.Interfaces;

namespace Jaltalia.PersistenceFramework.Internal {
	/// <summary>
	/// This class is a helper class related to the BusinessEntity references.
	/// It is not intended to be used by the application code.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public static class ReferenceHelper {
		/// <summary>
		/// Defines a reference key and optimizes for special cases.
		/// This method is to be used by generated code only and is not intended to be called by user code.
		/// </summary>
		public static KeyDefinition<TData> DefineKey<TData>(params DataMemberInfoBase<TData>[] keys) where TData : class, new() {
			// No keys yields the shared empty definition instead of a new reference key.
			Check.Argument(keys, nameof(keys));
			return keys.Length == 0
				? KeyDefinition<TData>.Empty
				: new ReferenceKeyDefinition<TData>(keys);
		}

		internal static KeyDefinition<TData> DefineListKey<TData>(this IEnumerable<DataMemberInfoBase<TData>> keys) where TData : class, new() {
			Check.Argument(keys, nameof(keys));
			return DefineKey(keys.ToArray());
		}

		private static void CheckReferenceKeys<TData, TRefData>(KeyDefinition<TData> myReferenceKey, KeyDefinition<TRefData> theirReferenceKey)
			where TData : class, new() where TRefData : class, new() {
			Check.Argument(myReferenceKey, nameof(myReferenceKey));
			Check.Argument(theirReferenceKey, nameof(theirReferenceKey));

			if (myReferenceKey.Length != theirReferenceKey.Length) {
				// Both sides of a reference must have the same number of key members to be matched
				// member by member.
				throw ExceptionBuilder.KeyLengthMismatch(myReferenceKey.Length, theirReferenceKey.Length);
			}
		}

		/// <summary>
		/// Reference key that reports itself as unique until IsUnique is set to false, after which
		/// the base setting decides.
		/// </summary>
		private sealed class ReferenceKeyDefinition<TData> : KeyDefinition<TData> where TData : class, new() {
			private bool isUniqueKey = true;

			internal ReferenceKeyDefinition(params DataMemberInfoBase<TData>[] keyInfos) : base(keyInfos, false) { }

			public override bool IsUnique {
				get { return isUniqueKey || base.IsUnique; }
				internal set { isUniqueKey = value; }
			}
		}

		/// <summary>
		/// This method is to be used by generated code only and is not intended to be called by user code.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static BusinessEntity<TEntity, TData>.ReferenceMemberInfo<TRefEntity> CreateMemberInfo<TEntity, TData, TRefEntity, TRefData>(string memberName, EntityReferenceOptions referenceOptions,
			ReferenceGetter<TEntity, TData, TRefEntity> getter, KeyDefinition<TData> myReferenceKey, KeyDefinition<TRefData> theirReferenceKey)
			where TEntity : BusinessEntity<TEntity, TData>, new()
			where TData : class, new()
			where TRefEntity : class, IBusinessEntity<TRefData>
			where TRefData : class, new() {
			CheckReferenceKeys(myReferenceKey, theirReferenceKey);
			return new DirectReferenceMemberInfo<TEntity, TData, TRefEntity, TRefData>(memberName, referenceOptions, getter, myReferenceKey, theirReferenceKey);
		}

		/// <summary>
		/// This method is to be used by generated code only and is not intended to be called by user code.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static BusinessEntity<TEntity, TData>.ReferenceMemberInfo<TRefEntity> CreateMemberInfo<TEntity, TData, TRefEntity, TRefData, TRootEntity>(string memberName, ReferenceMemberInfo<TEntity, TData, TRootEntity> rootInfo, EntityReferenceOptions referenceOptions, ReferenceGetter<TEntity, TData, TRefEntity> getter, KeyDefinition<TData> myReferenceKey, KeyDefinition<TRefData> theirReferenceKey)
			where TEntity : BusinessEntity<TEntity, TData>, new()
			where TData : class, new()
			where TRefEntity : class, IBusinessEntity<TRefData>, IAggregated
			where TRefData : class, new()
			where TRootEntity : class, IAggregateRoot {
			// Same key-length check as the direct reference, applied before building the
			// aggregated sub-reference.
			CheckReferenceKeys(myReferenceKey, theirReferenceKey);
			return new SubReferenceMemberInfo<TEntity, TData, TRefEntity, TRefData, TRootEntity>(memberName, (IReferenceInfo)rootInfo, referenceOptions, getter, myReferenceKey, theirReferenceKey);
		}

		#region Base Lists

		/// <summary>
		/// This method is to be used by generated code only and is not intended to be called by user code.
		/// </summary>
		public static SortableBindingList<TDto> GetEffectiveList<TDto, TEntity, TDefaultEntity>(BusinessEntityList<TDefaultEntity> defaultList, BusinessEntityList<TEntity> specificList)
			where TDto : EffectiveListDtoBase<TDto, TEntity, TDefaultEntity>, new()
			where TEntity : class, IBusinessEntity
			where TDefaultEntity : class, IBusinessEntity {
			Check.Argument(defaultList, nameof(defaultList));
			Check.Argument(specificList, nameof(specificList));

			// On commit preparation, specific entries whose key is no longer in the default list
			// are deleted. The handler stays attached to specificList after this method returns.
			specificList.DataContextNotification += (sender, args) => {
				if (args.Action != DataContextAction.PrepareCommit) {
					return;
				}
				// ToList takes a snapshot so deleting entities does not change the sequence while
				// it is being enumerated.
				foreach (TEntity entity in specificList
					.Where(entity => !defaultList.Any(defaultEntity => IsEqual<TDto, TEntity, TDefaultEntity>(entity, defaultEntity)))
					.ToList()) {
					entity.Delete();
				}
			};

			var bindingList = new SortableBindingList<TDto>();

			// First the specific entries that override a default entry, each paired with that
			// default. Specific entries without a matching default are left out of the result.
			bindingList.Add(specificList
				.Select(entity => (entity, originalEntity: defaultList.FirstOrDefault(defaultEntity => IsEqual<TDto, TEntity, TDefaultEntity>(entity, defaultEntity))))
				.Where(item => item.originalEntity != null)
				.Select(item => EffectiveListDtoBase<TDto, TEntity, TDefaultEntity>.CreateDto(specificList, item.originalEntity, item.entity)));
			// Then the default entries that have no specific override, so each key appears once in
			// the result.
			bindingList.Add(defaultList
				.Where(defaultEntity => !specificList.Any(entity => IsEqual<TDto, TEntity, TDefaultEntity>(entity, defaultEntity)))
				.Select(defaultEntity => EffectiveListDtoBase<TDto, TEntity, TDefaultEntity>.CreateDto(specificList, defaultEntity)));

			return bindingList;
		}

		/// <summary>
		/// Entities match when their keys compare as equal, whatever their entity types.
		/// </summary>
		internal static bool IsEqual<TDto, TEntity, TDefaultEntity>(TEntity entity, TDefaultEntity originalEntity)
			where TDto : EffectiveListDtoBase<TDto, TEntity, TDefaultEntity>, new()
			where TEntity : class, IBusinessEntity
			where TDefaultEntity : class, IBusinessEntity
			=> entity.Key.InternalCompare(originalEntity.Key) == 0;

		#endregion

		#region List Members

		#region BusinessEntity members

		/// <summary>
		/// This method is to be used by generated code only and is not intended to be called by user code.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static BusinessEntity<TEntity, TData>.EntityMemberInfo<TMember> CreateMemberInfo<TEntity, TData, TRefEntity, TRefData, TMember>(ReferenceMemberInfo<TEntity, TData, TRefEntity> referenceInfo, EntityMemberInfo<TRefEntity, TRefData, TMember> memberInfo)
			where TEntity : BusinessEntity<TEntity, TData>, new()
			where TData : class, new()
			where TRefEntity : BusinessEntity<TRefEntity, TRefData>, new()
			where TRefData : class, new() {
			Check.Argument(memberInfo, nameof(memberInfo));
			return CreateMemberInfo(memberInfo.MemberName, referenceInfo, memberInfo);
		}

		/// <summary>
		/// This method is to be used by generated code only and is not intended to be called by user code.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static BusinessEntity<TEntity, TData>.EntityMemberInfo<TMember> CreateMemberInfo<TEntity, TData, TRefEntity, TRefData, TMember>(string memberName, ReferenceMemberInfo<TEntity, TData, TRefEntity> referenceInfo,
			EntityMemberInfo<TRefEntity, TRefData, TMember> memberInfo)
			where TEntity : BusinessEntity<TEntity, TData>, new()
			where TData : class, new()
			where TRefEntity : BusinessEntity<TRefEntity, TRefData>, new()
			where TRefData : class, new() {
			Check.Argument(referenceInfo, nameof(referenceInfo));
			return referenceInfo.CreateMember(memberName, memberInfo);
		}

		#endregion

		#region DataMember members

		/// <summary>
		/// This method is to be used by generated code only and is not intended to be called by user code.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static BusinessEntity<TEntity, TData>.EntityMemberInfo<TMember> CreateMemberInfo<TEntity, TData, TRefEntity, TRefData, TField, TMember>(ReferenceMemberInfo<TEntity, TData, TRefEntity> referenceInfo, DataMemberInfo<TRefData, TField, TMember> memberInfo)
			where TEntity : BusinessEntity<TEntity, TData>, new()
			where TData : class, new()
			where TRefEntity : BusinessEntity<TRefEntity, TRefData>, new()
			where TRefData : class, new() {
			Check.Argument(memberInfo, nameof(memberInfo));
			return CreateMemberInfo(memberInfo.MemberName, referenceInfo, memberInfo);
		}

		/// <summary>
		/// This method is to be used by generated code only and is not intended to be called by user code.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static BusinessEntity<TEntity, TData>.EntityMemberInfo<TMember> CreateMemberInfo<TEntity, TData, TRefEntity, TRefData, TField, TMember>(string memberName, ReferenceMemberInfo<TEntity, TData, TRefEntity> referenceInfo,
			DataMemberInfo<TRefData, TField, TMember> memberInfo)
			where TEntity : BusinessEntity<TEntity, TData>, new()
			where TData : class, new()
			where TRefEntity : BusinessEntity<TRefEntity, TRefData>, new()
			where TRefData : class, new() {
			Check.Argument(referenceInfo, nameof(referenceInfo));
			return referenceInfo.CreateMember(memberName, new DataMemberAccessor<TRefEntity, TRefData, TField, TMember>(memberInfo));
		}

		#endregion

		#region Relationship Member

		/// <summary>
		/// This method is to be used by generated code only and is not intended to be called by user code.
		/// </summary>
		public static BusinessEntity<TEntity, TData>.EntityMemberInfo<bool> CreateMemberInfo<TEntity, TData, TListEntity, TListData, TListMember>(string memberName, ReferenceMemberInfo<TEntity, TData, TListEntity> listReference,
			DataMemberInfo<TListData, string, TListMember> valueMemberInList, TListMember listElementValue)
			where TEntity : BusinessEntity<TEntity, TData>, new()
			where TData : class, new()
			where TListEntity : BusinessEntity<TListEntity, TListData>, new()
			where TListData : class, new()
			where TListMember : IComparable {
			// The list element value must be given; the flag is computed from it.
			Check.Argument(listReference, nameof(listReference));
			Check.Argument(valueMemberInList, nameof(valueMemberInList));
			Check.Argument(listElementValue, nameof(listElementValue));
			return new ListContainsBoolMemberInfo<TEntity, TData, TListEntity, TListData, TListMember>(memberName, listReference, valueMemberInList, listElementValue);
		}

		#endregion

		#region Effective Member

		/// <summary>
		/// This method is to be used by generated code only and is not intended to be called by user code.
		/// </summary>
		public static BusinessEntity<TEntity, TData>.EntityMemberInfo<TMember> CreateClassMemberInfo<TEntity, TData, TField, TMember>(string memberName, Func<TEntity, TMember> getDefaultValue, DataMemberInfo<TData, TField, TMember> memberInfo)
			where TEntity : BusinessEntity<TEntity, TData>, new()
			where TData : class, new()
			where TMember : class {
			Check.Argument(getDefaultValue, nameof(getDefaultValue));
			return new EffectiveClassMemberInfo<TEntity, TData, TMember>(memberName, getDefaultValue, new DataMemberAccessor<TEntity, TData, TField, TMember>(memberInfo));
		}

		/// <summary>
		/// This method is to be used by generated code only and is not intended to be called by user code.
		/// </summary>
		public static BusinessEntity<TEntity, TData>.EntityMemberInfo<TMember?> CreateNullableMemberInfo<TEntity, TData, TField, TMember>(string memberName, Func<TEntity, TMember?> getDefaultValue, DataMemberInfo<TData, TField, TMember?> memberInfo)
			where TEntity : BusinessEntity<TEntity, TData>, new()
			where TData : class, new()
			where TMember : struct {
			Check.Argument(getDefaultValue, nameof(getDefaultValue));
			return new EffectiveNullableMemberInfo<TEntity, TData, TMember>(memberName, getDefaultValue, new DataMemberAccessor<TEntity, TData, TField, TMember?>(memberInfo));
		}

		/// <summary>
		/// This method is to be used by generated code only and is not intended to be called by user code.
		/// </summary>
		public static BusinessEntity<TEntity, TData>.EntityMemberInfo<TMember> CreateStructMemberInfo<TEntity, TData, TField, TMember>(string memberName, Func<TEntity, TMember> getDefaultValue, DataMemberInfo<TData, TField, TMember?> memberInfo)
			where TEntity : BusinessEntity<TEntity, TData>, new()
			where TData : class, new()
			where TMember : struct {
			Check.Argument(getDefaultValue, nameof(getDefaultValue));
			return new EffectiveStructMemberInfo<TEntity, TData, TMember>(memberName, getDefaultValue, new DataMemberAccessor<TEntity, TData, TField, TMember?>(memberInfo));
		}

		#endregion

		#endregion
	}
}
