using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml;

namespace Jaltalia.Data.Interfaces
{
    /// <summary>
    /// Encapsulates information about a column.
    /// </summary>
    [DataContract(Namespace = DataAccessContract.Namespace)]
    [DebuggerDisplay(@"Column = {" + nameof(Name) + @"}")]
    public partial class MetaColumn : IJaltaliaXmlSerializable
    {
        /// <summary>
        /// The name of the XML element.
        /// </summary>
        private const string ElementName = "MetaColumn";

        /// <summary>
        /// The types whose columns are never mandatory.
        /// </summary>
        private static readonly ICollection<Type> notMandatoryTypes = new Type[] { typeof(DateTime) };

        /// <summary>
        /// The column's data type.
        /// </summary>
        private Type? dataType;

        /// <summary>
        /// The C# type of the column.
        /// As specialized C# types, such as <c>Nullable&lt;int&gt;</c>, are compiled according to a
        /// different scheme, they are not supported here. The corresponding basic framework type, e.g.
        /// <c>int</c>, should be used instead. Additionally, byte arrays are not (yet) supported.
        /// </summary>
        [Browsable(false)]
        public Type DataType
        {
            // The type is resolved from its name on first access and cached; an unknown name
            // throws because throwOnError is true.
            get => dataType ?? (dataType = Type.GetType(DataTypeName, true)!);
            protected set => dataType = value;
        }

        /// <summary>
        /// Gets the default value column's value.
        /// This must be in the form of a SQL expression text.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string? DefaultValue { get; protected set; }

        /// <summary>
        /// Gets the length of the column's value.
        /// The length is the total max length in bytes for textual columns and 0 for all other columns.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int Length { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether the column's values must be transaction-logged.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public LogChangesKind LogChanges { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the column value may be empty.
        /// </summary>
        [DataMember(Name = nameof(Nullable), EmitDefaultValue = false)]
        public bool IsNullable { get; protected set; }

        /// <summary>
        /// Gets the index for the column in the primary key or -1 if this column does not contribute
        /// to the primary key.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int PrimaryKeyIndex { get; protected set; }

        /// <summary>
        /// Gets the number of decimal digits to which this column's values are rounded. Is then
        /// applicable only for numeric types, including the date/time types.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int Scale { get; protected set; }

        /// <summary>
        /// Gets a comment for this column.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string? Comment { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether this column is the pseudo-delete column for the table.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool IsPseudoDeleteColumn { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether this column is calculated, i.e value is not updated.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool IsCalculated { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether this column is case sensitive.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool? IsCaseSensitive { get; protected set; }

        /// <summary>
        /// Gets the column's name.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; protected set; } = string.Empty;

        /// <summary>
        /// The type name of the column.
        /// As specialized C# types, such as <c>Nullable&lt;int&gt;</c>, are compiled according to a
        /// different scheme, they are not supported here. The corresponding basic framework type, e.g.
        /// <c>int</c>, should be used instead. Additionally, byte arrays are not (yet) supported.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        protected string DataTypeName { get; set; } = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="MetaColumn"/> class.
        /// </summary>
        public MetaColumn()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MetaColumn"/> class from an XML reader.
        /// </summary>
        /// <param name="reader">The XML reader.</param>
        public MetaColumn(XmlReader reader)
            : this()
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            ReadXmlCore(reader);
        }

        /// <summary>
        /// Returns the name of the column and its type.
        /// </summary>
        /// <returns>The name of the column and its type.</returns>
        public override string ToString() => Name + " (" + DataTypeName + ")";

        /// <summary>
        /// Gets a value indicating whether the DataColumn.AllowDBNull property is set to false and
        /// the column has no default value.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool IsMandatory =>
            !IsNullable && DefaultValue.IsNullOrEmpty() && !notMandatoryTypes.Contains(DataType);

        /// <summary>
        /// Gets the value that indicates that a record is alive.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string? IsAliveValue => GetPseudoDeleteValue(false);

        /// <summary>
        /// Gets the value that indicates that a record is deleted.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string? IsDeletedValue => GetPseudoDeleteValue(true);

        /// <summary>
        /// The pseudo delete column values.
        /// </summary>
        private static readonly IDictionary<TypeCode, string[]> pseudoDeleteColumnValues = new Dictionary<TypeCode, string[]>
            {
                { TypeCode.String, new[] { "'N'", "'J'" } },
                { TypeCode.Int64, new[] { "0", "1" } },
                { TypeCode.Boolean, new[] { "0", "1" } }
            };

        /// <summary>
        /// The SQL literal of the pseudo delete column for deleted or alive records, by the column's type.
        /// </summary>
        private string? GetPseudoDeleteValue(bool isDeleted)
        {
            if (!pseudoDeleteColumnValues.TryGetValue(Type.GetTypeCode(DataType), out var values))
                throw new NotSupportedException(JaltaliaErrors.PseudoDeleteIsNotSupported);

            return values[isDeleted ? 1 : 0];
        }

        /// <summary>
        /// Reads the column's definition from an XML reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
        private void ReadXmlCore(XmlReader reader)
        {
            // The first eight attributes are read by position, so their order must match the order
            // WriteXml writes them in.
            Name = reader.GetNextAttributeValue();
            DataTypeName = reader.GetNextAttributeValue();
            DefaultValue = reader.GetNextAttributeValue();
            Length = XmlConvert.ToInt32(reader.GetNextAttributeValue());
            LogChanges = (LogChangesKind)XmlConvert.ToInt32(reader.GetNextAttributeValue());
            IsNullable = XmlConvert.ToBoolean(reader.GetNextAttributeValue());
            PrimaryKeyIndex = XmlConvert.ToInt32(reader.GetNextAttributeValue());
            Scale = XmlConvert.ToInt32(reader.GetNextAttributeValue());

            // The remaining attributes are optional and matched by name, in any order; unknown
            // names are ignored.
            while (reader.MoveToNextAttribute())
            {
                switch (reader.Name)
                {
                    case nameof(IsPseudoDeleteColumn):
                        IsPseudoDeleteColumn = XmlConvert.ToBoolean(reader.Value);
                        break;
                    case nameof(IsCalculated):
                        IsCalculated = XmlConvert.ToBoolean(reader.Value);
                        break;
                    case nameof(IsCaseSensitive):
                        IsCaseSensitive = XmlConvert.ToBoolean(reader.Value);
                        break;
                }
            }

            // Skip moves past this element so the caller's reader stands on the next sibling.
            reader.Skip();
        }

        /// <summary>
        /// De-serializes its object state from the specified <paramref name="reader"/> using Xml.
        /// <seealso cref="MetaColumn(XmlReader)"/>
        /// </summary>
        /// <param name="reader">the <see cref="XmlReader"/>.</param>
        /// <exception cref="ArgumentNullException">is thrown when the <paramref name="reader"/> is null.</exception>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // All fields are reset so values from an earlier read cannot survive when an optional
            // attribute is missing.
            Name = null!;
            DataTypeName = null!;
            // Clearing the cached type makes DataType resolve again from the new type name.
            this.dataType = null!;
            this.DefaultValue = null!;
            Length = 0;
            LogChanges = LogChangesKind.Never;
            IsNullable = false;
            PrimaryKeyIndex = 0;
            Scale = 0;
            Comment = null;
            IsPseudoDeleteColumn = false;
            IsCalculated = false;
            IsCaseSensitive = null;

            this.ReadXmlCore(reader);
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

            // The fixed attributes are written in the order ReadXmlCore reads them by position.
            writer.WriteStartElement(ElementName);
            writer.WriteAttributeString("Name", Name);
            writer.WriteAttributeString("DataType", DataTypeName);
            writer.WriteAttributeString("DefaultValue", DefaultValue);
            writer.WriteAttributeString("Length", XmlConvert.ToString(Length));
            writer.WriteAttributeString("LogChanges", XmlConvert.ToString((int)LogChanges));
            writer.WriteAttributeString("Nullable", XmlConvert.ToString(IsNullable));
            writer.WriteAttributeString("PrimaryKeyIndex", XmlConvert.ToString(PrimaryKeyIndex));
            writer.WriteAttributeString("Scale", XmlConvert.ToString(Scale));

            // Optional attributes are written only when set, so their absence reads back as the
            // reset defaults.
            if (IsPseudoDeleteColumn)
            {
                writer.WriteAttributeString("IsPseudoDeleteColumn", XmlConvert.ToString(IsPseudoDeleteColumn));
            }

            if (IsCalculated)
            {
                writer.WriteAttributeString("IsCalculated", XmlConvert.ToString(IsCalculated));
            }

            if (IsCaseSensitive.HasValue)
            {
                writer.WriteAttributeString("IsCaseSensitive", XmlConvert.ToString(IsCaseSensitive.Value));
            }

            writer.WriteEndElement();
        }
    }
}
