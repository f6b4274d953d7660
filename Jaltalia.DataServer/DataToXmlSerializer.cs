/*
 * Writes the rows of a data reader as XML by creating a DbTableSerializer per call, passing it the
 * large-object types and the three callbacks held since construction. One overload wraps the rows
 * in a DataTable element and applies caller-set limits. The other names each row after a table's
 * identifier and writes without limits.
 */
using Jaltalia.Data.Interfaces;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Xml;

namespace Jaltalia.Data.Server
{
	public sealed class DataToXmlSerializer : IDataToXmlSerializer
	{
		internal DataToXmlSerializer(ICollection<Type> lobTypes,
			Func<DbTableSerializer, int, bool, DbFieldSerializer> createFieldSerializer,
			Func<DbDataReader, int, TimeSpan> getTimeSpan, Func<bool> wasCanceled)
		{
			this.lobTypes = lobTypes;
			this.createFieldSerializer = createFieldSerializer;
			this.getTimeSpan = getTimeSpan;
			this.wasCanceled = wasCanceled;
		}

		public int WriteDataReader(DbDataReader dataReader, XmlWriter xmlWriter, int maxRecordCount, int maxStringLength, bool shouldEncodeAttributeNames)
		{
			if (dataReader == null)
				throw new ArgumentNullException(nameof(dataReader));
			if (xmlWriter == null)
				throw new ArgumentNullException(nameof(xmlWriter));

			const string ElementName = "DataTable";
			// The wrapping element is opened before any row is written and closed after WriteAll
			// returns; if WriteAll throws, the writer is left inside the open element.
			xmlWriter.WriteStartElement(ElementName);
			var dbTableSerializer = new DbTableSerializer(dataReader, xmlWriter, lobTypes, "DataRow",
				maxStringLength, createFieldSerializer, getTimeSpan, wasCanceled, shouldEncodeAttributeNames);
			int result = dbTableSerializer.WriteAll(maxRecordCount);
			xmlWriter.WriteEndElement();
			return result;
		}

		public int WriteDataReader(DbDataReader dataReader, XmlWriter xmlWriter, MetaTable metaTable)
		{
			if (dataReader == null)
				throw new ArgumentNullException(nameof(dataReader));
			if (xmlWriter == null)
				throw new ArgumentNullException(nameof(xmlWriter));
			if (metaTable == null)
				throw new ArgumentNullException(nameof(metaTable));

			// Rows take the table identifier as their element name, with no wrapping element, no
			// record or string-length cap and no attribute-name encoding.
			var dbTableSerializer = new DbTableSerializer(dataReader, xmlWriter, lobTypes, metaTable.TableIdentifier,
				int.MaxValue, createFieldSerializer, getTimeSpan, wasCanceled, false);
			return dbTableSerializer.WriteAll(int.MaxValue);
		}

		private readonly ICollection<Type> lobTypes;
		private readonly Func<DbTableSerializer, int, bool, DbFieldSerializer> createFieldSerializer;
		private readonly Func<DbDataReader, int, TimeSpan> getTimeSpan;
		private readonly Func<bool> wasCanceled;
	}
}
