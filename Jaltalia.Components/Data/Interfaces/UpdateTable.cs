/*
 * Pending changes for one table within a database update: schema and table names plus the list of
 * changed objects. It can be built from names or from a TableIdentifier, whose database name is
 * not kept. HasChanges and HasLogValues look through the objects, and Identifier joins schema and
 * table with a dot.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;

namespace Jaltalia.Data.Interfaces
{
	[DataContract(Namespace = "http://jaltalia.example/DataAccess")]
	[DebuggerDisplay("{Identifier}")]
	public sealed class UpdateTable
	{
		public bool HasChanges => Objects.Count > 0;

		[DataMember(EmitDefaultValue = false)]
		public string SchemaName { get; set; } = string.Empty;

		[DataMember(EmitDefaultValue = false)]
		public string TableName { get; set; } = string.Empty;

		[DataMember(Name = "objects", EmitDefaultValue = false)]
		public IList<UpdateObject> Objects { get; private set; } = new List<UpdateObject>();

		
		public UpdateTable()
		{
		}

		public UpdateTable(string schemaName, string tableName) : this()
		{
			// Null names are stored as given, unlike TableIdentifier, which turns them into empty
			// strings.
			SchemaName = schemaName;
			TableName = tableName;
		}

		public UpdateTable(TableIdentifier identifier) : this()
		{
			if (identifier is null)
			{
				throw new ArgumentNullException(nameof(identifier));
			}
			SchemaName = identifier.SchemaName;
			TableName = identifier.TableName;
		}

		public override string ToString()
		{
			return Identifier;
		}

		public UpdateObject AddObject(UpdateKind updateKind)
		{
			var @object = new UpdateObject { UpdateKind = updateKind };
			Objects.Add(@object);
			return @object;
		}

		/// <summary>
		/// True if any object has a column that both changes and is marked for logging.
		/// </summary>
		public bool HasLogValues => Objects.Any(obj => obj.HasLogValues);

		/// <summary>
		/// For example, schema dbo and table Orders give dbo.Orders; empty names still keep the
		/// dot.
		/// </summary>
		public string Identifier => SchemaName + "." + TableName;
	}
}
