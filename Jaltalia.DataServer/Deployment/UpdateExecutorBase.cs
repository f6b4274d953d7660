/*
 * Applies file-based value updates to single database rows over one open connection. Execute reads
 * a script and treats each line starting with "@" as the path of a data file. ExecuteCore turns
 * that path into an UPDATE: the folder layout gives schema and table, the file name gives key
 * column, key value and target column, and the file content becomes the new value. The parser
 * writes the SQL into the shared command, and any update that does not hit exactly one row throws.
 * Dispose releases the command and then the connection.
 */
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Data.Common;
using System.Collections.Generic;

using Jaltalia.Diagnostics;
using Jaltalia.Data.Interfaces;

namespace Jaltalia.Data.Server.Deployment
{
    internal abstract class UpdateExecutorBase : IDisposable
    {
        #region Members

        private readonly DbConnection connection;
        private readonly DbCommand command;
        private readonly string databaseName;
        private readonly SqlParserBase parser;
        private readonly Action<string> scriptExecuting;
        private readonly Func<DbCommand, int> execute;

        #endregion

        #region Enums

        /// <summary>
        /// Marks the role an UpdateMetaColumn plays, so ExecuteCore can find the optional stamp
        /// columns.
        /// </summary>
        private enum FieldKind { PrimaryKey, Lob, LastChangeUser, LastChangeDate }

        #endregion

        #region Classes
        
        /// <summary>
        /// Derives the table from the data file path. The schema is the name of the directory two
        /// levels above the file's directory, and the table is that directory itself. For example,
        /// .../SALES/x/ORDERS/ID=42_NOTE.txt gives schema SALES and table ORDERS.
        /// </summary>
        private sealed class UpdateMetaTable : MetaTable
        {
            internal UpdateMetaTable(string databaseName, FileInfo file, string primaryKeyColumn, string valueColumn)
            {
                var schemaName = file.Directory!.Parent!.Parent!.Name;
                var tableName = file.Directory!.Name;
                this.Identifier = new TableIdentifier(databaseName, schemaName, tableName);

                var columns = new List<MetaColumn>
                {
                    new UpdateMetaColumn(primaryKeyColumn, typeof(string), 50, FieldKind.PrimaryKey),
                    new UpdateMetaColumn(valueColumn, typeof(string), 0, FieldKind.Lob),
                };

                var metaData = new FileInfo(Path.Combine(file.DirectoryName!, "MetaData.txt"));
                if (metaData.Exists)
                {
                    // MetaData.txt beside the data file holds Key=Value lines, where
                    // LastChangeUser and LastChangeDate name the columns to stamp. Each line needs
                    // an '=' and each key may appear only once, or building the dictionary throws.
                    var metaValues = File.ReadAllLines(metaData.FullName)
                        .Select(metaLine => new { metaLine, metaLineItems = metaLine.Split('=') })
                        .Select(a => new 
                        { 
                            key = a.metaLineItems[0], 
                            value = a.metaLineItems[1] 
                        }).ToDictionary(item => item.key, item => item.value);

                    if (metaValues.TryGetValue(nameof(FieldKind.LastChangeUser), out var lastChangeUser))
                    {
                        columns.Add(new UpdateMetaColumn(lastChangeUser, typeof(string), 150, FieldKind.LastChangeUser));
                    }

                    if (metaValues.TryGetValue(nameof(FieldKind.LastChangeDate), out var lastChangeDate))
                    {
                        columns.Add(new UpdateMetaColumn(lastChangeDate, typeof(DateTime), 4, FieldKind.LastChangeDate));
                    }
                }

                this.InternalColumns = columns;
            }

            /// <summary>
            /// Returns the first column with the given role; only the stamp columns may be missing.
            /// </summary>
            internal bool TryGetColumn(FieldKind fieldKind, [MaybeNullWhen(false), NotNullWhen(true)] out MetaColumn metaColumn)
            {
                metaColumn = this.InternalColumns.OfType<UpdateMetaColumn>().FirstOrDefault(column => column.FieldKind == fieldKind);
                return metaColumn is not null;
            }

            private sealed class UpdateMetaColumn : MetaColumn
            {
                internal FieldKind FieldKind { get; }
                internal UpdateMetaColumn(string name, Type dataType, int length, FieldKind fieldKind)
                {
                    this.Name = name;
                    this.DataType = dataType;
                    this.Length = length;
                    this.FieldKind = fieldKind;
                }
            }
        }

        #endregion

        /// <summary>
        /// Opens the connection at once, or hands it to connect when that is given. Execute
        /// defaults to ExecuteNonQuery, and both hooks let derived classes replace the provider
        /// calls. The single command is bound to the parser, so every update reuses it.
        /// </summary>
        protected UpdateExecutorBase(
            DbProviderFactory factory, string databaseName, string connectionString, 
            SqlParserBase parser, Action<string> scriptExecuting, 
            Action<DbConnection>? connect = null, Func<DbCommand, int>? execute = null)
        {
            this.connection = JaltaliaAssert.IsNotNull(factory.CreateConnection(), "factory.CreateConnection()");
            this.connection.ConnectionString = connectionString;
            if (connect == null)
            {
                this.connection.Open();
            }
            else
            {
                connect(this.connection);
            }
            this.command = JaltaliaAssert.IsNotNull(factory.CreateCommand(), "factory.CreateCommand()");
            this.command.Connection = this.connection;
            this.databaseName = databaseName;
            this.parser = parser;
            this.scriptExecuting = scriptExecuting;
            this.execute = execute ?? (c => c.ExecuteNonQuery());
            parser.Command = this.command;
        }

        /// <summary>
        /// Lines not starting with "@" are ignored. The result counts the data files applied, since
        /// each ExecuteCore call returns 1 on success or 0 when the parser produced no command.
        /// </summary>
        public int Execute(FileInfo script)
        {
            var result = 0;
            this.scriptExecuting($"Executing '{script.Name}'");
            foreach (var line in File.ReadAllLines(script.FullName).Where(item => item.StartsWith("@", StringComparison.Ordinal)))
            {
                result += this.ExecuteCore(line);
            }
            return result;
        }

        private int ExecuteCore(string line)
        {
            // Drops the leading "@". For ID=42_NOTE.txt the name splits into "ID=42" and "NOTE",
            // giving key column ID, key value 42 and value column NOTE; the last '_' part is
            // always the value column.
            var file = new FileInfo(line[1..]);
            var fileName = Path.GetFileNameWithoutExtension(file.Name);
            var fileNameParts = fileName.Split('_');
            var conditionLiteralParts = fileNameParts[0].Split('=');
            var valueLiteral = fileNameParts.Last();

            var metaTable = new UpdateMetaTable(this.databaseName, file, conditionLiteralParts[0], valueLiteral);
            var table = new UpdateTable(metaTable.Identifier);
            var update = table.AddObject(UpdateKind.Update);
            var condition = update.AddColumn(conditionLiteralParts[0]);

            // The key column only filters the row and is never changed.
            condition.Value = conditionLiteralParts[1];
            condition.IsPrimaryKey = true;
            condition.UseInWhereClause = true;
            condition.ChangeValue = false;

            var valueColumn = update.AddColumn(valueLiteral);
            // The whole file content, read as text, becomes the new value.
            valueColumn.NewValue = File.ReadAllText(file.FullName);

            if (metaTable.TryGetColumn(FieldKind.LastChangeDate, out var lastChangeDateColumn))
            {
                var newColumn = update.AddColumn(lastChangeDateColumn.Name);
                newColumn.NewValue = EnvironmentHelper.Now;
            }
            if (metaTable.TryGetColumn(FieldKind.LastChangeUser, out var lastChangeUserColumn))
            {
                var newColumn = update.AddColumn(lastChangeUserColumn.Name);
                newColumn.NewValue = EnvironmentHelper.UserPrincipalName;
            }

            // Parameters from the previous line are cleared because the command is shared.
            this.command.Parameters.Clear();
            var commandText = this.parser.GenerateUpdateCommand(update, this.parser.GetTableName(table), metaTable);
            if (commandText == null)
            {
                return 0;
            }
            this.command.CommandText = commandText.ToString();
            this.scriptExecuting($"Executing '{file.Name}': {this.command.CommandText}");
            var stopwatch = Stopwatch.StartNew();
            int updated = this.execute(this.command);
            stopwatch.Stop();
            this.scriptExecuting($"{updated} row updated");
            this.scriptExecuting(stopwatch.Elapsed.ToString());

            // Zero rows or several rows both abort the whole script with an exception built by the
            // parser; only exactly one row counts as success.
            switch (updated)
            {
                case 0:
                    throw this.parser.CreateNoRecordsFound(metaTable.Identifier.DatabaseName, table, update);
                case 1:
                    break;
                default:
                    throw this.parser.CreateTooManyRecordsFound(metaTable.Identifier.DatabaseName, table, update);
            }
            return 1;
        }

        #region IDisposable Support

        public void Dispose()
        {
            this.command.Dispose();
            this.connection.Dispose();
        }
        #endregion
    }
}
