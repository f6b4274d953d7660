using Jaltalia.ComponentModel;
using Jaltalia.PersistenceFramework.Internal;
using System;
using System.ComponentModel;

namespace Jaltalia.PersistenceFramework
{	public interface IDataContextAware : IKeyedItem<EntityKey>
	{	//	This interface has no members derived from IMarkedInternal to prevent from Castle.DynamicProxy NullReferenceException

		/// <summary>Returns a reference to the data context in which the current entity has been defined.</summary>
		/// <remarks>Currently, all entities belonging to a list of entities (derived from <see cref="IBusinessEntityList"/>) need to be defined within the same data context.
		/// So, the property can be used to determine the data context of one entity to be applied in the whole list of entities.</remarks>
		DataContextBase Context { get; }

		/// <summary>Returns the type of the entity.</summary>
		Type EntityType { get; }

		/// <summary>Returns <strong>true</strong> if the the entity has any changes that have to be committed; otherwise <strong>false</strong>.</summary>
		bool HasChanges { get; }

		/// <summary>Returns wether the data context the current entity has been defined in is disposed.</summary>
		/// <remarks>For an entity, this property is only <strong>true</strong>, when the entity has
		/// 	<list type="number">
		/// 		<item>
		/// 			<description>been read from a database,</description>
		/// 		</item>
		/// 		<item>
		/// 			<description>the data context has been disposed and</description>
		/// 		</item>
		/// 		<item>
		/// 			<description>has not visually been synchronized at least once by <see cref="DataContextBase.SynchronizeWithGui"/>.</description>
		/// 		</item>
		/// 	</list>
		/// In <strong>all</strong> other cases it is <strong>true</strong> even when the associated data context has <strong>not</strong> been disposed.<br/>
		/// The rationale for this is, that one has <strong>not</strong> to care if an <see cref="IBusinessEntity"/> has <strong>not</strong> yet read from a database and the context has been disposed.
		/// Attempts to save changes to the database will afford the correct data context or entities, that don't have a context will they be treated as <em>new</em>.
		/// This approach mimics the behaviour of a data context.</remarks>
		bool IsContextDisposed { get; }

		/// <summary>Identifies wether the context is locked of any of its entities are about to locked and caused exclusion.</summary>
		bool IsContextLocked { get; }

		/// <summary>Returns a short string to identify an instance in a trace output.</summary>
		String TraceString { get; }

		#region Events
		/// <summary>Occurs whenever a data context about to <see cref="DataContextAction">perform an action</see>.</summary>
		event EventHandler<DataContextNotificationEventArgs> DataContextNotification;
		#endregion

		/// <summary>Acquires an optimistic lock.</summary>
		/// <remarks>This method is primarily identified for testing purposes and shall not be called by any consumers, however it is declared public.</remarks>
		void AcquireLock();

		/// <summary>Immediately acquires a lock for a masterdata entity.</summary>
		bool InternalAcquireLock(bool throwOnError);

		/// <summary>Called when a context action is triggered.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		bool OnDataContextNotification(DataContextAction action, DataContext? changingContext);

		/// <summary>Called when the <see cref="DataContext.IsReadOnly"/> property of the <see cref="DataContextBase.Context"/> changed.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		void ReadOnlyChanged();

		/// <summary>Loads or reloads an entity from the database.
		/// Removes an entity from the context or deletes an entity when it has been deleted on the server.</summary>
		void Refresh();
	}
}
