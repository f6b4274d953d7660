/*
 * Builds a lookup of change-logging settings, keyed by database, then schema, then table, from the
 * rows of the Sql query, and applies it to table metadata. Initialize must run first.
 * ReviseMetaTable then finds the MetaTable's database, schema and table and copies the manual-only
 * flag and a LogChangesKind for each column. CdcTable holds the kind for each listed column, plus
 * a default for columns it does not list.
 */
using System;
using System.Data.Common;
using System.Collections.Generic;

using Jaltalia.Data.Interfaces;

namespace Jaltalia.Data.Server.ChangeDataCapture
{
    internal sealed class CdcSetup : Dictionary<string, CdcDatabase>
    {
        /// <summary>
        /// Ordinals into the Sql select list; they must follow its column order.
        /// </summary>
        private const int DbNameIndex = 0;
        private const int TableNameIndex = 1;
        private const int IndexFieldsIndex = 2;
        private const int MonitorFieldsIndex = 3;
        private const int ManualOnlyIndex = 4;

        // The literal used to monitor all fields
        private const string AllFields = "*";

        public const string Sql = @"select DBNAME, TABELLE, INDEXFELDER, MONITORFELDER, NURMANUELL from IT.LOGSETUP";

        /// <summary>
        /// Each row describes one table. Dictionary lookups use the default comparer, so names are
        /// matched case-sensitively, and naming a table twice under one schema makes schema.Add
        /// throw.
        /// </summary>
        public void Initialize(DbDataReader reader)
        {
            while (reader.Read())
            {
                var dbName = reader.GetString(DbNameIndex);
                if (!TryGetValue(dbName, out var database))
                {
                    // The database entry is created before the table name is checked, so a row
                    // with a malformed name still leaves an empty database entry.
                    Add(dbName, database = new CdcDatabase());
                }
                var tableNameParts = reader.GetString(TableNameIndex).Split('.');
                // Only names with exactly two dot-separated parts are used: "APP.ORDERS" gives
                // schema APP and table ORDERS, while "ORDERS" or "A.B.C" skips the row.
                if (tableNameParts.Length == 2)
                {
                    var schemaName = tableNameParts[0];
                    var tableName = tableNameParts[1];
                    // Only the exact value "J" turns on manual-only logging; any other value
                    // leaves it off.
                    var logOnlyManualChanges = reader.GetString(ManualOnlyIndex) == "J";
                    if (!database.TryGetValue(schemaName, out var schema))
                    {
                        database.Add(schemaName, schema = new CdcSchema());
                    }

                    var table = new CdcTable(logOnlyManualChanges);
                    schema.Add(tableName, table);

                    // Key fields are always logged, so that each log row names its record.
                    foreach (var primaryKeyFieldName in reader.GetString(IndexFieldsIndex).Split(','))
                    {
                        table[primaryKeyFieldName] = LogChangesKind.Always;
                    }

                    // A null monitor list leaves only the key fields marked Always.
                    if (!reader.IsDBNull(MonitorFieldsIndex))
                    {
                        foreach (var monitorFieldName in reader.GetString(MonitorFieldsIndex).Split(','))
                        {
                            // "*" sets the table default instead of a column entry, so every
                            // column not listed also gets Always in ReviseMetaTable.
                            if (monitorFieldName == AllFields)
                            {
                                table.DefaultChangesKind = LogChangesKind.Always;
                            }
                            else
                            {
                                table[monitorFieldName] = LogChangesKind.Always;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A table without a setup entry is left unchanged. For a listed table, each column takes
        /// its own kind if it has one, otherwise the table default, which stays
        /// default(LogChangesKind) unless "*" was given.
        /// </summary>
        public void ReviseMetaTable(MetaTable metaTable)
        {
            if (metaTable == null)
            {
                throw new ArgumentNullException(nameof(metaTable));
            }

            if (this.TryGetValue(metaTable.Identifier.DatabaseName, out var database) &&
                database.TryGetValue(metaTable.Identifier.SchemaName, out var schema) &&
                schema.TryGetValue(metaTable.Identifier.TableName, out var table))
            {
                metaTable.LogOnlyManualChanges = table.LogOnlyManualChanges;
                foreach (var column in metaTable.Columns)
                {
                    if (!table.TryGetValue(column.Name, out var changesKind))
                    {
                        changesKind = table.DefaultChangesKind;
                    }
                    column.LogChanges = changesKind;
                }
            }
        }
    }

    /// <summary>
    /// Maps column names to LogChangesKind for one table; DefaultChangesKind covers columns absent
    /// from the dictionary.
    /// </summary>
    internal sealed class CdcTable : Dictionary<string, LogChangesKind>
    {
        public bool LogOnlyManualChanges { get; }
        public LogChangesKind DefaultChangesKind { get; set; }
        public CdcTable(bool logOnlyManualChanges) => this.LogOnlyManualChanges = logOnlyManualChanges;
    }
}
