/*
 * Handles the "EditEntity" command from the sync invoker. It resolves an entity type and an
 * optional key from a six-element parameter array. It finds the entity in the read-only data
 * context or through the OnGetEntity event, then queues the edit on the given scheduler. The edit
 * raises OnEditEntity, lets FormManager build the form and activates it when it is not modal. The
 * constructor registers the command and Dispose releases the returned token, so an instance should
 * be disposed once the command is no longer wanted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Jaltalia.Collections.Generic;
using Jaltalia.ComponentModel;
using Jaltalia.Data;
using Jaltalia.Internal;
using Jaltalia.PersistenceFramework;
using Jaltalia.Runtime.InteropServices.Internal;
using Jaltalia.Serialization;

namespace Jaltalia.Windows.Forms.EntitySupport
{
	public sealed class EditEntitySyncInvokerCommand : ISyncInvokerCommand, IDisposable
	{
		const string commandName = "EditEntity";
		private readonly TaskScheduler scheduler;
		private readonly IDisposable syncInvokerToken;
		/// <summary>
		/// Fallback resolver for type names that Type.GetType cannot find; it may be null.
		/// </summary>
		private readonly Func<string, Type> getEntityType;

		public EditEntitySyncInvokerCommand(TaskScheduler scheduler, Func<string, Type> getEntityType)
		{
			this.scheduler = scheduler ?? throw new ArgumentNullException(nameof(scheduler));
			syncInvokerToken = SyncInvokerObject.RegisterCommand(commandName, this);
			this.getEntityType = getEntityType;
		}

		public bool Enabled => true;

		/// <summary>
		/// Both events are static, so subscribers receive the commands of every instance.
		/// </summary>
		public static event EventHandler<EditEntityEventArgs> OnEditEntity;
		public static event EventHandler<GetEntityEventArgs> OnGetEntity;

		// Aggregated entities required for edit to get parameter info from aggregated root via interface
		private static Type GetAggregateRootType(Type type)
		{
			if (type == null)
				return null;

			// Returns the type argument of the first IAggregated<> interface found, so a type
			// implementing IAggregated<Order> yields Order; a type without that interface is
			// returned unchanged.
			foreach (var iface in type.GetInterfaces())
			{
				if (iface.IsGenericType && iface.GetGenericTypeDefinition() == typeof(IAggregated<>))
					return iface.GetGenericArguments()[0];
			}

			return type;
		}

		// ReSharper disable once SuspiciousTypeConversion.Global
		public object Execute(params object[] parameters)
		{
			// Expected layout: [0] type name, [1] key string, [2] title, [3] autoSave, [4]
			// showModal, [5] edit parameters; a null or empty array is rejected before the length
			// check.
			if (parameters.IsNullOrEmpty())
				throw new ArgumentNullException(nameof(parameters));
			if (parameters.Length < 6)
				throw new ArgumentOutOfRangeException(nameof(parameters), FormErrors.NotEnoughParametersInArray.FormatWith(nameof(parameters), 6));

			var editArgs = GetEditParameters(parameters[5]);
			var entityTypeName = (string)parameters[0];
			var entityType = GetEntityType(entityTypeName);
			var entityId = (string)parameters[1];
			// An empty id leaves the key null, so no lookup happens and the edit proceeds with a
			// null entity.
			var key = entityId.IsNullOrEmpty() ? null : EntityKey.Parse(null, entityId);

			// Restrict type scope in case aggregated root is known by preventing left outer joins
			var aggregateRootType = GetAggregateRootType(entityType);

			if (aggregateRootType != entityType)
			{
				entityType = aggregateRootType;
				// Switching to the root type also narrows the key to its first element via
				// First().
				key = key?.First();
			}

			IGuiEditable entity = null;

			if (key != null)
			{
				// When the type is unresolved, the data context is skipped and OnGetEntity
				// subscribers must supply the entity.
				if (entityType != null && DataContext.ReadOnly.TryGetRefreshed(entityType, key, out var loadedEntity))
				{
					entity = loadedEntity;
				}
				else
				{
					var eventArgs = new GetEntityEventArgs(entityType, entityTypeName, key, editArgs);
					OnGetEntity?.Invoke(this, eventArgs);

					// A cancelling subscriber aborts the whole command without an error.
					if (eventArgs.Cancel)
						return null;

					entity = eventArgs.Entity;
				}

				if (entity == null)
					throw new RowNotInTableException(FormErrors.EntityNotFound.FormatWith(entityTypeName, key));

				// A subscriber can return an entity even for an unknown type name; its runtime
				// type is then used.
				if (entityType == null)
					entityType = entity.GetType();
			}

			// Reached with a null type only when no key was given and neither resolver knew the
			// name.
			if (entityType == null)
				throw new InvalidOperationException(FormErrors.UnknownEntityType.FormatWith(entityTypeName));

			var title = (string)parameters[2];
			var autoSave = (bool)parameters[3];
			var showModal = (bool)parameters[4];

			var editEntityArgs = new EditEntityEventArgs(entityType, entity, title, autoSave, showModal, editArgs);

			// To prevent dead lock when this is called from the main thread we must suppress the current execution context.
			using (ExecutionContext.SuppressFlow())
			{
				Task.Factory.Run(() => Edit(editEntityArgs), scheduler);
			}

			return null; // Don't return a form, not callable externally
		}

		/// <summary>
		/// Type.GetType is called with throwOnError false so an unknown name falls through to the
		/// fallback resolver; if both fail the result is null.
		/// </summary>
		private Type GetEntityType(string entityTypeName) => Type.GetType(entityTypeName, false) ?? getEntityType?.Invoke(entityTypeName);

		private static IDictionary<string, object> GetEditParameters(object parameter)
		{
			// A string is treated as a serialized ParameterDictionary; an object dictionary is
			// returned as the same instance, a string dictionary is copied, and anything else,
			// null included, gives a new empty dictionary.
			if (parameter is string s)
				return SerializationHelper.ToObject<ParameterDictionary>(s);

			if (parameter is IDictionary<string, object> parameters)
				return parameters;

			if (parameter is IDictionary<string, string> stringParameters)
				return stringParameters.ToDictionary(item => item.Key, item => (object)item.Value);

			return new Dictionary<string, object>();
		}

		private void Edit(EditEntityEventArgs args)
		{
			// Runs on the scheduler; subscribers may cancel before any form is created.
			OnEditEntity?.Invoke(this, args);

			if (args.Cancel)
				return;

			// Modal forms are left to FormManager; only a non-modal Form result is activated on
			// the scheduler.
			if (FormManager.Edit(args) is Form form && !args.ShowModal)
				form.ActivateAsync(scheduler);
		}

		public bool ReturnsResult => false;

		public void Dispose()
		{
			syncInvokerToken.Dispose();
		}
	}
}
