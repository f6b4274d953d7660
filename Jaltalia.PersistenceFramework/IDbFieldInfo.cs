using Jaltalia.Data.Interfaces;
using System;

namespace Jaltalia.PersistenceFramework
{	public interface IDbFieldInfo : IMemberInfo
	{	/// <summary>The column name to which the member should be mapped.</summary>
		/// <summary>
		/// Column name used in queries and when reading rows by name.
		/// </summary>
		String DbFieldName { get; }

		/// <summary>Description of the field and its purpose.</summary>
		String Description { get; }

		/// <summary>The underlying type of the field to identify in <see cref="IDataReader"/> extensions.</summary>
		Type FieldType { get; }

		/// <summary>Returns <strong>true</strong>, when the field exists in the database; otherwise <strong>false</strong>.</summary>
		bool ExistsInTable { get; }

		/// <summary>Returns <strong>true</strong>, when the field is calculated, <strong>false</strong> when being physical.</summary>
		bool IsCalculated { get; }

		/// <summary>Returns <strong>true</strong>, when the field is case sensitive, <strong>false</strong> when not.</summary>
		bool IsCaseSensitive { get; }

		/// <summary>Returns <strong>true</strong>, when the field is a primary key; otherwise <strong>false</strong>.</summary>
		bool IsPrimaryKeyField { get; }

		/// <summary>Returns <strong>true</strong>, when the field is nullable in the database; otherwise <strong>false</strong>.</summary>
		bool IsNullable { get; }

		/// <summary>When the field type is a kind of string, the max. length of a string value to be identified in the property definition.</summary>
		int Length { get; }

		/// <summary>Returns the scale of a decimal field.</summary>
		int Scale { get; }

		/// <summary>Identifies the owning table of the member.</summary>
		TableIdentifier TableIdentifier { get; }

		/// <summary>Identifies a localized member (used in master data only(?))</summary>
		bool IsLocalized { get; }
	}
}
