/*
 * A value-style identifier for a table made of database, schema and table names; the three-name
 * constructor turns nulls into empty strings. Equality compares the three names ordinally.
 * Comparisons with a string go through Identifier, a lazily cached name built from the three
 * parts. The type can read itself from an XML element's attributes and write itself back as one.
 * Empty is a shared instance whose Identifier is always empty.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml;

namespace Jaltalia.Data.Interfaces
{
	[DataContract(Namespace = "http://jaltalia.example/DataAccess")]
	[DebuggerDisplay("Table = {Identifier}")]
	public sealed class TableIdentifier : IEquatable<TableIdentifier>
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string identifier;

		public TableIdentifier(string databaseName, string schemaName, string tableName)
		{
			DatabaseName = databaseName ?? string.Empty;
			SchemaName = schemaName ?? string.Empty;
			TableName = tableName ?? string.Empty;
		}

		[DataMember(EmitDefaultValue = false)]
		public string DatabaseName { get; private set; }

		[DataMember(EmitDefaultValue = false)]
		public string SchemaName { get; private set; }

		[DataMember(EmitDefaultValue = false)]
		public string TableName { get; private set; }

		/// <summary>
		/// Empty is checked by reference first, so it reports an empty string whatever the builder
		/// would give for three empty names.
		/// </summary>
		public string Identifier => ReferenceEquals(this, Empty) ? string.Empty : this.identifier.IsNullOrEmpty() ? this.identifier = DataAccessContract.BuildElementName(DatabaseName, SchemaName, TableName) : this.identifier;

		public override bool Equals(object obj)
		{
			return Equals(obj as TableIdentifier);
		}

		public override int GetHashCode()
		{
			// Ordinal hashing agrees with Equals, because string == also compares ordinally.
			return DatabaseName.GetHashCode(StringComparison.Ordinal)
				^ SchemaName.GetHashCode(StringComparison.Ordinal)
				^ TableName.GetHashCode(StringComparison.Ordinal);
		}

		public override string ToString()
		{
			return Identifier;
		}

		public bool Equals(TableIdentifier other)
		{
			return !(other is null)
				&& other.TableName == TableName
				&& other.SchemaName == SchemaName
				&& other.DatabaseName == DatabaseName;
		}

		public static bool operator ==(TableIdentifier left, TableIdentifier right)
		{
			// The reference check makes null == null true; any other null left operand gives
			// false.
			return ReferenceEquals(left, right) || (!(left is null) && left.Equals(right));
		}

		public static bool operator !=(TableIdentifier left, TableIdentifier right)
		{
			return !(left == right);
		}

		public static bool operator ==(TableIdentifier left, string right)
		{
			// A null identifier never equals a string, not even a null string.
			return !(left is null) && left.Identifier == right;
		}

		public static bool operator !=(TableIdentifier left, string right)
		{
			return !(left == right);
		}

		public static bool operator ==(string left, TableIdentifier right)
		{
			// A null identifier is treated as Empty here, so "" == (TableIdentifier)null is true,
			// whereas the operator with the identifier on the left returns false.
			return (right ?? Empty).ToString() == left;
		}

		public static bool operator !=(string left, TableIdentifier right)
		{
			return !(left == right);
		}

		/// <summary>
		/// Takes the three names in the order WriteXml writes them as attributes, then skips past
		/// the element so the reader moves on to what follows.
		/// </summary>
		public TableIdentifier(XmlReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException(nameof(reader));
			}
			DatabaseName = reader.GetNextAttributeValue();
			SchemaName = reader.GetNextAttributeValue();
			TableName = reader.GetNextAttributeValue();
			reader.Skip();
		}

		public void WriteXml(XmlWriter writer)
		{
			if (writer == null)
			{
				throw new ArgumentNullException(nameof(writer));
			}
			writer.WriteStartElement(nameof(TableIdentifier));
			writer.WriteAttributeString(nameof(DatabaseName), DatabaseName);
			writer.WriteAttributeString(nameof(SchemaName), SchemaName);
			writer.WriteAttributeString(nameof(TableName), TableName);
			writer.WriteEndElement();
		}

		/// <summary>
		/// A shared instance that Identifier recognises by reference.
		/// </summary>
		public static TableIdentifier Empty { get; } = new TableIdentifier(string.Empty, string.Empty, string.Empty);
	}
}
