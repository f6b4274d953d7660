using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.ServiceModel;
using System.Threading;
using Jaltalia.Annotations;
using Jaltalia.Collections;
using Jaltalia.Collections.Concurrent;
using Jaltalia.ComponentModel;
using Jaltalia.Data;
using Jaltalia.Diagnostics;
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.Security;
using Jaltalia.PersistenceFramework.Diagnostics;
using Jaltalia.Data.Interfaces;
using Jaltalia.Events;
using Jaltalia.Internal;
using Jaltalia.Locking;
using Jaltalia.PersistenceFramework.Validation;
using static Jaltalia.PersistenceFramework.Internal.Check;
namespace Jaltalia.PersistenceFramework
{
	using static ExceptionBuilder;

	/// <summary>
	/// Defines a generic database row with a value object containing its data.
	/// </summary>
	// ReSharper disable once InconsistentNaming
	// ReSharper disable once PartialTypeWithSinglePart
	[DebuggerDisplay("{TypeDisplay}, Key = {KeyDisplay}")]
	public abstract partial class BusinessEntity<TEntity, TData> : BusinessEntityBase, IBusinessEntity<TData>, IBusinessEntity, IDataContextAware, IKeyedItem<EntityKey>, IKeyedItemBase, ISupportUpdate, IGuiEditable, INotifyMemberChanged, INotifyPropertyChanged, IRowManagerControlled, IEquatable<TEntity> where TEntity : BusinessEntity<TEntity, TData>, new() where TData : class, new()
	{
		#region Public Events

		/// <summary>
		/// Propagated explicit context notifications.
		/// </summary>
		public event EventHandler<DataContextNotificationEventArgs> DataContextNotification;

		#endregion Public Events
		#region Private Fields

		/// <summary>
		/// The type inspection runs once per closed generic type when the static fields are
		/// initialized; the constructor repeats it only while the result is false.
		/// </summary>
		private static bool inspected = DataContextHelper<TEntity, TData>.InspectEntityType();
		// Initialized only on demand
		// ReSharper disable once CollectionNeverUpdated.Local
		private WeakReferenceHashSet<IGuiEditableList> wasDeletedListeners;

		// All fields below are null if and only if my rows are in the neutral context.
		private DataContextBase context;
		/// <summary>
		/// The aggregate root stays set after the context is released, so root checks still work on
		/// an entity whose context is disposed.
		/// </summary>
		private IAggregateRoot aggregateRoot;
		private RowManager<TData> rowManager;
		/// <summary>
		/// This caches the data holder last fetched for the current context; every context
		/// notification, edit end or cancel clears it so that stale data from another context
		/// version is never read.
		/// </summary>
		private TData cachedDataHolder;

		// Remember these three to detect changes.
		private string lastEditingUser;
		/// <summary>
		/// These three stay null until their public getter is first read; the revise methods report
		/// no change until then, so no change events are raised for values nobody has observed yet.
		/// </summary>
		private DataRowState? lastRowState;
		private bool? lastReadOnly;

		// Protect against reentrancy.
		private bool contextDisposed;
		/// <summary>
		/// Each of these flags is set for the duration of one call and reset in a finally block, so
		/// a nested call sees the flag and takes its short path instead of recursing.
		/// </summary>
		private bool inIsReadOnly;
		private bool inReadOnlyChanged;
		private bool inTryValidate;
		private bool inGetKeyString;

		#endregion Private Fields

		#region Protected Methods

		/// <summary>
		/// Gets the value described by the given memberInfo and handles the persistence issues.
		/// </summary>
		/// <typeparam name="TField">The type of the field in BusimessEntity&lt;TEntity, TData&gt;.TData.</typeparam>
		[EditorBrowsable(EditorBrowsableState.Never)]
		protected internal TProperty GetValue<TField, TProperty>(DataMemberInfo<TData, TField, TProperty> memberInfo)
		{
			// Once the context is released, reads return the default value instead of throwing, so
			// bindings that refresh after disposal keep working.
			if (contextDisposed)
			{
				return default(TProperty);
			}
			// Prefer the cached holder to avoid an indexer lookup per read; the DataHolder getter
			// may create a row manager and will throw if the context was disposed in between.
			var dataHolder = cachedDataHolder ?? DataHolder;
			if (dataHolder == null)
			{
				throw InvalidOperation(InternalErrors.EntityInaccessible, GetType().GetShortTypeName(), Key, GetRowState());
			}
			return Argument(memberInfo, nameof(memberInfo)).GetMemberValue(dataHolder);
		}

		/// <summary>
		/// Gets the value described by the given memberInfo and handles the persistence issues.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		protected internal TProperty GetValue<TProperty>(EntityMemberInfo<TEntity, TData, TProperty> memberInfo)
		{
			// The entity-level property is computed from the entity itself, so no data holder is
			// needed here.
			return contextDisposed ? default(TProperty) : Argument(memberInfo, nameof(memberInfo)).GetEntityProperty((TEntity)this);
		}

		/// <summary>
		/// Set the property value depending on the given memberInfo and handle the persistence
		/// issues.
		/// </summary>
		/// <typeparam name="TField">The type of the field in BusimessEntity&lt;TEntity, TData&gt;.TData.</typeparam>
		[EditorBrowsable(EditorBrowsableState.Never)]
		protected void SetValue<TField, TProperty>(DataMemberInfo<TData, TField, TProperty> memberInfo, TProperty value)
		{
			InternalSetValue(Argument(memberInfo, nameof(memberInfo)), value);
		}

		/// <summary>
		/// Set the property value depending on the given memberInfo and handle the persistence
		/// issues.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		protected void SetValue<TProperty>(EntityMemberInfo<TEntity, TData, TProperty> memberInfo, TProperty value)
		{
			InternalSetValue(Argument(memberInfo, nameof(memberInfo)), value);
		}
		#endregion Protected Methods

		#region Protected Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		protected BusinessEntity()
		{
			if (!inspected)
			{
				// A false result means the inspection has not succeeded yet, so each construction
				// retries it before the entity is used.
				inspected = DataContextHelper<TEntity, TData>.InspectEntityType();
			}

			// Assign aggregate root if I am one.
			aggregateRoot = this as IAggregateRoot;
			// An entity cannot be its own root and also belong to another aggregate, because lock
			// and read-only queries would be delegated in two directions.
			if (aggregateRoot != null && this is IAggregated)
			{
				throw InvalidFrameworkUsage(InternalErrors.RootCannotBeAggregated, typeof(TEntity).GetShortTypeName());
			}

			// Attach event handlers.
			EntityInfo<TEntity, TData>.Initialize(this);
		}

		#endregion Protected Constructors

		#region Private Properties
		private static string TypeDisplay => typeof(TEntity).GetShortTypeName();

		#endregion Private Properties

		#region Internal Properties

		internal sealed override bool SuppressPropertyChangedEvent
		{
			get
			{
				// Only a full data context carries speed options; any other context, or none, uses
				// the default flags and so does not suppress events.
				var speedOptions = (context as DataContext)?.SpeedOptions ?? default(DataContextSpeedOptions);
				return (speedOptions & DataContextSpeedOptions.SuppressPropertyChangedEvents) == DataContextSpeedOptions.SuppressPropertyChangedEvents;
			}
		}

		/// <summary>
		/// Gets or sets the row manager. It can only be assigned once.
		/// </summary>
		internal RowManager<TData> RowManager
		{
			get => rowManager;
			set
			{
				// Setting the same manager again is a no-op; any other value after the first
				// assignment throws, so the row identity used by Equals and GetHashCode never
				// changes.
				if (value == rowManager)
				{
					return;
				}
				if (rowManager != null)
				{
					throw InvalidOperation(InternalErrors.ReadOnlyProperty, nameof(RowManager), TraceString);
				}
				rowManager = value;
			}
		}

		internal sealed override string KeyDisplay => (rowManager?.Key ?? EntityKey.Unknown).ToString();

		internal sealed override bool ValidationNeeded
		{
			get
			{
				// Validation only runs in an idle, live context for a row that this context has
				// locked or whose mirrored member changed; a validation already in progress
				// answers false to stop recursion.
				if (base.ValidationNeeded && context != null && context.State == DataContextState.Default && rowManager != null)
				{
					if (rowManager.IsContextLocked(context) || IsMirroredMemberChanged)
					{
						return !inTryValidate;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Gets whether this aggregate root or any of its aggregated entities was modified.
		/// </summary>
		internal bool IsAggregateModified
		{
			get
			{
				// Only the root of an aggregate that holds a lock in its own context reports
				// modifications; aggregated entities and unlocked roots always report false.
				if (contextDisposed || !ReferenceEquals(this, aggregateRoot) || rowManager == null || !rowManager.IsContextLocked(context))
				{
					return false;
				}
				// A fresh visited set per call lets the recursive walk stop on circular
				// references.
				return ((IBusinessEntity)this).WasModifiedInternal(new HashSet<IBusinessEntity>());
			}
		}

		internal bool IsMirroredMemberChanged { get; set; }

		internal bool IsUndoing { get; private set; }

		internal TData DataHolder
		{
			get
			{
				CheckContextDisposed();
				if (rowManager == null)
				{
					// Reading the data forces a row manager, which wires the entity into change
					// tracking; this may throw if the context is disposed.
					RowManagerNeeded();
				}
				// The result is kept in the cache so later reads skip the row manager lookup.
				return cachedDataHolder = rowManager[context];
			}
		}

		internal override IDataContextHelper Helper => DataContextHelper<TEntity, TData>.Helper;

		internal bool IsLockedByOtherSession
		{
			get
			{
				if (contextDisposed)
				{
					return false;
				}
				var lockInfo = ((IBusinessEntity)this).LockInfo;
				// The lock counts as foreign only when some owner exists and that owner is not
				// this entity's context.
				return lockInfo != LockInfo.Empty && !ReferenceEquals(lockInfo.Owner, context);
			}
		}

		#endregion Internal Properties

		#region Public Properties

		[Bindable(false)]
		[Browsable(false)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public sealed override IAggregateRoot AggregateRoot => aggregateRoot;

		[Bindable(false)]
		[Browsable(false)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public DataContextBase Context
		{
			get
			{
				// The disposed check runs first so a released entity reports disposal rather than
				// a missing context.
				if (context == null)
				{
					CheckContextDisposed();
					throw ContextMissing();
				}
				return context;
			}
		}

		[Browsable(false)]
		public override string DisplayName
		{
			get
			{
				var displayKey = DisplayKey;
				// A readable key that differs from the raw key is quoted unless it begins with
				// punctuation; for example the type name Order with a key of 4711 becomes Order
				// "4711".
				if (displayKey != KeyDisplay && !displayKey.IsNullOrEmpty() && !char.IsPunctuation(displayKey.First()))
				{
					displayKey = "\"" + displayKey + "\"";
				}
				var typeName = GetCultureSpecificName(CultureInfo.CurrentUICulture);
				// When no key text is available, only the localized type name is returned.
				return displayKey.IsNullOrWhiteSpace() ? typeName : typeName + " " + displayKey;
			}
		}

		[Browsable(false)]
		public string DisplayKey => inGetKeyString ? KeyDisplay : GetKeyString();

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		[PropertyDisplayName(typeof(BusinessEntityBase), "EditingUser")]
		public string EditingUser
		{
			get
			{
				var editingUser = ((IBusinessEntity)this).LockInfo.UserIdentifier;
				// The first read records the baseline used by ReviseEditingUser to detect a change
				// of editor.
				if (lastEditingUser == null)
				{
					lastEditingUser = editingUser;
				}
				return editingUser;
			}
		}

		[Browsable(false)]
		public bool HasChanges => IsContextLocked && rowManager.RowState != DataRowState.Unchanged;

		[Bindable(false)]
		[Browsable(false)]
		public sealed override bool IsContextDisposed => context == null || contextDisposed || context.IsDisposed;

		[Bindable(false)]
		[Browsable(false)]
		public bool IsContextLocked => !contextDisposed && rowManager != null && rowManager.IsContextLocked(context);

		[Browsable(false)]
		public bool IsReadOnly
		{
			get
			{
				// Other sessions' locks are ignored for the system user; for everyone else a lock
				// held elsewhere makes the entity read-only.
				var isReadOnly = GetIsReadOnly(true, !FrameworkConfig.IsSystemUser);
				// The first read records the baseline used by ReviseReadOnly; until then read-only
				// changes raise no events.
				if (lastReadOnly == null)
				{
					lastReadOnly = isReadOnly;
				}
				return isReadOnly;
			}
		}

		/// <summary>
		/// Null keys give null key values instead of throwing.
		/// </summary>
		object[] IKeyedItemBase.Keys => Key?.Values;

		[Bindable(false)]
		[Browsable(false)]
		public EntityKey Key
		{
			get
			{
				if (contextDisposed)
				{
					return null;
				}
				if (rowManager == null)
				{
					// Reading the key of an entity that was never wired creates its row, so every
					// readable entity has a key.
					RowManagerNeeded();
				}
				return rowManager.Key;
			}
			set
			{
				// Assigning the current key is a no-op; the null-conditional also compares a null
				// key against an unwired entity.
				if (rowManager?.Key == value)
				{
					return;
				}
				if (rowManager == null)
				{
					// An unwired entity is wired directly with the requested key and the change
					// log entry is committed at once.
					ChangeLogEntry.Commit(Wire(value));
					return;
				}
				try
				{
					rowManager.SetPrimaryKey((TEntity)this, value);
				}
				catch (Exception err)
				{
					// The row manager refuses key changes once the key is fixed; the error is
					// rethrown with the entity's display name.
					throw InvalidOperation(err, InternalErrors.KeyIsReadonly, DisplayName);
				}
			}
		}

		[Bindable(false)]
		[Browsable(false)]
		public JaltaliaLog Logger => JaltaliaLog<TEntity>.Log;

		[Bindable(false)]
		[Browsable(false)]
		public DataRowState RowState
		{
			get
			{
				var rowState = GetRowState();
				// The first read records the baseline used by ReviseRowState to raise RowState
				// change events.
				if (lastRowState == null)
				{
					lastRowState = rowState;
				}
				return rowState;
			}
		}

		[Bindable(false)]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public TableIdentifier TableIdentifier => TableCache<TData>.Instance.Identifier;

		[Bindable(false)]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string TraceString => TypeDisplay + "[" + KeyDisplay + "]";

		#endregion Public Properties

		#region Private Methods

		/// <summary>
		/// Throws an ObjectDissposedException if the context was disposed.
		/// </summary>
		/// <remarks>
		/// Only call this for non-trivial member functions; i.e. those that do something that
		/// wouldn't make sense after disposal.
		/// </remarks>
		private void CheckContextDisposed()
		{
			if (contextDisposed)
			{
				throw ContextDisposed(DisplayName, context);
			}
		}

		/// <summary>
		/// This returns the same logical row as seen from another context, loading it and its root
		/// there if needed.
		/// </summary>
		private TEntity FastInContextCore(DataContextBase destinationContext)
		{
			// The destination context is checked first, so a bad argument fails before any state
			// is read.
			Context(destinationContext);

			// Optimization: Being in the right context anyway.
			if (destinationContext == context)
			{
				return (TEntity)this;
			}

			// If not loaded from DB we mustn't do anything.
			if (aggregateRoot == null)
			{
				throw InvalidOperation(InternalErrors.NoAggregateRoot, typeof(TEntity).GetShortTypeName());
			}

			// Find and load the remote aggregate root in the requested context.
			var remoteRoot = ReferenceEquals(this, aggregateRoot) ? null : ((IBusinessEntity)aggregateRoot).FastInContext(destinationContext);

			// Ensure I'm ready to search for my selft in other locations.
			RowManagerNeeded();

			// Search for myselft in the destination context.
			Exception searchResult = rowManager.SafeInContext<TEntity>(destinationContext, (IAggregateRoot)remoteRoot, out var remoteSelf, null);

			// If we still didn't get find myself, rethrow the last exception we encountered.
			if (searchResult != null)
			{
				throw searchResult;
			}

			// Mark the found remote entity as children of the found remote aggregate root.
			if (remoteRoot != null)
			{
				// The aggregated entity found in the other context is linked into its root's owner
				// list so navigation from the root reaches it.
				remoteRoot.LoadAggregatePath((IAggregated)remoteSelf);
			}
			return remoteSelf;
		}

		/// <summary>
		/// Checks whether the entity is read-only at this moment in time, relative to its context.
		/// </summary>
		internal bool GetIsReadOnly(bool allocateRowManager, bool shouldCheckOtherSessions)
		{
			// The field is copied to a local so that a concurrent release cannot null it between
			// the checks and the uses below.
			var context = this.context;
			// Detached entities, entities without a root and released entities are always
			// read-only.
			if (contextDisposed || aggregateRoot == null || context == null)
			{
				return true;
			}

			// Prefilter.
			if (context.IsReadOnly || PersistenceInfo<TData>.TableInfo.DatabaseInfo.IsReadOnly)
			{
				return true;
			}

			// Prevent reentrancy.
			if (inIsReadOnly)
			{
				// A reentrant call during the same check answers false, so a cycle through the
				// aggregate root does not overflow the stack.
				return false;
			}
			inIsReadOnly = true;
			try
			{
				// For aggregated entity: Read-only iff aggregate root is read-only.
				if (!ReferenceEquals(this, aggregateRoot))
				{
					// Aggregated entities share the read-only state of their root, because only
					// the root holds the lock.
					return ((IGuiEditable)aggregateRoot).IsReadOnly;
				}

				// Only me of all: Do I have changes so far. If not, do I already have a row manager? Readonly property will set line info.
				if (rowManager == null)
				{
					// Callers that must not create a row, such as revision and validation, treat
					// an entity with no row yet as writable.
					if (allocateRowManager == false)
					{
						return false;
					}
					RowManagerNeeded();
				}

				// Read-only here, readonly in target context or locked by other session, too.
				return rowManager.IsContextReadOnly(context) || (shouldCheckOtherSessions && IsLockedByOtherSession);
			}
			finally
			{
				inIsReadOnly = false;
			}
		}

		/// <summary>
		/// Executes GetDisplayKey with reentrancy protection.
		/// </summary>
		/// <returns>
		/// The user readable key, if available, otherwise the shortened key.
		/// </returns>
		private string GetKeyString()
		{
			// The raw key is returned after disposal and during reentry, because an override of
			// GetDisplayKey may read DisplayKey again.
			if (contextDisposed || inGetKeyString)
			{
				return KeyDisplay;
			}
			inGetKeyString = true;
			try
			{
				// A null or throwing GetDisplayKey falls back to the raw key, so DisplayName is
				// always available, even for logging.
				return GetDisplayKey()?.Trim() ?? KeyDisplay;
			}
			catch (Exception err)
			{
				Logger.Error(nameof(GetKeyString), err);
				return KeyDisplay;
			}
			finally
			{
				inGetKeyString = false;
			}
		}

		/// <summary>
		/// Handles a <see cref="IDataContextAware.Context">DataContext</see> notification.
		/// </summary>
		/// <param name="action">The performed action.</param>
		/// <param name="myContext">A value indicating whether the notification comes from the context that I am assigned to.</param>
		private bool HandleDataContextAction(DataContextAction action, bool myContext)
		{
			// Every context action may change which row version is current, so the cache is
			// dropped before anything else.
			cachedDataHolder = null;
			switch (action)
			{
				case DataContextAction.ChangingContextChanged:
				case DataContextAction.CommitFinal:
				{
					// These actions update state without raising GUI events directly; the refresh
					// after the commit reports the changes.
					ReviseLockInfo(action, true);
					return false;
				}
				case DataContextAction.CommitTemporary:
				{
					if (ReviseRowState())
					{
						OnPropertyChanged(new PropertyChangedEventArgs(RowStatePropName));
					}
					return false;
				}
				case DataContextAction.CommittedDataChanged:
				{
					if (!IsContextDisposed)
					{
						ReviseLockInfo(action, false);
						FireMemberChanged(null, false);
					}
					return false;
				}
				case DataContextAction.Disposed:
				{
					if (myContext)
					{
						// Log cleaner.
						ReleaseContext();
					}
					else
					{
						// Trigger validation.
						FireValidationEvent();
					}
					return false;
				}
				case DataContextAction.LockAcquired:
				{
					// Events are raised only when the lock was acquired by another context,
					// because the own context already reported its acquisition.
					ReviseLockInfo(action, !myContext);
					return false;
				}
				case DataContextAction.LockReleased:
				{
					// A detached row releases its context here instead of revising lock
					// information.
					if (!HandleDetachedState(false))
					{
						ReviseLockInfo(action, false);
					}
					return false;
				}
				case DataContextAction.PrepareCommit:
				{
					// Consider any end of pending edits as ended.
					EndEdit();

					// Validate
					var hasChanges = HasChanges;
					if (hasChanges || rowManager.IsContextLocked(context) || IsMirroredMemberChanged)
					{
						Validate(EntityValidationAction.CommittingEntity);
					}

					// Cancel the commit if we have any changes or if we are a "lock holder".
					return (hasChanges || (rowManager.IsContextLocked(context))) && !HandleDetachedState(true);
				}
				case DataContextAction.PrepareRollback:
				{
					// Cancel any pending edits.
					CancelEdit();

					// Cancel rollback of my changes if we are a "lock holder".
					return (HasChanges || rowManager.IsContextLocked(context)) && !HandleDetachedState(false);
				}
				case DataContextAction.ReleaseLocks:
				{
					return false;
				}
				case DataContextAction.Rollback:
				case DataContextAction.SavePointRollback:
				{
					if (HandleDetachedState(false))
					{
						FireWasDeleted();
					}
					else
					{
						ReviseLockInfo(action, false);
						FireMemberChanged(null, true);
					}
					FireValidationEvent();
					return false;
				}
				case DataContextAction.None:
				case DataContextAction.Refresh:
				default:
					// None and Refresh are not expected here; they fall through to the default and
					// throw.
					throw SwitchClauseDefaultError(action);
			}
		}

		/// <summary>
		/// Returns true for a detached row; unless keepInContext is set, the entity also releases
		/// its context.
		/// </summary>
		private bool HandleDetachedState(bool keepInContext)
		{
			// Ignore events on newly created objects that have been abandoned.
			if (GetRowState() == DataRowState.Detached)
			{
				if (!keepInContext)
				{
					ReleaseContext();
				}
				return true;
			}
			return false;
		}

		private ChangeLogEntry Wire(EntityKey key)
		{
			CheckContextDisposed();
			// The creation validation runs before the row exists, so it can reject the new entity
			// before anything is tracked.
			Validate(EntityValidationAction.CreatingEntity);
			return RowManager<TData>.Wire<TEntity>(this, key);
		}

		/// <summary>
		/// Refreshes the lastEditingUser variable.
		/// </summary>
		/// <returns><see langword="true"/>, if it was modified.</returns>
		private bool ReviseEditingUser(DataContextAction action)
		{
			// Omit uninitialized.
			if (lastEditingUser == null)
			{
				return false;
			}

			// On cancelling lock, return whether the canceling user was the lock owner.
			if (action == DataContextAction.CommitFinal)
			{
				// On a final commit only the current user's own lock disappears, so the remembered
				// editor is cleared only when it is that user.
				if (lastEditingUser == PermissionContext.CurrentUser.UserPrincipalNameWithHost)
				{
					lastEditingUser = null;
					return true;
				}
				return false;
			}
			// Change in editing user?
			var newEditingUser = EditingUser;
			if (lastEditingUser == newEditingUser)
			{
				return false;
			}
			lastEditingUser = newEditingUser;
			return true;
		}

		/// <summary>
		/// Should be called whenever something with the row managment has changed.
		/// </summary>
		/// <param name="action">The triggering action.</param>
		/// <param name="raiseEvents">Gets a value indicating whether events should be raised to the GUI.</param>
		/// <remarks>
		/// If any lock is changed it will care about all readonly information to be refreshed too.
		/// </remarks>
		private void ReviseLockInfo(DataContextAction action, bool raiseEvents)
		{
			if (rowManager == null || contextDisposed)
			{
				return;
			}

			// Check for change in global switches.
			var rowStateChanged = ReviseRowState();
			// All three revisions must run; combining them with short-circuit operators would
			// leave later baselines stale.
			var readOnlyChanged = ReviseReadOnly(action);
			var editingUserChanged = ReviseEditingUser(action);

			// Anything changed at all?
			if (!rowStateChanged && !readOnlyChanged && !editingUserChanged)
			{
				return;
			}

			// Able to raise events.
			if (raiseEvents)
			{
				// Create array.
				var propertyNames = new List<string>(3);
				if (rowStateChanged)
				{
					propertyNames.Add(RowStatePropName);
				}
				if (readOnlyChanged)
				{
					propertyNames.Add(IsReadOnlyPropName);
				}
				if (editingUserChanged)
				{
					propertyNames.Add(EditingUserPropName);
				}
				// Fire all at ones.
				FirePropertyChanged(false, propertyNames.ToArray());
			}

			// Find root entity's properties.
			if (readOnlyChanged | editingUserChanged && ReferenceEquals(this, aggregateRoot))
			{
				ReadOnlyChanged();
			}
		}

		/// <summary>
		/// Checks for changes in read-only state.
		/// </summary>
		/// <returns><see langword="true" /> if it has changed.</returns>
		private bool ReviseReadOnly(DataContextAction action)
		{
			// Return if our flag wasn't initialized yet.
			if (lastReadOnly == null)
			{
				return false;
			}

			// Skip on context change and final commit.
			if (action == DataContextAction.ChangingContextChanged || action == DataContextAction.CommitFinal)
			{
				return false;
			}

			// Get our actual state.
			var newReadOnly = GetIsReadOnly(false, true);

			// Unchanged?
			if (lastReadOnly == newReadOnly)
			{
				return false;
			}
			// Flip falg.
			lastReadOnly = newReadOnly;
			return true;
		}

		/// <summary>
		/// Checks for changes in row state.
		/// </summary>
		/// <returns><see langword="true" /> if it has changed.</returns>
		private bool ReviseRowState()
		{
			// Return if our flag wasn't initialized yet.
			if (lastRowState == null)
			{
				return false;
			}
			// Get our actual state.
			var newState = RowState;

			// Check for change in state.
			if (lastRowState == newState)
			{
				return false;
			}

			// Set excplicit flag.
			lastRowState = newState;
			return true;
		}

		private void RowManagerNeeded()
		{
			// Wiring replaces the row version, so the cached holder is dropped first.
			cachedDataHolder = null;
			CheckContextDisposed();
			if (rowManager == null)
			{
				// Add new row to enable row tracking.
				ChangeLogEntry.Commit(Wire(null));
			}
		}

		/// <summary>
		/// The core of just changed values. 
		/// </summary>
		private void UndoChangesCore()
		{
			// Should not be allowed to undo changes readonly session
			context.CheckWritable();
			// Resolve readonly reference.
			var origin = context.AsReadOnly.Get(this);

			IsUndoing = true;
			try
			{
				// Undo the changes where values differ.
				IList<IFieldInfo> changesToUndo = GetChangedFields().Where(field => field.SetValue(this, field.GetValue(origin), true)).ToList();
				// Notify undoing changes.
				FireMemberChanged(changesToUndo);

				// Refresh my state and (possibly) release my lock.
				rowManager.UndoChanges();
				// Release lock, if not aggregate root, or not aggregate modified by other aggregated entities.
				if (!IsAggregateModified)
				{
					rowManager.ReleaseLock(context.AsWritable);
				}
			}
			finally
			{
				// The flag is reset in a finally block so a failing undo does not leave the entity
				// in undo mode.
				IsUndoing = false;
			}
			// Notify context that changes are removed.
			context.AsWritable.ChangesUndone(this);
		}

		private static void StoreValidationErrors(ref IDictionary<string, IImmutableList<Exception>> resultList, string memberName, bool memberIsReadOnly, IImmutableList<Exception> validationErrors)
		{
			// Empty results add no entry, so a null dictionary means that validation succeeded.
			if (!validationErrors.Any())
			{
				return;
			}

			// Errors on read-only members are not the user's fault.
			if (memberIsReadOnly)
			{
				foreach (var error in validationErrors)
				{
					// This marks the errors so the validation manager does not blame the user for
					// members the user cannot edit.
					error.Data.Add(ValidationManager.IsUserGuiltlessException, true);
				}
			}
			if (resultList == null)
			{
				resultList = new Dictionary<string, IImmutableList<Exception>>();
			}
			// Add throws if a member name repeats; each member is validated at most once per call.
			resultList.Add(memberName, validationErrors);
		}

		/// <summary>
		/// Deletes all references by nullifying them directly
		/// </summary>
		protected internal virtual void DeleteReferences()
		{
			foreach (var reference in EntityInfo<TEntity, TData>.GetReferences(this))
			{
				// Remove Reference metadata, disabling change-log writing.
				reference.ClearReference();
				// Nullify reference fields if nullable exists.
				reference.DoDeletion();
			}
		}
		/// <summary>
		/// Override this to return user-readable key text; a null result falls back to the raw key.
		/// </summary>
		protected virtual string GetDisplayKey()
		{
			return null;
		}

		/// <summary>
		/// Override in base entity to initialize new entities
		/// </summary>
		[MayOmitBaseMethodCall]
		protected internal virtual void InitializeNewEntity()
		{ }

		/// <summary>
		/// Raises the <see cref="DataContextNotification" /> event.
		/// </summary>
		/// <param name="args">A <see cref="DataContextNotificationEventArgs" /> that contains the event data.</param>
		protected virtual void OnDataContextNotification(DataContextNotificationEventArgs args)
		{
			DataContextNotification?.Invoke(this, args);
		}
		#endregion Protected Methods

		#region Public Methods

		/// <summary>
		/// Acquires the lock and throws on failure.
		/// </summary>
		public void AcquireLock()
		{
			InternalAcquireLock(true);
		}

		/// <summary>
		/// Tries to acquire the lock as long as the callback asks for another attempt.
		/// </summary>
		public bool TryAcquireLock(Func<BusinessEntity<TEntity, TData>, bool> callback)
		{
			if (callback == null)
			{
				throw new ArgumentNullException(nameof(callback));
			}
			do
			{
				if (InternalAcquireLock(false))
				{
					return true;
				}
			}
			while (callback(this));
			return false;
		}

		/// <summary>
		/// Tries to acquire the lock with the given number of attempts, waiting between them.
		/// </summary>
		public bool TryAcquireLock(int tryCount = 1, TimeSpan? delay = null, bool throwOnError = false)
		{
			if (tryCount > 1 && TryAcquireLock(entity =>
			{
				// The counter counts down across calls; the callback stops retrying when one
				// attempt is left, and that last attempt runs below with the caller's throw
				// setting. For example, 3 tries with the default delay make up to two silent
				// attempts one second apart, then one final attempt.
				if (--tryCount <= 1)
				{
					return false;
				}
				Thread.Sleep(delay ?? TimeSpan.FromSeconds(1));
				return true;
			}))
			{
				return true;
			}
			return InternalAcquireLock(throwOnError);
		}

		public bool InternalAcquireLock(bool throwOnError)
		{
			CheckContextDisposed();
			// Read-only contexts never write, so they report success without locking.
			if (context.IsReadOnly)
			{
				return true;
			}
			RowManagerNeeded();

			// New entities need no lock.
			if (GetRowState() == DataRowState.Added)
			{
				return true;
			}
			var result = InternalBeginEdit(throwOnError, out var changeLogEntry);
			// The revision runs only when the change log entry actually commits, so repeated calls
			// raise no events.
			if (result && ChangeLogEntry.Commit(changeLogEntry))
			{
				ReviseLockInfo(DataContextAction.LockAcquired, true);
			}
			return result;
		}

		/// <summary>
		/// Sets the given members to null and notifies about the changed ones.
		/// </summary>
		public void ClearMembers(params DataMemberInfoBase<TData>[] members)
		{
			// Only members whose value actually changed to null are reported.
			FireMemberChanged(ArgumentList(members, nameof(members)).Where(memberInfo => ((IFieldInfo)memberInfo).SetValue(this, null, true)).ToList());
		}

		/// <summary>
		/// Deletes the entity depending on its row state.
		/// </summary>
		public void Delete()
		{
			switch (GetRowState())
			{
				case DataRowState.Deleted:
				{
					// Already deleted.
					return;
				}
				case DataRowState.Detached:
				{
					// Deleting a detached row only releases its context.
					HandleDetachedState(false);
					break;
				}
				default:
				{
					var writableContext = Context.AsWritable;
					try
					{
						ISupportUpdate supportUpdate = this;
						// Checks and locking run before the transaction so a refusal throws before
						// any row changes.
						supportUpdate.CheckForDeletion();
						writableContext.ExecuteTransacted(() => supportUpdate.DoDeletion());
					}
					catch (ConstraintException err)
					{
						// Constraint errors without an inner cause get a message naming the
						// entity; others are rethrown unchanged.
						if (err.InnerException == null)
						{
							throw err.WrapWithMessage(InternalErrors.CannotDelete, DisplayName, err.Message);
						}
						throw;
					}
					catch (DeletedRowInaccessibleException)
					{
						// The row may have been deleted or detached concurrently; those states
						// count as success.
						switch (GetRowState())
						{
							case DataRowState.Deleted:
								return;
							case DataRowState.Detached:
								HandleDetachedState(false);
								break;
							default:
								throw;
						}
					}
					break;
				}
			}
			FireValidationEvent();
		}

		/// <summary>
		/// Gets all fields whose values differ from the neutral context.
		/// </summary>
		public IEnumerable<IFieldInfo> GetChangedFields()
		{
			CheckContextDisposed();
			// Only locked, modified rows can differ from the neutral context; in every other state
			// the result is empty.
			if (!IsContextLocked || RowState != DataRowState.Modified)
			{
				return Enumerable.Empty<IFieldInfo>();
			}
			var readonlyDataHolder = rowManager[DataContext.Neutral];
			var myDataHolder = DataHolder;
			// The list is built at once, so later edits do not change the returned result.
			return PersistenceInfo<TData>.DataMembers.Where(info => !info.EqualsValue(myDataHolder, readonlyDataHolder, false)).OfType<IFieldInfo>().ToList();
		}

		/// <summary>
		/// Loads all aggregated entities below this entity.
		/// </summary>
		/// <returns>All loaded entities, including this one.</returns>
		public IEnumerable<IBusinessEntity> LoadAggregateSubtree()
		{
			var loadedEntities = new HashSet<IBusinessEntity>();
			((IBusinessEntity)this).LoadAggregateSubtree(loadedEntities);
			return loadedEntities;
		}

		public static EntityKey ParseEntityKey(string compoundKey)
		{
			if (compoundKey.IsNullOrWhiteSpace())
			{
				return null;
			}
			// A compound key is given as parts separated by a vertical bar, in primary key order,
			// and is resolved for the current tenant.
			var splitIt = compoundKey.Split("|");

			return PersistenceInfo<TData>.PrimaryKey.CreateKey(splitIt, TenantManager.CurrentTenantInfo);
		}

		/// <summary>
		/// Impelments <see cref="IGuiEditable.ReadOnlyChanged"/>.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void ReadOnlyChanged()
		{
			// Check for recursion.
			if (inReadOnlyChanged || contextDisposed || rowManager == null)
			{
				return;
			}

			try
			{
				// Remember flag.
				inReadOnlyChanged = true;

				// For aggregated entitiesinformation of aggregate root is revelevant too (Merge conflicts).
				if (!ReferenceEquals(this, aggregateRoot))
				{
					// Aggregated entities revise their own flags, because their read-only state
					// follows the root's.
					ReviseLockInfo(DataContextAction.None, true);
				}

				// For aggregate roots nested references and collections are relevant too.
				foreach (var itemInfo in EntityInfo<TEntity, TData>.GetReferences(this))
				{
					itemInfo.ReadOnlyChanged();
				}
			}
			finally
			{
				// Restore flag.
				inReadOnlyChanged = false;
			}
		}

		/// <summary>
		/// Throws away the information loaded so far and reloads it from the database.
		/// </summary>
		public void Refresh()
		{
			// Precondition: My context must not be disposed.
			CheckContextDisposed();
			// Refresh aggregate root instead if I am an aggregated entity.
			if (!ReferenceEquals(this, aggregateRoot))
			{
				// ReSharper disable once PossibleNullReferenceException
				((IDataContextAware)aggregateRoot).Refresh();
				return;
			}

			// Only unchanged or modified entities can be refreshed.
			if (rowManager?.RowState == DataRowState.Unchanged || rowManager?.RowState == DataRowState.Modified)
			{
				// Fill from cache if this was setup and pass validation just after setting up.
				if (PersistenceInfo<TData>.IsSetup)
				{
					// Setup tables are refreshed from the table cache instead of a database query.
					TableCache<TData>.Instance.Cache.Refresh();
				}
				else
				{
					RefreshQuery.Execute((IContextAwareController)rowManager);
				}
				// Revise readonly properties.
				ReviseLockInfo(DataContextAction.Refresh, true);
			}
		}

		/// <summary>
		/// Execute data validation methods and collect potential error messages.
		/// </summary>
		/// <param name="action">Tells the framework, which action to validate for.</param>
		/// <param name="errors">A <see cref="IDictionary&lt;TKey,TValue&gt;" /> Containing the members name and the equivalent exception.</param>
		/// <returns>
		/// <see langword="true" /> iff validation succeeded, or
		/// validation was disabled.
		/// </returns>
		/// <remarks>
		/// A validation error dictionary is created on every call. Therefore call only once, if you need to know whether anything
		/// went wrong and the associated messages.
		/// </remarks>
		internal sealed override bool TryValidate(EntityValidationAction action, bool shouldValidateGuiReadOnlyProperties, [MaybeNullWhen(true)][NotNullWhen(false)] out IDictionary<string, IImmutableList<Exception>> errors)
		{
			errors = null;

			// No validation if read-only.
			if (inTryValidate || GetIsReadOnly(false, false))
			{
				return true;
			}

			// Prevent reentrancy.
			inTryValidate = true;
			try
			{
				// Cache own reference.
				var self = (TEntity)this;

				// Validate members.
				IImmutableList<Exception> validationResult;
				if (action == EntityValidationAction.CommittingEntity)
				{
					// Consider any property that can be read-only in GUI as read-only here.  This additional validation step is only performed on commit, i.e. a write action.
					IEnumerable<IMemberInfo> readOnlyProperties = Array.Empty<IMemberInfo>();
					if (!shouldValidateGuiReadOnlyProperties)
					{
						// Properties the GUI shows as read-only are still validated, but their
						// errors are marked as not the user's fault.
						readOnlyProperties = FrameworkConfig.GetReadOnlyProperties?.Invoke(this) ?? readOnlyProperties;
					}

					// Validate generic data members.
					foreach (var memberInfo in PersistenceInfo<TData>.DataMembers)
					{
						// Use different error handling for read-only members/Gui members.
						if (!memberInfo.IsReadOnly)
						{
							validationResult = memberInfo.TryValidate(DataHolder, self, PropertyValidationActions.CommittingEntity);
							StoreValidationErrors(ref errors, memberInfo.MemberName, readOnlyProperties.Contains(memberInfo), validationResult);
						}
					}

					// Validate entity dependant members.
					foreach (var memberInfo in EntityInfo<TEntity, TData>.EntityPropertyInfos)
					{
						// Use different error handling for read-only members/Gui members.
						var isReadOnly = memberInfo.IsReadOnly || readOnlyProperties.Contains(memberInfo);
						if (!isReadOnly || shouldValidateGuiReadOnlyProperties)
						{
							validationResult = memberInfo.TryValidate(self);
							StoreValidationErrors(ref errors, memberInfo.MemberName, isReadOnly, validationResult);
						}
					}
				}

				// Validate all optional sources with appropriate action.
				validationResult = ValidationManager.TryValidate(self, action);

				// Add all errors with empty member info.
				if (validationResult.Any())
				{
					// Errors that belong to the entity rather than to a member are stored under an
					// empty member name.
					StoreValidationErrors(ref errors, string.Empty, false, validationResult);
				}

				// Return whether no attribute and method of opt. m. provider raised exceptions or zero ones were raised at all.
				return errors == null;
			}
			catch (Exception e) when (!e.IsFatal())
			{
				// A non-fatal exception during validation becomes an error for the whole entity
				// instead of escaping the call.
				StoreValidationErrors(ref errors, string.Empty, true, ImmutableList.Create(e));
				return errors == null;
			}
			finally
			{
				// Always restore flag.
				inTryValidate = false;
			}
		}

		/// <summary>
		/// Execute data validation methods and collect potential error messages of all members of the aggregate.
		/// </summary>
		/// <param name="action">Tells the framework, which action to validate for.</param>
		/// <param name="errors">A <see cref="IDictionary&lt;TKey,TValue&gt;" /> Containing the business entity and the equivlant subsequent dictionary.
		/// The subsequent dictionary contains the members name and the equivalent exception. </param>
		/// <returns>
		/// <see langword="true" /> iff validation succeeded, or
		/// validation was disabled.
		/// </returns>
		/// <remarks>
		/// A validation error dictionary is created on every call. Therefore call only once, if you need to know whether anything
		/// went wrong and the associated messages.
		/// </remarks>
		internal sealed override bool TryValidateAggregate(EntityValidationAction action, bool shouldValidateReadOnlyProperties, [MaybeNullWhen(true)][NotNullWhen(false)] out IDictionary<IBusinessEntity, IDictionary<string, IImmutableList<Exception>>> errors)
		{
			errors = null;
			// Only full data contexts can enumerate their entities; any other context counts as
			// valid.
			if (!(Context is DataContext dataContext))
			{
				return true;
			}

			// Iterate all known entities.
			foreach (var entity in dataContext.OfType<BusinessEntityBase>().Where(entity => entity.AggregateRoot == AggregateRoot))
			{
				if (!entity.TryValidate(action, shouldValidateReadOnlyProperties, out var entityErrors))
				{
					if (errors == null)
					{
						errors = new Dictionary<IBusinessEntity, IDictionary<string, IImmutableList<Exception>>>();
					}
					errors.Add((IBusinessEntity)entity, entityErrors);
				}
			}
			return errors == null;
		}

		public void UndoChanges()
		{
			switch (RowState)
			{
				case DataRowState.Unchanged:
				case DataRowState.Detached:
					return;
				case DataRowState.Added:
				{
					// Just delete.
					context.AsWritable.ExecuteTransacted(Delete);
					return;
				}
				case DataRowState.Deleted:
				{
					context.AsWritable.ExecuteTransacted(RowManager.DoUnDelete);
					return;
				}
				case DataRowState.Modified:
				{
					context.AsWritable.ExecuteTransacted(UndoChangesCore);
					break;
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void SetSpecialFields()
		{
			// This runs begin and end edit to apply special fields; the modified check is skipped
			// so they are written even if nothing else changed.
			InternalBeginEdit(true, out var changeLogEntry);
			ChangeLogEntry.Commit(changeLogEntry);
			InternalEndEdit(true);
		}

		#endregion
		#region Private Methods

		private bool InternalEquals(IRowManagerControlled entity)
		{
			// Two entities are equal when they share one row manager, meaning the same row;
			// unwired entities never equal each other.
			return entity != null && ReferenceEquals(rowManager, entity.Controller);
		}
		#region Object
		public sealed override bool Equals(object obj)
		{
			return InternalEquals(obj as IRowManagerControlled);
		}
		public sealed override int GetHashCode()
		{
			// Unwired entities all hash to zero; wiring assigns the row manager once, so this hash
			// changes at most once.
			return rowManager?.GetHashCode() ?? 0;
		}
		#endregion
		#endregion Private Methods

		#region Operators

		public static bool operator ==(BusinessEntity<TEntity, TData> left, IBusinessEntity right)
		{
			// The cast throws for an IBusinessEntity that is not controlled by a row manager.
			return left is null ? right == null : left.InternalEquals((IRowManagerControlled)right);
		}

		public static bool operator !=(BusinessEntity<TEntity, TData> left, IBusinessEntity right)
		{
			return left is null ? right != null : !left.InternalEquals((IRowManagerControlled)right);
		}

		#endregion Operators

		#region Explicit Interface Implementation Of IRowManagerControlled
		IRowManager IRowManagerControlled.Controller => rowManager;
		#endregion Explicit Interface Implementation Of IRowManagerControlled

		#region Explicit Interface Implementation Of IDataContextAware

		DataContextBase IDataContextAware.Context => context;

		Type IDataContextAware.EntityType => typeof(TEntity);

		bool IDataContextAware.OnDataContextNotification(DataContextAction action, DataContext changingContext)
		{
			cachedDataHolder = null;

			// All notifications are irrelevant if I am already released.
			if (contextDisposed)
			{
				return false;
			}
			var myContext = context as DataContext;
			if (myContext != null)
			{
				// Subscribers receive the context that caused the notification, or the own context
				// when none was passed.
				OnDataContextNotification(new DataContextNotificationEventArgs(changingContext ?? myContext, action));
			}
			if (action != DataContextAction.CommittedDataChanged)
			{
				// Notify row manager and aggregate root.
				(rowManager as IContextAwareController)?.OnDataContextNotification(this, action);
				(aggregateRoot as IContextAwareController)?.OnDataContextNotification(this, action);
			}
			// The action counts as local when the context that caused it is this entity's own
			// context.
			return HandleDataContextAction(action, changingContext == myContext);
		}

		#endregion Explicit Interface Implementation Of IDataContextAware
		#region Explicit Interface Implementation Of IGuiEditable

		void IGuiEditable.SetReference(IGuiEditable entity, string bindingName)
		{
			((IBusinessEntity)this).SetReference((IBusinessEntity)entity, bindingName); // See below.
		}

		#endregion Explicit Interface Implementation Of IGuiEditable

		#region Explicit Interface Implementation Of ISupportUpdate

		UpdateOrder ISupportUpdate.GetUpdateOrder(IBusinessEntity entity)
		{
			UpdateOrder myResult;
			foreach (var reference in EntityInfo<TEntity, TData>.GetReferences(this))
			{
				// Honor nested.
				if ((myResult = reference.GetUpdateOrder(entity)) != UpdateOrder.None)
				{
					return myResult;
				}
			}
			return UpdateOrder.None;
		}

		void ISupportUpdate.CheckForDeletion()
		{
			// Prevalidation.
			Validate(EntityValidationAction.DeletingEntity);

			// Rows of the master context must be locked before deletion so no other session edits
			// them while they are removed.
			AcquireLock(); // Ensure lock is acquired on delete for the master context's rows.

			// Check references
			foreach (var reference in EntityInfo<TEntity, TData>.GetReferences(this))
			{
				reference.CheckForDeletion();
			}
		}

		void ISupportUpdate.DoDeletion()
		{
			// Explicity delete my row if row manager was allocated. Skip otherwise, because row manager will do this on commit.
			if (rowManager != null)
			{
				rowManager.DoDelete<TEntity>(this);
			}
			else if (context != null)
			{
				// I must at least remove myself from context to grant expected read results within other entities.
				context.Remove(this);
			}
			// Should also fire internal event, if no link selection or anything else cared for data changes before.
			if (!lastRowState.HasValue)
			{
				FireDataChanged(false);
			}
		}

		UpdateObject ISupportUpdate.CreateUpdateObject()
		{
			return rowManager?.GetUpdateObject<TEntity>(this);
		}
		#endregion Explicit Interface Implementation Of ISupportUpdate

		#region Explicit Interface Implementation Of IBusinessEntity
		/// <summary>
		/// Read-only access is served from the tenant's read-only context.
		/// </summary>
		IBusinessEntity IBusinessEntity.AsReadOnly => (IBusinessEntity)FastInContextCore(Context.TenantInfo.ReadOnlyContext);

		TData IBusinessEntity<TData>.DataHolder => DataHolder;

		bool IBusinessEntity.HasUnlimitedLocks => PersistenceInfo<TData>.HasUnlimitedLocks;

		bool IBusinessEntity.HasNoLocks => PersistenceInfo<TData>.HasNoLocks;

		void IBusinessEntity.AcceptChanges()
		{
			rowManager.AcceptChanges<TEntity>(this);
			cachedDataHolder = null;
		}

		void IBusinessEntity.Deleted()
		{
			FireWasDeleted();
			ReleaseContext();
		}

		void IBusinessEntity.RemoveFromCache()
		{
			RowManager.RemoveFromCache();
		}

		void IBusinessEntity.EnsureCacheConsistency()
		{
			// Skip if the context is already disposed.
			if (IsContextDisposed)
			{
				return;
			}
			// Skip refreshing, if data was set up.
			if (PersistenceInfo<TData>.IsSetup)
			{
				return;
			}
			// Delegate call.
			if (!ReferenceEquals(this, aggregateRoot))
			{
				((IBusinessEntity)aggregateRoot).EnsureCacheConsistency();
				return;
			}
			if (!rowManager.IsCacheConsistent)
			{
				Refresh();
			}
		}

		IBusinessEntity IBusinessEntity.FastInContext(DataContextBase destinationContext)
		{
			return (IBusinessEntity)FastInContextCore(destinationContext);
		}

		LockInfo IBusinessEntity.LockInfo
		{
			get
			{
				// Only root may know about locks.
				if (!ReferenceEquals(this, aggregateRoot))
				{
					return ((IBusinessEntity)aggregateRoot).LockInfo;
				}

				// Initialize needed fields if necessary.
				if (rowManager == null)
				{
					RowManagerNeeded();
				}

				return rowManager.GetLockInfoCore();
			}
		}

		RowManager<TData> IBusinessEntity<TData>.RowManager => rowManager;

		void IBusinessEntity<TData>.Initialize(RowManager<TData> initRowManager, DataContextBase initContext, IAggregateRoot initRoot)
		{
			// The exchange replaces the context atomically; the old context forgets this entity
			// only when the context actually changed.
			var oldContext = Interlocked.Exchange(ref context, initContext);
			// Remove from old if context changed.
			if (oldContext != initContext && oldContext != null)
			{
				oldContext.Remove(this);
			}

			// Initialize aggregate root if not done already.
			if (aggregateRoot == null && initRoot == null)
			{
				throw InvalidOperation(InternalErrors.NoAggregateRoot, typeof(TEntity).GetShortTypeName());
			}
			// The root is assigned once; a different root later throws, so an entity never moves
			// between aggregates.
			if (aggregateRoot == null)
			{
				aggregateRoot = initRoot;
			}
			else if (initRoot != null && !ReferenceEquals(aggregateRoot, initRoot))
			{
				throw InvalidOperation(InternalErrors.DuplicateAggregateRoot, typeof(TEntity).GetShortTypeName(), aggregateRoot.GetType().GetShortTypeName(), initRoot.GetType().GetShortTypeName());
			}
			rowManager = initRowManager;
		}

		/// <summary>
		/// Loads an aggregate path to an aggregated entity.
		/// </summary>
		bool IBusinessEntity.LoadAggregatePath(IAggregated aggregatedEntity)
		{
			Entity(aggregatedEntity);

			var target = EntityInfo<TEntity, TData>.FindAggregateNode(aggregatedEntity.GetType());
			// False means this root type has no aggregate path to the given entity type.
			if (target == null)
			{
				return false;
			}

			target.LoadOwnerList(this, (IBusinessEntity)aggregatedEntity);
			return true;
		}

		/// <summary>
		/// Executes LoadAggregatePath on all children.
		/// </summary>
		void IBusinessEntity.LoadAggregateSubtree(HashSet<IBusinessEntity> loadedEntities)
		{
			// Initialize set of loaded entities. (Avoids invinite recursion in circular references)
			if (loadedEntities == null)
			{
				loadedEntities = new HashSet<IBusinessEntity>();
			}
			loadedEntities.Add(this);

			var referencesToChildren = new List<IBusinessEntity>();

			// Only aggregate members, collection references before single references.
			foreach (var reference in EntityInfo<TEntity, TData>.ReferenceInfos
				.Where(info => info.IsAggregateMember)
				.OrderBy(info => info.IsSingle))
			{
				// Nothing to do on orphan references.
				var stuffReferenced = reference.GetList(this);
				if (stuffReferenced == null)
				{
					continue;
				}

				// Add descendants.
				foreach (var curRootLessDescendant in stuffReferenced.OfType<IBusinessEntity>())
				{
					// Add returns false for entities already visited, so cycles are walked only
					// once.
					if (loadedEntities.Add(curRootLessDescendant))
					{
						referencesToChildren.Add(curRootLessDescendant);
					}
				}
			}
			// Load all descendants
			referencesToChildren.ForEach(entity => entity.LoadAggregateSubtree(loadedEntities));
		}

		/// <summary>
		/// Fires the primary key changed event.
		/// </summary>
		void IBusinessEntity.PrimaryKeyChanged()
		{
			FirePropertyChanged("Key", false);
		}

		void IBusinessEntity.RunTriggers()
		{
			// Ignore on detached contexts and on illegal context states.
			if (IsContextDisposed || context.State != DataContextState.InCommit)
			{
				return;
			}

			TriggerManager<TEntity>.RunTriggers((TEntity)this);
		}

		void IBusinessEntity.SetReference(IBusinessEntity entity, string bindingName)
		{
			// Assert passes for null.
			if (bindingName.IsNullOrEmpty() || !bindingName.EndsWith("Binding", StringComparison.Ordinal))
			{
				throw MissingMember<TEntity>(bindingName);
			}

			// Part before "Binding".
			var propName = bindingName.Substring(0, bindingName.Length - "Binding".Length);

			// Find reference target by name.
			var reference = EntityInfo<TEntity, TData>.GetReferences(this).FirstOrDefault(x => x.MemberName == propName);
			if (reference == null)
			{
				throw MissingMember<TEntity>(propName);
			}
			reference.SetReference(entity);
		}

		void IBusinessEntity.NeedValidation()
		{
			// Acquire lokc to ensure validation works.
			AcquireLock();
			FireValidationEvent(true);
			FireMemberChanged(null, true);
		}

		/// <summary>
		/// Calculates whether I have modifications involed or not.
		/// </summary>
		/// <param name="alreadyCheckedEntities">The entities already checked for modifications - to circumvent circular reference problems.</param>
		/// <returns><see langword="true"/> iff there are modifications in myself or subentities.</returns>
		bool IBusinessEntity.WasModifiedInternal(HashSet<IBusinessEntity> alreadyCheckedEntities)
		{
			// Circular reference problem
			Argument(alreadyCheckedEntities, nameof(alreadyCheckedEntities));
			// An entity already visited counts as unmodified, which ends cycles.
			if (!alreadyCheckedEntities.Add(this))
			{
				return false;
			}

			// Do the check.
			if (HasChanges)
			{
				return true;
			}

			foreach (var reference in EntityInfo<TEntity, TData>.GetReferences(this))
			{
				// Check changes on single aggregate members.
				if (reference.IsAggregateMember && reference.WasModified(alreadyCheckedEntities))
				{
					return true;
				}
			}
			return false;
		}

		#endregion Explicit Interface Implementation Of IBusinessEntity
		#region Internal Methods

		internal bool IsChanging(IMemberInfo memberInfo)
		{
			return (context as DataContext)?.IsChanging(this, memberInfo) ?? false;
		}

		/// <summary>
		/// Acquire lock, either in this or in the aggregate root context.
		/// </summary>
		/// <returns>
		/// <see langword="true" /> if sucessful, <see langword="false" /> otherwise.
		/// </returns>
		internal bool DoAcquireLock(bool throwOnError, out bool justLocked)
		{
			// Reading the key forces a row to exist before locking.
			Key(Key);
			if (aggregateRoot == null)
			{
				throw InvalidOperation(InternalErrors.NoAggregateRoot, TraceString);
			}
			if (!ReferenceEquals(this, aggregateRoot))
			{
				justLocked = false;
				return ((IDataContextAware)aggregateRoot).InternalAcquireLock(throwOnError);
			}

			justLocked = true;
			// Only roots take locks; justLocked tells the caller that this call locked the root
			// itself.
			return context.AcquireLock(aggregateRoot, throwOnError);
		}

		internal sealed override void FireMemberChanged(IEnumerable<IMemberInfo> memberInfos)
		{
			if (contextDisposed || context == null)
			{
				return;
			}

			// Executie later if locked.
			if (context.IsLocked)
			{
				context.QueueAction(() => base.FireMemberChanged(memberInfos));
			}
			else
			{
				base.FireMemberChanged(memberInfos);
			}
		}

		internal sealed override void FireMemberChanged(IMemberInfo memberInfo, bool validate)
		{
			if (contextDisposed || context == null)
			{
				return;
			}

			// Executie later if locked.
			if (context.IsLocked)
			{
				context.QueueAction(() => base.FireMemberChanged(memberInfo, validate));
			}
			else
			{
				base.FireMemberChanged(memberInfo, validate);
			}
		}

		protected internal sealed override void FirePropertyChanged(bool validate, params string[] propertyNames)
		{
			if (contextDisposed || context == null)
			{
				return;
			}

			// Executie later if locked.
			if (context?.IsLocked ?? false)
			{
				context?.QueueAction(() => base.FirePropertyChanged(validate, propertyNames));
			}
			else
			{
				base.FirePropertyChanged(validate, propertyNames);
			}
		}

		/// <summary>
		/// Impelments TriggerValidation without recursion protection and publishes a validation event.
		/// </summary>
		/// <param name="forceValidation">Indicates whether the validation should be applied, regardless of the changestate of the entity.</param>
		internal sealed override void FireValidationEvent(bool forceValidation = false)
		{
			base.FireValidationEvent(forceValidation);

			// Localization tables publish their own message type so the validation display can
			// tell them apart.
			if (PersistenceInfo<TData>.IsLocalizationTable)
			{
				EventAggregator.Instance.GetEvent<ValidationEvent>().Publish(new LocalizerValidationMessageFactory(this));
			}
			else
			{
				EventAggregator.Instance.GetEvent<ValidationEvent>().Publish(new EntityValidationMessageFactory(this));
			}
		}

		internal sealed override DataRowState GetRowState()
		{
			return rowManager != null && !contextDisposed ? rowManager.RowState : DataRowState.Detached;
		}

		/// <returns><see langword="true" /> if the value was really changed.</returns>
		internal bool InternalSetValue<TField, TProperty>(DataMemberInfo<TData, TField, TProperty> memberInfo, TProperty value)
		{
			CheckContextDisposed();
			// During a rollback, set calls from restoring values are ignored so they do not start
			// new edits.
			if (context is DataContext dataContext && dataContext.Changes.IsRollingBack)
			{
				return false;
			}

			BeginEdit();
			if (memberInfo.SetEntityProperty((TEntity)this, value, false, false))
			{
				// RowState changed is guaranteed by the preceding call.
				if (ReviseRowState())
				{
					OnPropertyChanged(new PropertyChangedEventArgs(RowStatePropName));
				}
				return true;
			}
			return false;
		}

		/// <returns><see langword="true" /> if the value was really changed.</returns>
		internal bool InternalSetValue<TProperty>(EntityMemberInfo<TEntity, TData, TProperty> memberInfo, TProperty value)
		{
			CheckContextDisposed();

			// Not changed.
			if (EqualityComparer<TProperty>.Default.Equals(value, memberInfo.GetEntityProperty((TEntity)this)))
			{
				return false;
			}

			BeginEdit();
			if (memberInfo.SetEntityProperty((TEntity)this, value))
			{
				// RowState changed is guaranteed by the preceding call.
				if (ReviseRowState())
				{
					OnPropertyChanged(new PropertyChangedEventArgs(RowStatePropName));
				}
				return true;
			}
			return false;
		}

		internal sealed override void NotifyEntityProps(IMemberInfo memberInfo)
		{
			EntityInfo<TEntity, TData>.NotifyEntityProps((TEntity)this, memberInfo, null);
		}

		internal sealed override void NotifyReferences(IMemberInfo memberInfo)
		{
			// Value originaly nulled?
			if (memberInfo == null && rowManager != null)
			{
				// Recalculate primary key.
				rowManager.RecalculateKey();
			}
			foreach (var memberInfo2 in EntityInfo<TEntity, TData>.GetReferences(this))
			{
				memberInfo2.OnMemberChanged(memberInfo);
			}
		}

		internal sealed override void NotifyReferences(IEnumerable<IMemberInfo> memberInfos)
		{
			foreach (var memberInfo in memberInfos)
			{
				foreach (var memberInfo2 in EntityInfo<TEntity, TData>.GetReferences(this))
				{
					memberInfo2.OnMemberChanged(memberInfo);
				}
			}
		}

		internal void ReleaseContext()
		{
			// Optimization + stack overflow problem.
			if (contextDisposed)
			{
				return;
			}

			// Symmetric to RowManager.Wire
			foreach (var info in EntityInfo<TEntity, TData>.GetReferences(this))
			{
				info.ReleaseContext();
			}

			// Make release reentrancy-safe.
			contextDisposed = true;
			Interlocked.Exchange(ref context, null)
			// Unregister my "instance handler".
				?.Remove(this);
		}

		/// <summary>
		///   Checks for active edit and begins the changes log and event management if no edit is active.
		/// </summary>
		/// <param name="throwOnError">Whether validation errors shall cause an exception or not.</param>
		/// <param name="changeLogEntry">The change log entry of the edit.</param>
		/// <returns>
		///   <see langword="true" /> if an active edit exists or could be acquired.
		/// </returns>
		internal sealed override bool InternalBeginEdit(bool throwOnError, out ChangeLogEntry changeLogEntry)
		{
			// Prevalidation.
			Validate(EntityValidationAction.EditingEntity);

			if (rowManager != null)
			{
				// The row manager decides whether a lock is needed and can be taken; a missing row
				// is wired instead.
				return rowManager.BeginEdit<TEntity>(this, throwOnError, out changeLogEntry);
			}
			changeLogEntry = Wire(null);
			return true;
		}

		public sealed override void CancelEdit()
		{
			if (rowManager != null && context != null && !context.IsDisposed)
			{
				rowManager.CancelEdit<TEntity>(this);
			}

			// Clear cached copy of the version assigned to the data context.
			cachedDataHolder = null;
		}

		public sealed override void EndEdit()
		{
			InternalEndEdit(false);
		}

		/// <summary>
		/// Impelments end-edit without a validation check.
		/// </summary>
		/// <param name="skipModifiedCheck">Gets whether the test for modifications shall be bypassed.</param>
		private void InternalEndEdit(bool skipModifiedCheck)
		{
			// Only my row knows what changes I had made.
			if (rowManager != null && context != null && !context.IsDisposed)
			{
				rowManager.EndEdit<TEntity>(this, skipModifiedCheck);
			}

			// Clear cached copy of the version assigned to the data context.
			cachedDataHolder = null;
		}

		#endregion

		#region IGuiEditable Members

		/// <summary>
		/// Adds all members that are read-only according to the current context and data state to the passed collection.
		/// </summary>
		/// <param name="properties">An empty collection of <see cref="IMemberInfo"/> instances.</param>
		void IGuiEditable.AddReadOnlyProperties(ICollection<IMemberInfo> properties)
		{
			// Add overridden behavior first.
			AddReadOnlyProperties(properties);

			// Add all entity specific member that ask for read-only in GUI.
			properties.Add(AllMembers.OfType<IMemberInfo<TEntity>>().Where(memberInfo => memberInfo.IsReadOnlyInGui((TEntity)this)));

			// Anonymized entities expose their anonymized members as read-only.
			if (PersistenceInfo<TData>.IsAnonymized(DataHolder))
			{
				// Anonymized rows make their anonymized members read-only.
				properties.Add(AllMembers.OfType<IAnonymizedMemberInfo>());
			}
		}

		/// <summary>
		/// Adds further read-only members according to the current context and data state to the passed collection.
		/// </summary>
		/// <param name="properties">The collection of <see cref="IMemberInfo"/> instances.</param>
		[MayOmitBaseMethodCall]
		protected virtual void AddReadOnlyProperties(ICollection<IMemberInfo> properties)
		{
			// All deriving classes need not to implement any more behavior.
		}

		IEnumerable<IMemberInfo> IGuiEditable.GetAllMembers()
		{
			return AllMembers;
		}

		/// <summary>
		/// Gets a collection of all members.
		/// </summary>
		public static IEnumerable<IMemberInfo> AllMembers => EntityInfo<TEntity, TData>.AllMembers;

		/// <summary>
		/// Registers a <see cref="IGuiEditableList"/> to listen for this instance being deleted.
		/// </summary>
		void IGuiEditable.AddWasDeletedListener(IGuiEditableList list)
		{
			// The listener set is created on first registration; it holds listeners weakly.
			LazyInitializer.EnsureInitialized(ref wasDeletedListeners).Add(Argument(list, nameof(list)));
		}

		/// <summary>
		/// Unregisters a <see cref="IGuiEditableList"/> that has listened for this instance being deleted.
		/// </summary>
		void IGuiEditable.RemoveWasDeletedListener(IGuiEditableList list)
		{
			Argument(list, nameof(list));
			wasDeletedListeners?.Remove(list);
		}

		internal void FireWasDeleted()
		{
			if (wasDeletedListeners.IsNullOrEmpty())
			{
				return;
			}
			// The listener check runs first; rows in other states, such as modified, do not notify
			// deletion.
			var rowState = rowManager.RowState;

			// Only pass events for detached, unchanged or deleted rows.
			if (rowState == DataRowState.Detached || rowState == DataRowState.Unchanged || rowState == DataRowState.Deleted)
			{
				// A copy is iterated because handlers may unregister themselves.
				foreach (var curList in wasDeletedListeners.ToList())
				{
					curList.HandleItemDeleted(this);
				}
			}
		}

		#endregion IGuiEditable Members

		bool IEquatable<TEntity>.Equals(TEntity other)
		{
			var structCompliant = other as IRowManagerControlled;
			// This matches Equals(object): same row manager, same row.
			return structCompliant != null && ReferenceEquals(rowManager, structCompliant.Controller);
		}
	}
}
