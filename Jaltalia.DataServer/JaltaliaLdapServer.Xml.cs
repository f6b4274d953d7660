using System;
using System.Xml;
using Jaltalia.Data.Interfaces;

namespace Jaltalia.Data.Server
{
    public sealed partial class JaltaliaLdapServer
    {
        private static readonly DataToXmlSerializer dataSerializer = new DataToXmlSerializer(new[] { typeof(byte[]) }, null, null, () => false);

        /// <summary>
        /// Runs the search as <see cref="QueryData(QueryDataParameter)"/> does and writes the found
        /// entries like the other servers write a query result.
        /// </summary>
        public int QueryData(QueryDataParameter query, XmlWriter writer)
        {
            using (var table = QueryData(query))
            using (var reader = table.CreateDataReader())
            {
                return dataSerializer.WriteDataReader(reader, writer, query.MaxRecordCount ?? int.MaxValue, query.MaxStringLength ?? int.MaxValue, query.ShouldEncodeAttributeNames);
            }
        }
    }
}
