namespace Jaltalia.PersistenceFramework
{	public interface IFieldInfo : IDbFieldInfo, IMemberInfo
	{	/// <summary>The current defined default value for the field to be assigned on creation of a new row in the database.</summary>
		/// <summary>
		/// Value applied when a new row is created.
		/// </summary>
		object? DefaultValue { get; }

		/// <summary>Extracts a database value the supplied business entity.</summary>
		object? GetDbValue(IBusinessEntity entity);

		/// <summary>Extracts the member value of the supplied business entity from its internal snapshot in time of last connect to table/view.</summary>
		object? GetOldValue(IBusinessEntity entity);

		/// <summary>Extracts the member value of the supplied business entity.</summary>
		object? GetValue(IBusinessEntity entity);

		/// <summary>
		/// Converts a value given in SQL result text into the field's value.
		/// </summary>
		object? Parse(string sqlResult);

		/// <summary>Sets the member value of the supplied business entity.</summary>
		void SetValue(IBusinessEntity entity, object? value);

		/// <summary>Sets the member value of the supplied business entity with optional supression of <see cref="INotifyMemberChanged.MemberChanged"/> event.</summary>
		bool SetValue(IBusinessEntity entity, object? value, bool suppressMemberChanged);

		/// <summary>Converts an instance of a member into a Database field.</summary>
		object? ToField(object? member);

		/// <summary>Converts an instance of a Database field into a member.</summary>
		object? ToMember(object @field);
	}
}
