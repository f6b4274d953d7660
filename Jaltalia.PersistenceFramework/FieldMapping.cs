namespace Jaltalia.PersistenceFramework
{	public enum FieldMapping
	{	/// <summary>PropertyName OR FieldName, throws exception if no member found.</summary>
		/// <summary>
		/// The default mapping, as value 0.
		/// </summary>
		ByFieldName,
		/// <summary>PropertyName ONLY, throws exception if no property found.</summary>
		ByPropertyName,
	}
}
