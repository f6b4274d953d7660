/*
 * Base for commands that open a form for one business entity type, sharing the entity permission
 * check, the permission text and the readiness rule. Subclasses change the required right by
 * overriding RequiredPermission.
 */
using Jaltalia.Security;
using Jaltalia.ComponentModel;

namespace Jaltalia.Windows.Forms.Commands;

public abstract class ShowFormCommandBase : CommandBase
{
	private bool? hasEntityPermission;
	private Type businessEntityType;

	protected virtual EntityPermission RequiredPermission
	{
		get { return EntityPermission.View; }
	}

	protected override bool HasPermission
	{
		// Cached until BusinessEntityType changes or RefreshPermission runs, so PermissionContext
		// is asked once per change.
		get { return this.hasEntityPermission ??= PermissionContext.HasEntityPermission(this.BusinessEntityType, this.RequiredPermission); }
	}

	protected internal override string PermissionName
	{
		get
		{
			string permissionName = this.BusinessEntityType?.FullName;
			if (permissionName != null)
				permissionName += " - ";

			// With a type set, the result is "FullName - label". Without a type it is the
			// localized label alone, so the base fallback applies only when that label is null.
			permissionName += LocalizedEnumConverter<EntityPermission>.Current.ValueDictionary[this.RequiredPermission];

			return permissionName ?? base.PermissionName;
		}
	}

	/// <summary>
	/// A command without an entity type is never ready, whatever the base reports.
	/// </summary>
	protected internal override bool IsTargetReady => base.IsTargetReady && this.BusinessEntityType != null;

	public override void RefreshPermission()
	{
		base.RefreshPermission();

		this.hasEntityPermission = null;
	}

	[TypeConverter(typeof(BusinessEntityTypeConverter))]
	[DefaultValue(null)]
	public Type BusinessEntityType
	{
		get { return this.businessEntityType; }
		set
		{
			this.businessEntityType = value;

			this.hasEntityPermission = null;
		}
	}

	/// <summary>
	/// Layout für die Anzeige
	/// </summary>
	[DefaultValue(null)]
	[Description("Layout für die Anzeige")]
	[Category("Misc")]
	[Browsable(true)]
	public string Layout { get; set; }
}
