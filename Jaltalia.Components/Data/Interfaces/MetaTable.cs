using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml;

using Jaltalia.Collections.Generic;
using Jaltalia.Serialization;

namespace Jaltalia.Data.Interfaces
{
    /// <summary>
    /// Encapsulates all types related meta data about a table.
    /// </summary>
    [DataContract(Namespace = DataAccessContract.Namespace)]
    [DebuggerDisplay(@"Table = {" + nameof(Identifier) + @"}")]
    public class MetaTable : IJaltaliaXmlSerializable
    {
        /// <summary>
        /// Gets the represented table's identifier.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public TableIdentifier Identifier { get; protected internal set; } = Jaltalia.Data.Interfaces.TableIdentifier.Empty;

        /// <summary>
        /// Gets a value indicating whether only manual changes must be logged.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool LogOnlyManualChanges { get; set; }

        /// <summary>
        /// A dictionary (name an <see cref="MetaColumn"/>) that holds all columns of the represented table.
        /// The sequence of columns in this collection roughly corresponds to the sequence in the table.
        /// </summary>
        private IDictionary<string, MetaColumn> columns = EmptyColumns;

        /// <summary>
        /// Gets or sets an array containing the table's columns in an array.
        /// The order of columns in this dictionary roughly corresponds to the order in the table.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        protected ICollection<MetaColumn> InternalColumns
        {
            // Both getter and setter go through the dictionary, so column names must be unique.
            get => columns.Values;
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                // The cached primary key list is dropped so it is rebuilt from the new columns.
                primaryKeyColumns = null;
                Dictionary<string, MetaColumn> d = new Dictionary<string, MetaColumn>(value.Count);
                foreach (MetaColumn column in value)
                {
                    try
                    {
                        // A duplicate name is reported with the table and column instead of the
                        // dictionary's generic message.
                        d.Add(column.Name, column);
                    }
                    catch (ArgumentException)
                    {
                        // ReSharper disable once NotResolvedInText
                        throw new ArgumentException(JaltaliaErrors.DuplicateColumnInTable.FormatWith(Identifier, column.Name));
                    }
                }

                columns = d;
            }
        }

        /// <summary>
        /// Gets the represented table's identifier.
        /// </summary>
        public string TableIdentifier => Identifier.Identifier;

        /// <summary>
        /// Gets an enumerator over all columns of the represented table. The sequence of columns roughly
        /// corresponds to the sequence in the table.
        /// </summary>
        public IEnumerable<MetaColumn> Columns => columns.Values;

        /// <summary>
        /// Gets an enumerator over all primary key columns of the represented table, starting with the
        /// column that represents the most significant part of the primary key.
        /// </summary>
        public IEnumerable<MetaColumn> PrimaryKeyColumns => PrimaryKeyColumnsCore;

        /// <summary>
        /// a cached version of <see cref="PrimaryKeyColumns"/>.
        /// </summary>
        private IList<MetaColumn>? primaryKeyColumns;

        /// <summary>
        /// Gets a cached version of the primary key columns in correct order.
        /// It is assumed that all key columns must be filled with values in order to successfully
        /// store the struct values as a shared dataspace entry.
        /// </summary>
        private IList<MetaColumn> PrimaryKeyColumnsCore
        {
            get
            {
                if (primaryKeyColumns == null)
                {
                    // Threads may race to build the list; CompareExchange keeps the first stored
                    // one so all callers see the same list.
                    Interlocked.CompareExchange(
                        ref primaryKeyColumns,
                        Columns
                            .Cast<MetaColumn>()
                            .Where(column => column.PrimaryKeyIndex >= 0)
                            .OrderBy(column => column.PrimaryKeyIndex).ToList(),
                        null);
                }

                return primaryKeyColumns;
            }
        }

        /// <summary>
        /// Gets the number of primary key columns in the represented table.
        /// </summary>
        public int PrimaryKeySize => PrimaryKeyColumnsCore.Count;

        /// <summary>
        /// Gets the total number of columns in the represented table.
        /// </summary>
        public int ColumnCount => columns.Count;

        /// <summary>
        /// A cached value that indicates if <see cref="pseudoDeleteColumn"/> was initialized.
        /// </summary>
        private bool wasPseudoDeleteColumnDetermined;

        /// <summary>
        /// A cached value of <see cref="PseudoDeleteColumn"/>.
        /// </summary>
        private MetaColumn? pseudoDeleteColumn;

        /// <summary>
        /// Gets the column that implements the pseudo delete status of a record in this table.
        /// This means that removal of a record actually only hides it for later queries, but keeps
        /// it in the database so transaction logging and synchronization do not have to be changed.
        /// Most tables are not pseudo-deleted, so this property is usually <see langword="null" />.
        /// </summary>
        public MetaColumn PseudoDeleteColumn
        {
            get
            {
                if (!wasPseudoDeleteColumnDetermined)
                {
                    // The result is cached, including null for tables without one; it is not reset
                    // when columns change.
                    pseudoDeleteColumn = Columns.FirstOrDefault(column => column.IsPseudoDeleteColumn);
                    wasPseudoDeleteColumnDetermined = true;
                }

                return pseudoDeleteColumn!;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this table supports pseudo deletion.
        /// </summary>
        public bool IsPseudoDeleteSupported => PseudoDeleteColumn != null;

        /// <summary>
        /// Returns an empty dictionary.
        /// </summary>
        private static IDictionary<string, MetaColumn> EmptyColumns => ReadOnlyDictionary<string, MetaColumn>.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="MetaTable"/> class.
        /// </summary>
        public MetaTable() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="MetaTable"/> class from an XML reader.
        /// </summary>
        /// <param name="reader">The XML reader.</param>
        public MetaTable(XmlReader reader)
            : this()
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            ReadXmlCore(reader);
        }

        /// <summary>
        /// Returns the <see cref="TableIdentifier.Identifier"/>.
        /// </summary>
        /// <returns>The identifier.</returns>
        public override string ToString() => Identifier.Identifier;

        /// <summary>
        /// Gets the <see cref="MetaColumn"/> for the given column.
        /// </summary>
        /// <param name="columnName">The column name.</param>
        /// <returns>The corresponding <see cref="MetaColumn"/>.</returns>
        /// <exception cref="InvalidOperationException">no <see cref="MetaColumn"/> exists for the given
        /// column name.</exception>
        public MetaColumn this[string columnName]
        {
            get
            {
                if (TryGetColumn(columnName, out var column))
                {
                    return column;
                }

                throw new InvalidOperationException(
                    JaltaliaErrors.ColumnNotFound.FormatWith(TableIdentifier, columnName));
            }
        }

        /// <summary>
        /// Gets a <see cref="MetaColumn"/> from the columns of this table.
        /// </summary>
        /// <param name="columnName">Name of the column to get.</param>
        /// <param name="metaColumn">The <see cref="MetaColumn"/> of the table.</param>
        /// <returns>A value indicating whether or not a column with the
        /// specified name was found.</returns>
        public bool TryGetColumn(string columnName, out MetaColumn? metaColumn)
        {
            return columns.TryGetValue(columnName, out metaColumn);
        }

        /// <summary>
        /// Deserializes a table meta data object from XML.
        /// </summary>
        /// <param name="xml">The XML text.</param>
        /// <returns>The deserialized object or null.</returns>
        /// <exception cref="ArgumentNullException">thrown when <paramref name="xml"/> is null.</exception>
        /// <exception cref="ArgumentException">thrown when
        ///   <paramref name="xml"/> is an empty string.</exception>
        /// <exception cref="XmlException">thrown when <paramref name="xml"/> is not valid as
        ///   determined by the XmlReader.Read method on the stream of characters
        ///   returned by the XmlSerializerFactory implementation.</exception>
        /// <exception cref="InvalidOperationException">thrown when the resulting meta table is invalid.</exception>
        public static MetaTable FromXml(string xml)
        {
            using (XmlReader reader = SerializationHelper.CreateXmlReader(xml))
            {
                // Only a document whose first element is the meta table element is read; anything
                // else returns null.
                reader.MoveToContent();
                if (reader.LocalName == DataAccessContract.MetaTableElementName)
                {
                    return new MetaTable(reader);
                }
            }

            return null!;
        }

        /// <summary>
        /// Reads the table's definition from an XML reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
        private void ReadXmlCore(XmlReader reader)
        {
            if (reader.MoveToAttribute("LogOnlyManualChanges"))
            {
                LogOnlyManualChanges = XmlConvert.ToBoolean(reader.Value);
            }

            // The identifier must be the first child, followed by the column elements up to the
            // end of the table element.
            if (reader.Read())
            {
                Identifier = new TableIdentifier(reader);
                // The shared empty dictionary is read-only, so a new dictionary is made before
                // columns are added.
                if (ReferenceEquals(this.columns, EmptyColumns))
                {
                    this.columns = new Dictionary<string, MetaColumn>();
                }

                while (reader.NodeType != XmlNodeType.None && reader.NodeType != XmlNodeType.EndElement)
                {
                    MetaColumn column = new MetaColumn(reader);
                    // A duplicate column name here throws the dictionary's own ArgumentException.
                    this.columns.Add(column.Name, column);
                }
            }

            // Skip leaves the reader after the table element for the caller.
            reader.Skip();
        }

        /// <summary>
        /// De-serializes its object state from the specified <paramref name="reader"/> using Xml.
        /// <seealso cref="MetaTable(XmlReader)"/>
        /// </summary>
        /// <param name="reader">the <see cref="XmlReader"/>.</param>
        /// <exception cref="ArgumentNullException">is thrown when the <paramref name="reader"/> is null.</exception>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            Identifier = null!;

            // The shared empty dictionary is never cleared, since it is read-only and shared.
            if (!ReferenceEquals(this.columns, EmptyColumns))
            {
                this.columns.Clear();
            }

            // The cached primary key list must be dropped because the columns are replaced.
            primaryKeyColumns = null;

            ReadXmlCore(reader);
        }

        /// <summary>
        /// Serializes the object graph using Xml to the specified <paramref name="writer"/>
        /// </summary>
        /// <param name="writer">The <see cref="XmlWriter"/>.</param>
        /// <exception cref="ArgumentNullException">is thrown when the <paramref name="writer"/> is null.</exception>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            writer.WriteStartElement(DataAccessContract.MetaTableElementName);

            if (LogOnlyManualChanges)
            {
                writer.WriteAttributeString("LogOnlyManualChanges", XmlConvert.ToString(true));
            }

            // The identifier is written before the columns, as ReadXmlCore expects it first.
            Identifier.WriteXml(writer);

            foreach (MetaColumn column in this.columns.Values)
            {
                column.WriteXml(writer);
            }

            writer.WriteEndElement();
        }
    }
}
