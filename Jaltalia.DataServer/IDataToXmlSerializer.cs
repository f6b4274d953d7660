/*
 * Contract for writing the rows of a data reader to XML, either with record-count and
 * string-length limits or shaped by a MetaTable; both overloads return an int.
 */
using System.Xml;
using System.Data.Common;

using Jaltalia.Data.Interfaces;

namespace Jaltalia.Data.Server
{
    public interface IDataToXmlSerializer
    {
        int WriteDataReader(DbDataReader dataReader, XmlWriter xmlWriter, int maxRecordCount, int maxStringLength, bool shouldEncodeAttributeNames);

        int WriteDataReader(DbDataReader dataReader, XmlWriter xmlWriter, MetaTable metaTable);
    }
}
