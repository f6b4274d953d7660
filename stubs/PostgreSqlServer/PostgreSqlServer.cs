// Stands in for SQL Server (SqlServerBase, FiliusSqlServer) as the data server's database: PostgreSQL through
// Npgsql. Configured as serverObjectName="Jaltalia.Data.Server.PostgreSqlServer, Jaltalia.PostgreSqlServer".
using System.Data;
using System.Data.Common;
using System.Globalization;
using Jaltalia.Configuration.DataAccessServer;
using Jaltalia.Data.Interfaces;
using Jaltalia.Data.Server.Locking;
using Jaltalia.ServiceModel;
using Npgsql;

namespace Jaltalia.Data.Server
{
    /// <summary>
    /// A <see cref="JaltaliaDbServerBase"/> over PostgreSQL. It reports itself as SQL Server, so clients write SQL
    /// Server's dialect, which <see cref="PostgreSqlParser.Adapt"/> turns into PostgreSQL's before each execution.
    /// </summary>
    [DatabaseType(DatabaseType.SqlServer)]
    public class PostgreSqlServer : JaltaliaDbServerBase
    {
        /// <summary>Canceled by the client (query_canceled).</summary>
        private const string QueryCanceled = "57014";

        /// <summary>Undefined function: called with parameters the function no longer has.</summary>
        private const string UndefinedFunction = "42883";

        /// <summary>
        /// The columns of a table or view in the layout of <see cref="Internal.MetaField"/>: types as .NET type
        /// names, lengths in characters or decimal digits, defaults without their casts (none for date and binary columns), the place in the primary key
        /// (else in the first unique key), identity and generated columns outside the key as calculated. {0} takes
        /// the COMMENTS column for extended metadata.
        /// </summary>
        private const string MetaTableSql =
            "with k as (select kc.column_name, kc.ordinal_position - 1 as key_index from information_schema.key_column_usage kc" +
            "\r\n  where (kc.constraint_schema, kc.constraint_name) = (select tc.constraint_schema, tc.constraint_name from information_schema.table_constraints tc" +
            "\r\n    where tc.table_schema = @SCHEMA and tc.table_name = @TABLE_NAME and tc.constraint_type in ('PRIMARY KEY', 'UNIQUE')" +
            "\r\n    order by tc.constraint_type, tc.constraint_name limit 1))" +
            "\r\nselect c.column_name as COLUMN_NAME," +
            "\r\n  case when c.data_type in ('smallint', 'integer', 'bigint') then 'System.Int64'" +
            "\r\n    when c.data_type = 'numeric' then case when c.numeric_scale = 0 and c.numeric_precision < 19 then 'System.Int64' else 'System.Decimal' end" +
            "\r\n    when c.data_type in ('real', 'double precision') then 'System.Double'" +
            "\r\n    when c.data_type = 'boolean' then 'System.Boolean'" +
            "\r\n    when c.data_type like 'date%' or c.data_type like 'time%' then 'System.DateTime'" +
            "\r\n    when c.data_type = 'bytea' then 'System.Byte[]'" +
            "\r\n    when c.data_type = 'uuid' then 'System.Guid'" +
            "\r\n    else 'System.String' end as DATA_TYPE," +
            "\r\n  case when c.data_type = 'bytea' or c.data_type like 'date%' or c.data_type like 'time%' or c.column_default like 'nextval(%' then null" +
            "\r\n    else regexp_replace(c.column_default, '::[a-z ]+$', '') end as DATA_DEFAULT," +
            "\r\n  cast(coalesce(c.character_maximum_length, case c.data_type when 'smallint' then 5 when 'integer' then 10 when 'bigint' then 19" +
            "\r\n    when 'text' then -1 when 'bytea' then -1 else c.numeric_precision end) as int) as DATA_LENGTH," +
            "\r\n  case c.is_nullable when 'YES' then 'Y' else 'N' end as NULLABLE," +
            "\r\n  cast(coalesce(k.key_index, -1) as int) as KEY_INDEX," +
            "\r\n  cast(coalesce(c.numeric_scale, 0) as int) as DATA_SCALE,{0}" +
            "\r\n  case when c.is_generated = 'ALWAYS' or (k.key_index is null and (c.is_identity = 'YES' or c.column_default like 'nextval(%')) then 'Y' else 'N' end as CALCULATED," +
            "\r\n  case when c.collation_name is not null or c.data_type in ('text', 'character varying', 'character') then 'Y' end as CASE_SENSITIVE" +
            "\r\nfrom information_schema.columns c left join k on k.column_name = c.column_name" +
            "\r\nwhere c.table_schema = @SCHEMA and c.table_name = @TABLE_NAME" +
            "\r\norder by c.ordinal_position";

        private const string CommentsColumn =
            "\r\n  col_description(cast(quote_ident(c.table_schema) || '.' || quote_ident(c.table_name) as regclass), c.ordinal_position) as COMMENTS,";

        private const string TableSchemaNamesSql =
            "select n.nspname from pg_namespace n where exists (select 1 from pg_class c where c.relnamespace = n.oid and c.relkind in ('r', 'v', 'p', 'm'))" +
            " and n.nspname <> 'information_schema' and n.nspname not like 'pg\\_%' order by n.nspname";

        private const string SequenceSchemaNamesSql = "select distinct sequence_schema from information_schema.sequences order by sequence_schema";

        private const string TableNamesSql = "select table_name from information_schema.tables where table_schema = :SCHEMA order by table_name";

        private const string SequenceNamesSql = "select sequence_name from information_schema.sequences where sequence_schema = :SchemaName order by sequence_name";

        private const string SequenceValueSql = "select nextval(cast(:sequence as regclass))";

        private static int exceptionReviserRegistered;

        public PostgreSqlServer()
            : base(NpgsqlFactory.Instance, new PostgreSqlParser(), new[] { typeof(byte[]) }, null, (reader, ordinal) => ((NpgsqlDataReader)reader).GetTimeSpan(ordinal))
        {
            if (Interlocked.Exchange(ref exceptionReviserRegistered, 1) == 0)
            {
                ExceptionConverter.RegisterExceptionReviser<PostgresException>(ReviseException);
            }
        }

        public override DateTime DbNow => (DateTime)QueryScalar("select localtimestamp");

        protected override string DatabaseServerNameCore
            => QueryScalar("select coalesce(host(inet_server_addr()), 'localhost') || '/' || current_database()").ToString();

        protected override string TableNamesCommand => TableNamesSql;

        protected override LockProviderBase LockProviderCore => new PostgreSqlLockProvider(Connection, SqlParser.Clone(), HandleDatabaseException);

        protected override string GetSchemaNamesSql(SchemaKind schemaKind) => schemaKind switch
        {
            SchemaKind.Table => TableSchemaNamesSql,
            SchemaKind.Sequence => SequenceSchemaNamesSql,
            _ => throw new ArgumentOutOfRangeException(nameof(schemaKind)),
        };

        protected override void SetSequenceNamesSql(string schemaName) => SqlParser.PrepareCommand(SequenceNamesSql, CommandType.Text, new object[] { schemaName });

        public override object GetSequenceValue(string schemaName, string sequenceName) => QueryScalar(SequenceValueSql, new object[] { QuoteName(schemaName, sequenceName) });

        public override string GetSequenceValuesSql(string schemaName, string sequenceName, int count)
            => "select nextval('" + QuoteName(schemaName, sequenceName).Replace("'", "''") + "') from generate_series(1, " + count.ToString(CultureInfo.InvariantCulture) + ")";

        protected override void SetParameterValue(DbParameter parameter, object value, MetaTable metaTable, string columnName)
        {
            parameter.Value = value ?? DBNull.Value;
            if (value == null)
            {
                parameter.DbType = PostgreSqlParser.GetDbType(metaTable[columnName].DataType);
            }
        }

        /// <summary>An empty text comes back as null, as SQL Server's servers give it.</summary>
        protected override object ReviseScalarValue(object value)
        {
            value = base.ReviseScalarValue(value);
            return value is string { Length: 0 } ? null : value;
        }

        protected override bool WasProcedureChanged(Exception exception) => (exception as PostgresException)?.SqlState == UndefinedFunction;

        protected override void BeforeExecuteCommand(DbCommand command)
        {
            if (command.CommandType == CommandType.Text)
            {
                command.CommandText = PostgreSqlParser.Adapt(command.CommandText);
            }
        }

        protected override int ConnectCore(DbConnectionStringBuilder builder, DatabaseConfigurationElement dbConfig, ApplicationConfigurationElement appConfig, DbCommand dbCommand, DbCommand metaDbCommand)
        {
            var npgsqlBuilder = (NpgsqlConnectionStringBuilder)builder;

            // Each server owns its connection, as with SQL Server; an application's own database user replaces the
            // one of the connection string.
            npgsqlBuilder.Pooling = false;
            if (!appConfig.DbUserId.IsNullOrEmpty())
            {
                npgsqlBuilder.Username = appConfig.DbUserId;
                npgsqlBuilder.Password = appConfig.DbPassword;
            }

            base.ConnectCore(builder, dbConfig, appConfig, dbCommand, metaDbCommand);

            metaDbCommand.CommandText = MetaTableSql.FormatWith(appConfig.ExtendedMetadata ? CommentsColumn : string.Empty);
            ((NpgsqlCommand)metaDbCommand).Parameters.Add("SCHEMA", NpgsqlTypes.NpgsqlDbType.Varchar);
            ((NpgsqlCommand)metaDbCommand).Parameters.Add("TABLE_NAME", NpgsqlTypes.NpgsqlDbType.Varchar);
            metaDbCommand.Prepare();

            return Convert.ToInt32(QueryScalar("select pg_backend_pid()"), CultureInfo.InvariantCulture);
        }

        private static string QuoteName(string schemaName, string name) => "\"" + schemaName.Replace("\"", "\"\"") + "\".\"" + name.Replace("\"", "\"\"") + "\"";

        private static Exception ReviseException(PostgresException exception, UpdateRecordInformation record, string cancellationId)
            => new JaltaliaDbException(exception.Message, 0, int.TryParse(exception.SqlState, out int number) ? number : 0, exception.Where ?? string.Empty,
                string.Empty, record, cancellationId, !cancellationId.IsNullOrEmpty() && exception.SqlState == QueryCanceled);
    }
}
