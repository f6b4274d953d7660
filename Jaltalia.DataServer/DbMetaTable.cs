/*
 * Builds one table's metadata from a reader whose rows each describe a column, identified by
 * database, schema and table name.
 */
namespace Jaltalia.Data.Server
{
	using System;
	using System.Collections.Generic;
	using System.Data.Common;
	using System.Runtime.Serialization;

	using Interfaces;

	[DataContract(Name = "MetaTable", Namespace = DataAccessContract.Namespace)]
	internal sealed class DbMetaTable : MetaTable
	{
		public DbMetaTable(string databaseName, string schemaName, string tableName, DbDataReader reader, string pseudoDeleteColumnName)
		{
			if (reader == null) throw new ArgumentNullException(nameof(reader));

			this.Identifier = new TableIdentifier(databaseName, schemaName, tableName);

			var tempColumns = new List<MetaColumn>();
			// Consumes the reader to its end; a reader with no rows yields a table with zero
			// columns.
			while(reader.Read())
			{
				tempColumns.Add(new DbMetaColumn(reader, pseudoDeleteColumnName));
			}

			this.InternalColumns = tempColumns;
		}
	}
}
