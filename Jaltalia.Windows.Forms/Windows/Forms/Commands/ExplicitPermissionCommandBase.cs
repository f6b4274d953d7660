using Jaltalia.ComponentModel;
using Jaltalia.Security;
using Jaltalia.Security.Internal;

namespace Jaltalia.Windows.Forms.Commands;

/// <summary>
/// Stellt die Basisklasse für alle Commands mit expliziten Berechtigungen dar.
/// </summary>
[DesignTimeVisible(false)]
[Browsable(false)]
public abstract class ExplicitPermissionCommandBase : CommandBase, IHasGlobalPermissionType
{
	/// <summary>
	/// The two permission results are cached here and reset to null whenever a property they depend
	/// on changes or RefreshPermission runs.
	/// </summary>
	private bool? hasGlobalPermission;
	private bool? hasEntityPermission;
	private Type globalPermissionType;
	private Enum globalPermission;
	private Type businessEntityType;
	private EntityPermission entityPermission;

	/// <summary>
	/// Liefert einen Wert, welcher angibt, ob der Benutzer die spezifizierte Berechtigung hat.
	/// </summary>
	protected override bool HasPermission
	{
		get
		{
			// No global permission type configured means the global check passes; the result is
			// computed once and reused until reset.
			if (!this.hasGlobalPermission.HasValue)
				this.hasGlobalPermission = this.GlobalPermissionType == null || PermissionContext.HasGlobalPermission(this.GlobalPermission);

			// No business entity type configured means the entity check passes, so a command with
			// neither setting is always permitted.
			if (!this.hasEntityPermission.HasValue)
				this.hasEntityPermission = this.BusinessEntityType == null || PermissionContext.HasEntityPermission(this.BusinessEntityType, this.EntityPermission);

			return this.hasGlobalPermission.Value && this.hasEntityPermission.Value;
		}
	}

	/// <summary>
	/// Prüft die spezifizierte Berechtigung für den Benutzer und wirft eine PermissionDemandException,
	/// wenn der Benutzer die Berechtigung nicht besitzt.
	/// </summary>
	protected void CheckPermission()
	{
		// Mirrors HasPermission: each check runs only when its type is set, and a failing check
		// throws instead of returning false.
		if (this.GlobalPermissionType != null)
			PermissionContext.CheckGlobalPermission(this.GlobalPermission, DBNull.Value);

		if (this.BusinessEntityType != null)
			PermissionContext.CheckEntityPermission(this.BusinessEntityType, this.EntityPermission);
	}

	/// <summary>
	/// Liefert den Bezeichner der Berechtigung.
	/// </summary>
	protected internal override string PermissionName
	{
		get
		{
			// Builds one line per configured check, e.g. the global permission name, a newline,
			// then "Namespace.Type - localized permission".
			string permissionName = null;


			if (this.GlobalPermissionType != null)
			{
				Enum globalPermission = this.GlobalPermission;
				if (globalPermission != null)
					permissionName += globalPermission.ToString();
			}

			if (this.BusinessEntityType != null)
			{
				// The newline is added only when a global permission text came first, so a lone
				// entity line has no leading break.
				if (permissionName != null)
					permissionName += Environment.NewLine;

				permissionName += $"{this.BusinessEntityType.FullName} - {LocalizedEnumConverter<EntityPermission>.Current.ValueDictionary[this.EntityPermission]}";
			}

			// Falls back to the base name when neither check is configured.
			return permissionName ?? base.PermissionName;
		}
	}

	/// <summary>
	/// Aktualisiert den Status des Commands hinsichtlich der vorhandenen Berechtigungen.
	/// </summary>
	public override void RefreshPermission()
	{
		base.RefreshPermission();

		// Clearing both caches forces the next HasPermission read to ask the PermissionContext
		// again.
		this.hasGlobalPermission = null;
		this.hasEntityPermission = null;
	}

	/// <summary>
	/// Typ der Business-Entity, für den die EntityPermission geprüft wird
	/// </summary>
	[TypeConverter(typeof(BusinessEntityTypeConverter))]
	[DefaultValue(null)]
	[Description("Typ der Business-Entity, für den die EntityPermission geprüft wird")]
	[Category("Security")]
	public Type BusinessEntityType
	{
		get { return this.businessEntityType; }
		set
		{
			// Resetting the cache only on a real change avoids needless permission lookups.
			if (this.businessEntityType == value)
				return;

			this.businessEntityType = value;

			this.hasEntityPermission = null;
		}
	}

	/// <summary>
	/// Entity-Berechtigung, welche für die Ausführung des Commands erforderlich ist
	/// </summary>
	[Description("Entity-Berechtigung, welche für die Ausführung des Commands erforderlich ist")]
	[Category("Security")]
	[DefaultValue(EntityPermission.Create)]
	public EntityPermission EntityPermission
	{
		get { return this.entityPermission; }
		set
		{
			// Any change to the required entity permission invalidates the cached entity result.
			if (this.entityPermission == value)
				return;

			this.entityPermission = value;

			this.hasEntityPermission = null;
		}
	}

	/// <summary>
	/// Typ der globalen Berechtigung, welche für die Ausführung des Commands erforderlich ist
	/// </summary>
	[TypeConverter(typeof(EnumTypeConverter<GlobalPermissionAttribute>))]
	[Description("Typ der globalen Berechtigung, welche für die Ausführung des Commands erforderlich ist")]
	[Category("Security")]
	[DefaultValue(null)]
	public Type GlobalPermissionType
	{
		get { return this.globalPermissionType; }
		set
		{
			// Any change here invalidates the cached global result, which also depends on
			// GlobalPermission.
			if (this.globalPermissionType == value)
				return;

			this.globalPermissionType = value;

			this.hasGlobalPermission = null;
		}
	}

	/// <summary>
	/// globale Berechtigung, welche für die Ausführung des Commands erforderlich ist
	/// </summary>
	[TypeConverter(typeof(GlobalPermissionConverter))]
	[Description("globale Berechtigung, welche für die Ausführung des Commands erforderlich ist")]
	[Category("Security")]
	[DefaultValue(null)]
	public Enum GlobalPermission
	{
		get { return this.globalPermission; }
		set
		{
			// Reference comparison of boxed enums, so an equal value in a new box still resets the
			// cache.
			if (this.globalPermission == value)
				return;

			this.globalPermission = value;

			this.hasGlobalPermission = null;
		}
	}
}
