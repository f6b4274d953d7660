using Jaltalia.ComponentModel;
using Jaltalia.Data.Interfaces;
using Jaltalia.Internal;
using Jaltalia.Locking;
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.PersistenceFramework.Validation;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Jaltalia.PersistenceFramework
{	/// <summary>Defines the common interface for all entites.</summary>
	/// <summary>
	/// Key is an EntityKey; change notification comes through INotifyMemberChanged.
	/// </summary>
	public interface IBusinessEntity : IDataContextAware, IKeyedItem<EntityKey>,
		ISupportUpdate, IGuiEditable, INotifyMemberChanged
	{	//	NOTE: Any additional members must be IMarkedInternal!

		/// <summary>Returns a read-only version of the entity if such is available.</summary>
		IBusinessEntity AsReadOnly { [EditorBrowsable(EditorBrowsableState.Never)] get; }

		/// <summary>Returns the display name which had been assigned to the <see cref="Data.Interfaces.UmlClassAttribute"/>.</summary>
		String DisplayName { get; }

		/// <summary>Returns the string suited for UI display for the key of the entity.
		/// Strings of keys having more than one key columns are within a single line each.</summary>
		String DisplayKey { get; }

		/// <summary>Returns the display name of the user which is editing the entity.
		/// <strong>null</strong> if not editing.</summary>
		String? EditingUser { get; }

		/// <summary>Returns the value of the <see cref="LockInfo"/> property.</summary>
		/// <value>The <see cref="LockInfo"/> for the current key set of the entity.</value>
		[EditorBrowsable(EditorBrowsableState.Never)]
		LockInfo? LockInfo { get; }

		/// <summary>Returns the <see cref="DataRowState"/> of the entity.</summary>
		DataRowState RowState { get; }

		/// <summary>Defines the full identifier of the entity class.</summary>
		TableIdentifier TableIdentifier { get; }

		#region Methods
		/// <summary>Overrides <see cref="ISupportUpdate.AcceptChanges"/> for internal calls only?.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		void AcceptChanges();

		/// <summary>Delete the current entity and all sub-entities (aggregated or not).</summary>
		void Delete();

		/// <summary>This method handles finilizing steps after an entity will be physically deleted on commit.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		void Deleted();

		/// <summary>
		/// Framework-only cache maintenance; hidden from editors.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		void RemoveFromCache();

		/// <summary>
		/// Hidden; keeps the cached state of this entity consistent.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		void EnsureCacheConsistency();

		/// <summary>
		/// Returns this entity in the given context; hidden from editors.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		IBusinessEntity FastInContext(DataContextBase context);

		/// <summary>Cause an event to be fired. Used to keep data table and entity up-to-date.</summary>
		/// <param name="propertyName">Name of the changed property.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		void FirePropertyChanged(String propertyName);

		/// <summary>Returns all fields that have changed in the current entitiy.</summary>
		IEnumerable<IFieldInfo> GetChangedFields();

		/// <summary>Looks up the name for a given property name and a culture info and returns this name.</summary>
		/// <param name="cultureInfo">Defines the culture used for the lookup.</param>
		/// <returns>The localized name for the fields that supports a locale/culture.
		/// Neutral property name if the current entity interface provides no localization for one ore more properties.</returns>
		String GetCultureSpecificName(CultureInfo cultureInfo);

		/// <summary>Loads the path to the aggregate root to minimize ChangeLog entries and avoid checks on commit.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		bool LoadAggregatePath(IAggregated aggregatedEntity);

		/// <summary>
		/// The set collects loaded entities and stops repeats when the aggregate graph has cycles.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		void LoadAggregateSubtree(HashSet<IBusinessEntity> loadedEntities);

		/// <summary>Handle refreshing of the current entity if primary key has changed.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		void PrimaryKeyChanged();

		/// <summary>Runs triggers to maintain AutoSum and presentation fields.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		void RunTriggers();

		/// <summary>
		/// Framework-only assignment of a reference by binding name.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		void SetReference(IBusinessEntity entity, String bindingName);

		/// <summary>Mark the current entitiy, this is an aggregate root or an aggregate, to be revalidated in <see cref="DataContext.Commit"/>.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		void NeedValidation();

		/// <summary>Undo all changes in the current entity. Has to be overriden.</summary>
		void UndoChanges();

		/// <summary>Validates the current entity.</summary>
		/// <param name="action">The action that triggered the validation (and needs to be validated).</param>
		/// <exception cref="ValidationException">Validation failed.
		/// The <see cref="ValidationException.Result"/> contains the <see cref="ValidationResult"/>.</exception>
		void Validate(EntityValidationAction action);

		/// <summary>Validates the current entity.</summary>
		/// <param name="action">The action that triggered the validation (and needs to be validated).</param>
		/// <param name="errors">Returns all errors found in the current entity.
		/// The member &apos;null&apos; set in the collection is for errors that apply to the entity as a whole.</param>
		/// <returns><strong>true</strong> if validation was successful; otherwise <strong>false</strong>.</returns>
		bool TryValidate(EntityValidationAction action, [MaybeNullWhen(true), NotNullWhen(false)] out IDictionary<String?, IImmutableList<Exception>> errors);

		/// <summary>Validates the current entity and its aggregate.</summary>
		/// <param name="action">The action that triggered the validation (and needs to be validated).</param>
		/// <param name="errors">Returns all errors found in the current entity and its aggregate.</param>
		/// <returns><strong>true</strong> if validation was successful; otherwise <strong>false</strong>.</returns>
		bool TryValidateAggregate(EntityValidationAction action, [MaybeNullWhen(true), NotNullWhen(false)] out IDictionary<IBusinessEntity, IDictionary<String?, IImmutableList<Exception>>> errors);

		/// <summary>
		/// The set guards against cycles while checking related entities.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		bool WasModifiedInternal(HashSet<IBusinessEntity> alreadyCheckedEntities);
		#endregion

		/// <summary>True when locks for all keys of an entity have no limitation to an expressly period of time.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		bool HasUnlimitedLocks { get; }

		/// <summary>
		/// Hidden lock state flag, alongside HasUnlimitedLocks.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		bool HasNoLocks { get; }
	}

	/// <summary>Defines the common interface for all list of entites.</summary>
	public interface IBusinessEntityList : IBindingList, IDataContextAware
	{	/// <summary>Handles adding of new business entities.</summary>
		/// <summary>
		/// Adds an entity of the given type without extra keys.
		/// </summary>
		IBusinessEntity AddNew(Type entityType);

		/// <summary>Handles adding of new business entities with optional key(s) (e. g. for mapping tables).</summary>
		/// <param name="entityType">The type of the entity to add.</param>
		/// <param name="subkeys">Additional key(s) (e. g. for mapping tables).</param>
		IBusinessEntity AddNew(Type entityType, params Object[] subkeys);
	}

	/// <summary>
	/// TData must be a class with a parameterless constructor so rows can be created empty.
	/// </summary>
	public interface IBusinessEntity<TData> : IBusinessEntity, IDataContextAware
		where TData : class, new()
	{	/// <summary>Identifies the data holding object (typically an item of a <see cref="DataTable.Rows">DataRows collection</see>).</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		TData DataHolder { get; }

		/// <summary>Identifies the <see cref="RowManager"/> that is responsible for the management of all rows in a <see cref="DataTable"/>.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		RowManager<TData> RowManager { get; }

		#region Methods
		[EditorBrowsable(EditorBrowsableState.Never)]
		void Initialize(RowManager<TData> initRowManager, DataContextBase initContext, IAggregateRoot initRoot);
		#endregion
	}
}
