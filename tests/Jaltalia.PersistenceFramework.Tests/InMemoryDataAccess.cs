using System.Globalization;
using System.Text;
using System.Xml;
using Jaltalia.Data.Interfaces;

namespace Jaltalia.PersistenceFramework.Tests
{
    /// <summary>
    /// Data access of the tests: tables held in memory, rows as column/value texts; applies the updates it gets.
    /// </summary>
    internal sealed class InMemoryDataAccess : IPersistenceDataAccess
    {
        internal const string Database = "SqlTest";
        private readonly Dictionary<string, (string Xml, string[] Key, List<Dictionary<string, string>> Rows)> tables = new();

        internal List<UpdateDatabase> Updates { get; } = new();

        /// <summary>Defines a table; columns are name/type pairs, the key columns come first.</summary>
        internal void AddTable(string schema, string table, int keyCount, params (string Name, Type Type)[] columns)
        {
            var xml = new StringBuilder($"<MetaTable><TableIdentifier DatabaseName=\"{Database}\" SchemaName=\"{schema}\" TableName=\"{table}\"/>");
            for (int i = 0; i < columns.Length; i++)
                xml.Append($"<MetaColumn Name=\"{columns[i].Name}\" DataType=\"{columns[i].Type.FullName}\" DefaultValue=\"\" Length=\"50\" LogChanges=\"0\" Nullable=\"{(i >= keyCount ? "true" : "false")}\" PrimaryKeyIndex=\"{(i < keyCount ? i : -1)}\" Scale=\"0\"/>");
            tables[new TableIdentifier(Database, schema, table).Identifier] = (xml.Append("</MetaTable>").ToString(), columns.Take(keyCount).Select(c => c.Name).ToArray(), new List<Dictionary<string, string>>());
        }

        internal List<Dictionary<string, string>> Rows(string schema, string table) => tables[new TableIdentifier(Database, schema, table).Identifier].Rows;

        public IList<DatabaseDetails> Databases { get; } = new[] { new DatabaseDetails(Database, false, false, DatabaseType.SqlServer, "local", Database) };

        public void QueryObjects(Action<XmlReader> objectDeserializationCallback, Action<MetaTable> metadataCallback, ICollection<QueryObjectsParameter> parameters)
        {
            foreach (var parameter in parameters)
            {
                var id = parameter.TableIdentifier.Identifier;
                var table = tables[id];
                if (parameter.MetadataOption != MetadataOption.ExcludeMetadata)
                    metadataCallback(MetaTable.FromXml(table.Xml));
                if (parameter.MetadataOption == MetadataOption.OnlyMetadata)
                    continue;
                var rows = table.Rows.Where(row => parameter.Parameters.All(p => row.TryGetValue(p.Key, out var v) && v == Text(p.Value))).ToList();
                if (rows.Count == 0)
                    continue;
                var xml = new StringBuilder("<root>");
                foreach (var row in rows)
                    xml.Append('<').Append(id).Append(string.Concat(row.Select(c => $" {c.Key}=\"{System.Security.SecurityElement.Escape(c.Value)}\""))).Append("/>");
                using var reader = XmlReader.Create(new StringReader(xml.Append("</root>").ToString()));
                reader.ReadToFollowing(id);
                objectDeserializationCallback(reader);
            }
        }

        public int UpdateData(ICollection<UpdateDatabase> changes, string sessionIdForReleaseLocks)
        {
            Updates.AddRange(changes);
            int count = 0;
            foreach (var table in changes.SelectMany(db => db.Tables))
            {
                var (_, key, rows) = tables[new TableIdentifier(Database, table.SchemaName, table.TableName).Identifier];
                foreach (var update in table.Objects)
                {
                    var values = update.Columns.ToDictionary(c => c.Name, c => Text(c.NewValue ?? c.Value));
                    var row = rows.FirstOrDefault(r => key.All(k => r.TryGetValue(k, out var v) && values.TryGetValue(k, out var nv) && v == nv));
                    switch (update.UpdateKind)
                    {
                        case UpdateKind.Insert: rows.Add(values); break;
                        case UpdateKind.Delete: rows.Remove(row); break;
                        default: foreach (var value in values) row[value.Key] = value.Value; break;
                    }
                    count++;
                }
            }
            return count;
        }

        private static string Text(object value) => value switch
        {
            null => null,
            bool b => b ? "1" : "0",
            DateTime d => XmlConvert.ToString(d, XmlDateTimeSerializationMode.Unspecified),
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString()
        };

        private sealed class NonClosingStream(Stream inner) : MemoryStream
        {
            public override void Write(byte[] buffer, int offset, int count) => inner.Write(buffer, offset, count);
        }

        public object GetSequenceValue(string databaseName, string schemaName, string sequenceName) => throw new NotSupportedException();
        public int ExecuteNonQuery(string databaseName, string sqlCommand, object[] sqlParameters, bool skipTransaction = false) => throw new NotSupportedException();
        /// <summary>The SQL queries asked for; they are answered with an empty result.</summary>
        internal List<QueryDataParameter> Queries { get; } = new();

        public void QueryDataStreamed(Action<Stream> readerCallback, params QueryDataParameter[] queries)
        {
            Queries.AddRange(queries);
            var stream = new MemoryStream();
            using (var writer = Jaltalia.Serialization.SerializationHelper.CreateCompressingXmlWriter(new NonClosingStream(stream)))
                writer.WriteRaw("<root><NewDataSet/></root>");
            stream.Position = 0;
            readerCallback(stream);
        }
        public T QueryScalar<T>(string database, string sqlCommand, object[] sqlParameters) => throw new NotSupportedException();
        public IPersistenceDataAccess WithCancellation(CancellationToken token) => this;
    }
}
