/*
 * Writes the current result set of a DbDataReader as XML, one element per row and one attribute
 * per non-NULL column. DbTableSerializer builds a DbFieldSerializer for each distinct column name
 * when it is constructed. Each field serializer picks its write delegate once, from its column
 * type, so the per-row work is a NULL check and a delegate call. WriteAll then advances the reader
 * up to a row limit, checking a cancellation callback between rows. Every field reads from the
 * shared Reader and writes into the shared Writer of its table serializer. Large objects are
 * copied in chunks, strings may be cut to a maximum length, and overflow or cast errors are
 * rethrown with the table, column and row.
 */
using Jaltalia.Data.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Xml;

namespace Jaltalia.Data.Server
{
  /// <summary>
  /// Class needed for optimized serialization of a <see cref="DbDataReader"/>
  /// to an <see cref="XmlWriter"/>.
  /// </summary>
  internal class DbFieldSerializer
  {
    /// <summary>
    /// Delegate picked once in the constructor from the column's type; WriteAttribute calls it for
    /// every row, so the type switch is not repeated per value.
    /// </summary>
    private readonly Action writeContent;
    /// <summary>
    /// The possibly encoded name of the field.
    /// </summary>
    /// <remarks>
    /// Needed for SAP BP queries where fields start with $.
    /// </remarks>
    internal string FieldName { get; }
    /// <summary>
    /// The name of the field before encoding.
    /// </summary>
    /// <remarks>
    /// Used in diagnostic messages.
    /// </remarks>
    private readonly string realFieldName;
    /// <param name="tableSerializer">The table serializer.</param>
    /// <param name="ordinal">The zero based column ordinal of the field.</param>
    internal DbFieldSerializer(DbTableSerializer tableSerializer, int ordinal, bool shouldEncodeAttributeNames)
    {
      // TableSerializer and Ordinal must be set before GetWriteContentAction runs below, because
      // the write actions and IsLobType read them. That method is virtual and called from this
      // constructor, so an override runs before any constructor body of a derived class.
      TableSerializer = tableSerializer;
      Ordinal = ordinal;
      realFieldName = tableSerializer.Reader.GetName(ordinal);
      if (shouldEncodeAttributeNames)
      {
        // With encoding on, the attribute name comes from the ordinal alone, and the column name
        // is kept only in realFieldName for messages.
        FieldName = DataAccessContract.EncodeAttributeName(ordinal);
      }
      else
      {
        FieldName = realFieldName;
        // Without encoding, the column name becomes the XML attribute name, so a column the checks
        // treat as unnamed or blank raises a SyntaxErrorException carrying its ordinal.
        if (FieldName.IsNullOrEmpty() ||
          ((!shouldEncodeAttributeNames) && FieldName.IsNullOrWhiteSpace()))
        {
          throw new SyntaxErrorException(ServerErrors.ColumnHasNoName.FormatWith(ordinal));
        }
        // A leading '$' cannot start an XML name, so it is replaced: "$Code" becomes "_Code". Only
        // the first character changes.
        if (FieldName[0] == '$')
        {
          FieldName = '_' + FieldName.Substring(1);
        }
      }
      var fieldType = tableSerializer.Reader.GetFieldType(ordinal);
      writeContent = GetWriteContentAction(fieldType);
    }

    /// <summary>
    /// Shared by all fields of one result set; it supplies the reader, the writer, the limits and
    /// the cancellation check.
    /// </summary>
    protected DbTableSerializer TableSerializer { get; }

    /// <summary>The zero based column ordinal of the field.</summary>
    protected int Ordinal { get; }

    /// <summary>
    /// True when the provider-specific type of this column is one of the table's LobTypes; such
    /// columns are copied in chunks rather than read whole.
    /// </summary>
    private bool IsLobType => TableSerializer.LobTypes.Contains(TableSerializer.Reader.GetProviderSpecificFieldType(Ordinal));

    /// <summary>
    /// Chooses the write action by TypeCode. Single and Double both go through WriteDouble. Strings
    /// use chunked, truncating or plain writing, in that order of preference. Types without their
    /// own TypeCode case fall to LOB bytes, Guid, TimeSpan or a generic invariant-culture
    /// conversion.
    /// </summary>
    protected virtual Action GetWriteContentAction(Type fieldType)
    {
      switch (Type.GetTypeCode(fieldType))
      {
        case TypeCode.Boolean: return WriteBoolean;
        case TypeCode.Byte: return WriteByte;
        case TypeCode.Char: return WriteChar;
        case TypeCode.DateTime: return WriteDateTime;
        case TypeCode.Decimal: return WriteDecimal;
        case TypeCode.Single: return WriteDouble;
        case TypeCode.Double: return WriteDouble;
        case TypeCode.Int16: return WriteInt16;
        case TypeCode.Int32: return WriteInt32;
        case TypeCode.Int64: return WriteInt64;
        case TypeCode.String:
          if (IsLobType)
          {
            return WriteChars;
          }
          else if (TableSerializer.MaxStringLength < int.MaxValue)
          {
            return WriteStringMaxLength;
          }
          else
          {
            return WriteString;
          }
        default:
          if (IsLobType)
          {
            return WriteBytes;
          }
          else if (fieldType == typeof(Guid))
          {
            return WriteGuid;
          }
          else if (fieldType == typeof(TimeSpan))
          {
            return WriteTimeSpan;
          }
          else
          {
            return WriteOther;
          }
      }
    }

    private void WriteBoolean()
    {
      TableSerializer.Writer.WriteString(XmlConvert.ToString(TableSerializer.Reader.GetBoolean(Ordinal)));
    }

    private void WriteByte()
    {
      TableSerializer.Writer.WriteString(XmlConvert.ToString(TableSerializer.Reader.GetByte(Ordinal)));
    }

    private void WriteChar()
    {
      TableSerializer.Writer.WriteString(XmlConvert.ToString(TableSerializer.Reader.GetChar(Ordinal)));
    }

    private void WriteDateTime()
    {
      // RoundtripKind keeps the DateTimeKind: UTC values end in 'Z', local values carry their
      // offset, and unspecified ones have neither.
      TableSerializer.Writer.WriteString(XmlConvert.ToString(TableSerializer.Reader.GetDateTime(Ordinal), XmlDateTimeSerializationMode.RoundtripKind));
    }

    private void WriteDecimal()
    {
      TableSerializer.Writer.WriteString(XmlConvert.ToString(TableSerializer.Reader.GetDecimal(Ordinal)));
    }

    private void WriteDouble()
    {
      // The value is converted to decimal, so it is written in plain digits without an exponent.
      // NaN, infinities and magnitudes beyond decimal's range throw OverflowException, which
      // WriteAttribute rewraps.
      TableSerializer.Writer.WriteString(XmlConvert.ToString((Decimal)TableSerializer.Reader.GetDouble(Ordinal)));
    }

    private void WriteInt16()
    {
      TableSerializer.Writer.WriteString(XmlConvert.ToString(TableSerializer.Reader.GetInt16(Ordinal)));
    }

    private void WriteInt32()
    {
      TableSerializer.Writer.WriteString(XmlConvert.ToString(TableSerializer.Reader.GetInt32(Ordinal)));
    }

    private void WriteInt64()
    {
      TableSerializer.Writer.WriteString(XmlConvert.ToString(TableSerializer.Reader.GetInt64(Ordinal)));
    }

    private void WriteChars()
    {
      // Copies a long text column chunk by chunk so it is never built as one string.
      long dataIndex = 0;
      var buffer = Io.IoHelper.Rent<char>(65536);
      try
      {
        // Each read asks for at most MaxStringLength characters. With a limit of 100, the first
        // read asks for 100 characters; because 100 is below the buffer length, the loop stops
        // after writing them.
        var length = Math.Min(buffer.Length, TableSerializer.MaxStringLength);
        while (true)
        {
          var charCount = TableSerializer.Reader.GetChars(Ordinal, dataIndex, buffer, 0, length);
          // No more data, or a cancellation, ends the attribute with what has been written so far.
          if (charCount == 0 || TableSerializer.WasCanceled)
          {
            break;
          }
          // Clips the last chunk so the total never passes MaxStringLength.
          if (dataIndex + charCount > TableSerializer.MaxStringLength)
          {
            charCount = TableSerializer.MaxStringLength - dataIndex;
          }
          TableSerializer.Writer.WriteChars(buffer, 0, (int)charCount);
          // A chunk shorter than the buffer is the last one; a full chunk moves dataIndex on and
          // reads again.
          if (charCount < buffer.Length)
          {
            break;
          }
          dataIndex += charCount;
        }
      }
      finally
      {
        // The rented buffer goes back to the pool even when a read or write throws.
        Io.IoHelper.Return(buffer, true);
      }
    }

    private void WriteStringMaxLength()
    {
      // Values longer than MaxStringLength are shortened with Left; a null from the reader is
      // passed to the writer as it is.
      var value = TableSerializer.Reader.GetString(Ordinal);
      if (value != null && TableSerializer.MaxStringLength < int.MaxValue && value.Length > TableSerializer.MaxStringLength)
      {
        value = value.Left(TableSerializer.MaxStringLength);
      }
      TableSerializer.Writer.WriteString(value);
    }

    private void WriteString()
    {
      TableSerializer.Writer.WriteString(TableSerializer.Reader.GetString(Ordinal));
    }

    private void WriteBytes()
    {
      int numOfBytes;
      const int bufferSize = 65536;
      int dataIndex = 0;
      long lengthWritten = 0;
      // Calling GetBytes with a null buffer returns the field length without copying data.
      var lengthToWrite = (int)TableSerializer.Reader.GetBytes(Ordinal, 0, null, 0, 0);
      if (lengthToWrite <= 0)
      {
        // A value of length zero or less gets only the four-byte length prefix, and no buffer is
        // rented.
        TableSerializer.Writer.WriteBase64(BitConverter.GetBytes(lengthToWrite), 0, 4);
        return;
      }
      var buffer = Io.IoHelper.Rent<byte>(bufferSize);
      try
      {
        // The base64 output starts with the length as four bytes in the machine's byte order,
        // followed by the data in the same base64 run.
        TableSerializer.Writer.WriteBase64(BitConverter.GetBytes(lengthToWrite), 0, 4);
        while (true)
        {
          numOfBytes = (int)TableSerializer.Reader.GetBytes(Ordinal, dataIndex, buffer, 0, buffer.Length);
          if (numOfBytes == 0 || TableSerializer.WasCanceled)
          {
            break;
          }
          TableSerializer.Writer.WriteBase64(buffer, 0, numOfBytes);
          lengthWritten += numOfBytes;
          // Example with a 65536-byte buffer: 70000 bytes are read first as 65536, which fills the
          // buffer, so reading continues at index 65536. The next read returns 4464, which is
          // short and ends the loop.
          if (numOfBytes < buffer.Length)
          {
            break;
          }
          dataIndex += numOfBytes;
        }
        // The bytes written must equal the announced length. A cancellation between chunks also
        // leaves them unequal and ends in this exception, which WriteAttribute does not rewrap.
        if (lengthToWrite != lengthWritten)
        {
          throw new System.IO.InvalidDataException(ServerErrors.WrongBinarySizeForecast.FormatWith(lengthToWrite, lengthWritten));
        }
      }
      finally
      {
        Io.IoHelper.Return(buffer, true);
      }
    }

    private void WriteGuid()
    {
      TableSerializer.Writer.WriteString(XmlConvert.ToString(TableSerializer.Reader.GetGuid(Ordinal)));
    }

    private void WriteTimeSpan()
    {
      // Uses the table's TimeSpan reader, which throws NotSupportedException unless one was
      // supplied.
      TableSerializer.Writer.WriteString(XmlConvert.ToString(TableSerializer.GetTimeSpan(TableSerializer.Reader, Ordinal)));
    }

    private void WriteOther()
    {
      // Any other type is read as an object and converted with the invariant culture, so its text
      // does not depend on the server's culture.
      TableSerializer.Writer.WriteString(Convert.ToString(TableSerializer.Reader.GetValue(Ordinal), System.Globalization.CultureInfo.InvariantCulture));
    }

    /// <exception cref="OverflowException">Oracle: The data value is too large to be read as this data type!
    /// The specified cast operation caused an overflow.</exception>
    internal void WriteAttribute()
    {
      // Writes one attribute, named FieldName; WriteRow calls this only for values that are not
      // NULL.
      TableSerializer.Writer.WriteStartAttribute(this.FieldName);
      try
      {
        writeContent();
      }
      catch (OverflowException ex)
      {
        // Overflow and cast failures from the typed getters are rethrown with the table, the real
        // column name and the zero-based row number.
        throw ex.WrapWithMessage(ServerErrors.ErrorReadingField.FormatWith(TableSerializer, realFieldName, TableSerializer.RowNumber, ex.Message));
      }
      catch (InvalidCastException ex)
      {
        throw ex.WrapWithMessage(ServerErrors.ErrorReadingField.FormatWith(TableSerializer, realFieldName, TableSerializer.RowNumber, ex.Message));
      }
      finally
      {
        // A writer in the Error state throws on any further call, so closing the attribute then
        // would hide the original exception.
        if (TableSerializer.Writer.WriteState != WriteState.Error)
        {
          TableSerializer.Writer.WriteEndAttribute();
        }
      }
    }
  }

  /// <summary>
  /// Holds the reader, the writer and the per-table settings, and writes one element per row.
  /// </summary>
  internal sealed class DbTableSerializer
  {
    /// <summary>
    /// The name of the <see cref="XmlWriter"/> element to create for each row.<br />
    /// For SAP BP this always is <c>'Row'</c>.
    /// </summary>
    private readonly string elementName;
    /// <summary>
    /// Function to check for cancellation.
    /// </summary>
    private readonly Func<bool> wasCanceled;
    /// <summary>
    /// The reader ordinal of each entry in <see cref="Fields"/>, at the same position.
    /// </summary>
    private readonly List<int> fieldOrdinals;

    /// <summary>
    /// One serializer per distinct column name, in reader order.
    /// </summary>
    internal IList<DbFieldSerializer> Fields { get; }

    /// <summary>
    /// Zero-based index of the row being written; after WriteAll it equals the number of rows
    /// written.
    /// </summary>
    internal int RowNumber { get; private set; }

    internal DbDataReader Reader { get; private set; }

    internal XmlWriter Writer { get; private set; }

    internal ICollection<Type> LobTypes { get; private set; }

    internal int MaxStringLength { get; private set; }

    internal Func<DbDataReader, int, TimeSpan> GetTimeSpan { get; }

    /// <summary>
    /// Calls the cancellation callback on every read, so a cancellation is noticed between rows and
    /// between LOB chunks.
    /// </summary>
    internal bool WasCanceled => wasCanceled.Invoke();

    internal DbTableSerializer(DbDataReader dataReader, XmlWriter xmlWriter, ICollection<Type> lobTypes, string elementName, int maxStringLength, Func<DbTableSerializer, int, bool, DbFieldSerializer> createFieldSerializer, Func<DbDataReader, int, TimeSpan> getTimeSpan, Func<bool> wasCanceled, bool shouldEncodeAttributeNames)
    {
      this.elementName = elementName;
      Reader = dataReader;
      Writer = xmlWriter;
      LobTypes = lobTypes;
      MaxStringLength = maxStringLength;
      // Without a supplied reader, a TimeSpan column fails only when a value is written, not when
      // the serializers are built.
      GetTimeSpan = getTimeSpan ?? ((_, __) =>
      {
        throw new NotSupportedException("Serializing TimeSpan is not supported!");
      });
      this.wasCanceled = wasCanceled;
      if (createFieldSerializer is null)
      {
        // Without a factory, plain DbFieldSerializer instances are made; a caller can pass a
        // factory that returns a derived serializer.
        createFieldSerializer = CreateFieldSerializer;
      }
      Fields = new List<DbFieldSerializer>(dataReader.FieldCount);
      fieldOrdinals = new List<int>(dataReader.FieldCount);
      // When names repeat, only the first column with that name is serialized. The set uses the
      // default case-sensitive comparison, so "Id" and "ID" both stay.
      ISet<string> duplicationDetector = new HashSet<string>();
      for (int ordinal = 0; ordinal < dataReader.FieldCount; ordinal++)
      {
        if (duplicationDetector.Add(dataReader.GetName(ordinal)))
        {
          Fields.Add(createFieldSerializer(this, ordinal, shouldEncodeAttributeNames));
          // Keeps each field's reader ordinal at the same position as its serializer, because once
          // duplicates are skipped the list index no longer equals the ordinal.
          fieldOrdinals.Add(ordinal);
        }
      }
    }

    private static DbFieldSerializer CreateFieldSerializer(DbTableSerializer tableSerializer, int ordinal, bool shouldEncodeAttributeNames)
    {
      return new DbFieldSerializer(tableSerializer, ordinal, shouldEncodeAttributeNames);
    }

    internal int WriteAll(int maxRecordCount)
    {
      RowNumber = 0;
      // The count is tested before Read, so no row past the limit is consumed; with maxRecordCount
      // 0 the reader is not advanced at all. Cancellation is tested after Read, so a cancelled
      // call leaves one row read but not written.
      while (RowNumber < maxRecordCount && Reader.Read() && !WasCanceled)
      {
        WriteRow();
        RowNumber++;
      }
      return RowNumber;
    }

    private void WriteRow()
    {
      Writer.WriteStartElement(elementName);
      try
      {
        for (int recordFieldNumber = 0; recordFieldNumber < Fields.Count; recordFieldNumber++)
        {
          // The NULL check uses the reader ordinal of each field; NULL columns are omitted
          // rather than written as empty attributes.
          if (!Reader.IsDBNull(fieldOrdinals[recordFieldNumber]))
          {
            Fields[recordFieldNumber].WriteAttribute();
          }
        }
      }
      finally
      {
        // As in WriteAttribute, the element is not closed on a writer in the Error state, which
        // would throw over the original exception.
        if (Writer.WriteState != WriteState.Error)
        {
          Writer.WriteEndElement();
        }
      }
    }

    /// <summary>
    /// Formatting this object in the field error messages shows the row element name.
    /// </summary>
    public override string ToString()
    {
      return elementName ?? base.ToString();
    }
  }
}
