namespace Jaltalia.Data.Server
{
	using System;
	using System.Data.Common;
	using System.Runtime.Serialization;

	using Interfaces;
	using Internal;

	/// <summary>
	/// One column of a <see cref="DbMetaTable"/>, read from the current row of the metadata query
	/// (columns in the order of <see cref="MetaField"/>, then CALCULATED and, where the query has it,
	/// CASE_SENSITIVE).
	/// </summary>
	[DataContract(Name = "MetaColumn", Namespace = DataAccessContract.Namespace)]
	internal sealed class DbMetaColumn : MetaColumn
	{
		public DbMetaColumn(DbDataReader reader, string pseudoDeleteColumnName)
		{
			Name = reader.GetString(MetaField.Name);
			DataTypeName = reader.GetString(MetaField.DataType);
			DefaultValue = reader.IsDBNull((int)MetaField.DefaultValue) ? null : reader.GetString(MetaField.DefaultValue);
			Length = reader.IsDBNull((int)MetaField.Length) ? 0 : reader.GetInt32(MetaField.Length);
			IsNullable = reader.GetString(MetaField.IsNullable) == "Y";
			PrimaryKeyIndex = reader.IsDBNull((int)MetaField.PrimaryKeyIndex) ? -1 : reader.GetInt32(MetaField.PrimaryKeyIndex);
			Scale = reader.IsDBNull((int)MetaField.Scale) ? 0 : reader.GetInt32(MetaField.Scale);
			if (reader.FieldCount > (int)MetaField.Comment && string.Equals(reader.GetName((int)MetaField.Comment), "COMMENTS", StringComparison.OrdinalIgnoreCase))
				Comment = reader.IsDBNull((int)MetaField.Comment) ? null : reader.GetString(MetaField.Comment);
			IsCalculated = GetFlag(reader, "CALCULATED") == true;
			IsCaseSensitive = GetFlag(reader, "CASE_SENSITIVE");
			IsPseudoDeleteColumn = !string.IsNullOrEmpty(pseudoDeleteColumnName) && string.Equals(Name, pseudoDeleteColumnName, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>A 'Y'/'N' column by name; null where the query has no such column or the value is null.</summary>
		private static bool? GetFlag(DbDataReader reader, string columnName)
		{
			for (int i = 0; i < reader.FieldCount; i++)
				if (string.Equals(reader.GetName(i), columnName, StringComparison.OrdinalIgnoreCase))
					return reader.IsDBNull(i) ? null : reader.GetString(i) == "Y";
			return null;
		}
	}
}
