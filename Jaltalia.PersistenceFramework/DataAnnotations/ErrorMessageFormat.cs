namespace Jaltalia.PersistenceFramework.DataAnnotations
{	/// <summary>Defines how simple messages are formatted.</summary>
	public enum ErrorMessageFormat
	{	/// <summary>Prefer physical field by default and default resource message.</summary>
		/// <summary>
		/// The default, as value 0.
		/// </summary>
		Default,
		/// <summary>Prefer display name from entity property attribute.</summary>
		DisplayNameFromEntity,
		/// <summary>Prefer display name from resource or preferred language resource message where displayed name is resource key.</summary>
		DisplayNameFromResource,
	}
}
