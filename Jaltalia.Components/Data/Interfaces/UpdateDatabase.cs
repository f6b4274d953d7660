/*
 * Collects pending changes for one database as a list of tables, each holding changed objects,
 * serialised as a data contract. Tables are appended through AddTable or folded in by Merge, which
 * joins tables that have the same schema and table name. HasChanges and HasLogValues summarise the
 * tables, and the method logger is given the first table's name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using Jaltalia.Diagnostics;

namespace Jaltalia.Data.Interfaces
{
    [DataContract(Namespace = "http://jaltalia.example/DataAccess")]
    [DebuggerDisplay("{" + nameof(DatabaseName) + "}")]
    public sealed class UpdateDatabase : IMethodLoggerAwareParameter
    {
        /// <summary>
        /// Null when there are no tables.
        /// </summary>
        string IMethodLoggerAwareParameter.RelevantName => Tables.FirstOrDefault()?.TableName;

        public UpdateDatabase() : this(string.Empty) { }

        [DataMember(Name = "tables", EmitDefaultValue = false)]
        public IList<UpdateTable> Tables { get; private set; } = new List<UpdateTable>();

        public UpdateDatabase(string databaseName)
        {
            DatabaseName = databaseName;
        }

        [DataMember(EmitDefaultValue = false)]
        public string DatabaseName { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public TimeSpan? CommandTimeout { get; set; }

        /// <summary>
        /// True as soon as any table exists, even one whose object list is empty.
        /// </summary>
        public bool HasChanges => Tables.Count > 0;

        public override string ToString()
        {
            return DatabaseName;
        }

        public UpdateTable AddTable(string schemaName, string tableName)
        {
            // There is no check for an existing table with the same names, so two calls with the
            // same names add two entries.
            var newTable = new UpdateTable { SchemaName = schemaName, TableName = tableName };
            Tables.Add(newTable);
            return newTable;
        }

        public bool HasLogValues => Tables.Any(table => table.HasLogValues);

        internal void Merge(UpdateDatabase other)
        {
            // The database names must be equal under ordinal comparison; for example, "Sales" and
            // "sales" throw.
            if (other.DatabaseName != DatabaseName)
            {
                throw new ArgumentOutOfRangeException(nameof(DatabaseName));
            }
            foreach (var item in other.Tables)
            {
                var myTable = Tables.FirstOrDefault(tableItem => tableItem.SchemaName == item.SchemaName && tableItem.TableName == item.TableName);
                if (myTable == null)
                {
                    // The other database's table instance is added without copying, so both
                    // databases then hold the same object.
                    Tables.Add(item);
                }
                else
                {
                    // A matching table is kept, and the other table's objects are added to it.
                    myTable.Objects.Add(item.Objects);
                }
            }
        }
    }
}
