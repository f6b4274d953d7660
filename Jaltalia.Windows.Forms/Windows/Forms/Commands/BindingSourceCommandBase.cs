/*
 * Makes a command act on a BindingSource: it tracks the assigned source's events and decides
 * whether the command can run and whether the user holds the entity permission the derived command
 * declares. Whether the source resolves to a list, and the permission result, are cached. Both
 * caches are cleared when the source is replaced or raises DataSourceChanged or CurrentChanged.
 * The entity type and the permission check resolve the same way: first a permission-aware list,
 * then the list's item type, then the runtime type of the current item.
 */
namespace Jaltalia.Windows.Forms.Commands
{
	using System;
	using System.ComponentModel;
	using System.Data;
	using System.Windows.Forms;
	using Jaltalia.ComponentModel;
	using Jaltalia.Internal;
	using Security;
	using Security.Internal;
	using PersistenceFramework;
	using Reflection;

	/// <summary>
	/// Base class for command targeting a <see cref="BindingSource"/>.
	/// </summary>
	public abstract class BindingSourceCommandBase : CommandBase
	{
		private BindingSource bindingSource;

		private bool? isListBound;

		private bool? hasPermission;

		/// <summary>
		/// Each derived command names the permission checked in HasPermissionCore and shown in
		/// PermissionName, for example Create for adding and Edit for moving.
		/// </summary>
		internal abstract new EntityPermission RequiredPermission { get; }

		/// <summary>
		/// Diese BindingSource wird von diesem Command verwendet.
		/// </summary>
		[Category("Data")]
		[Description("Auf dieser BindingSource wird gearbeitet.")]
		public BindingSource BindingSource
		{
			get => bindingSource;
			set
			{
				// Assigning the same source again returns early, so its handlers are not
				// subscribed a second time.
				if (bindingSource == value)
				{
					return;
				}
				// The old source is detached before the field changes, so it stops resetting this
				// command's caches.
				UnsubscribeBindingSourceEvents();
				bindingSource = value;
				SubscribeBindingSourceEvents();
				ResetCachedValues();
			}
		}

		private void SubscribeBindingSourceEvents()
		{
			if (bindingSource == null)
			{
				return;
			}

			bindingSource.DataSourceChanged += HandleBindingSourceChanged;
			bindingSource.CurrentChanged += HandleBindingSourceChanged;
		}

		private void UnsubscribeBindingSourceEvents()
		{
			if (bindingSource == null)
			{
				return;
			}

			bindingSource.DataSourceChanged -= HandleBindingSourceChanged;
			bindingSource.CurrentChanged -= HandleBindingSourceChanged;
		}

		private void HandleBindingSourceChanged(object sender, EventArgs e)
		{
			ResetCachedValues();
		}

		private void ResetCachedValues()
		{
			isListBound = null;
			hasPermission = null;
		}

		/// <summary>
		/// Derived commands use this in OnExecute, where a missing source must fail with an
		/// exception instead of being skipped.
		/// </summary>
		internal BindingSource BindingSourceChecked
		{
			get
			{
				if (BindingSource == null)
				{
					throw new NoNullAllowedException(JaltaliaErrors.EmptyProperty.FormatWith(GetType().Name, "BindingSource"));
				}
				return BindingSource;
			}
		}

		/// <summary>
		/// Requires a source that resolves to a list and is not read-only; derived commands add
		/// their own conditions to this.
		/// </summary>
		protected internal override bool IsTargetReady => BindingSource != null && IsListBound && !BindingSource.IsReadOnly;

		private bool GetListProperty(Func<IGuiEditableList, bool> propertyGetter)
		{
			// Returns false when no list is bound or the list is not an IGuiEditableList.
			if (BindingSource == null || !IsListBound)
			{
				return false;
			}

			var list = BindingSource.List as IGuiEditableList;
			return list != null && propertyGetter(list);
		}

		internal bool IsListReadOnlyInGui
			=> GetListProperty(list => list.IsReadOnlyInGui);

		internal bool HasListErrors
			=> GetListProperty(list => list.HasErrors);

		private bool IsListBound
		{
			get
			{
				try
				{
					// The resolved result is cached until ResetCachedValues runs, but an
					// ArgumentException result is not cached, so the lookup is tried again on the
					// next read.
					isListBound = isListBound ?? ListBindingHelper.GetList(BindingSource?.DataSource, BindingSource?.DataMember) != null;
					return isListBound.Value;
				}
				catch (ArgumentException)
				{
					return false;
				}
			}
		}

		protected override bool HasPermission
		{
			get
			{
				// Caching matters because the check can walk the list and query the permission
				// context each time command state is read.
				hasPermission = hasPermission ?? HasPermissionCore;
				return hasPermission.Value;
			}
		}

		protected internal override string PermissionName
		{
			get
			{
				// For example, with an entity type A.B and a localized permission name "Create",
				// the result is "A.B - Create"; without an entity type, only the permission name
				// is returned.
				var entityTypeName = EntityType?.FullName;
				if (entityTypeName != null)
				{
					entityTypeName += " - ";
				}

				return entityTypeName + LocalizedEnumConverter<EntityPermission>.Current.ValueDictionary[RequiredPermission] ?? base.PermissionName;
			}
		}

		private Type EntityType
		{
			get
			{
				if (BindingSource == null)
				{
					return null;
				}

				var secured = ListBindingHelper.GetList(BindingSource.DataSource, BindingSource.DataMember) as ISupportsPermissions;
				if (secured != null && secured.IsSupported)
				{
					return secured.EntityType;
				}

				var listItemType = ListBindingHelper.GetListItemType(BindingSource.DataSource, BindingSource.DataMember);
				if (listItemType != null && typeof(IBusinessEntity).IsAssignableFrom(listItemType))
				{
					return listItemType;
				}

				return (BindingSource.Current is IBusinessEntity) ? BindingSource.Current.GetType() : null;
			}
		}

		private bool HasPermissionCore
		{
			get
			{
				if (BindingSource == null)
				{
					return false;
				}

				var secured = ListBindingHelper.GetList(BindingSource.DataSource, BindingSource.DataMember) as ISupportsPermissions;
				// A list that reports its own permissions wins over the item-type lookups below.
				if (secured != null && secured.IsSupported)
				{
					return secured.HasEntityPermission(RequiredPermission);
				}

				var listItemType = ListBindingHelper.GetListItemType(BindingSource.DataSource, BindingSource.DataMember);
				if (listItemType != null && typeof(IBusinessEntity).IsAssignableFrom(listItemType))
				{
					return PermissionContext.HasEntityPermission(listItemType, RequiredPermission);
				}

				// When no business entity type can be found, the permission is granted; only a
				// missing source denies it.
				return !(BindingSource.Current is IBusinessEntity) 
					|| PermissionContext.HasEntityPermission(BindingSource.Current.GetType(), RequiredPermission);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Detaching here stops a longer-lived BindingSource from holding this command
				// through its event handlers.
				UnsubscribeBindingSourceEvents();
			}
			base.Dispose(disposing);
		}
	}
}
