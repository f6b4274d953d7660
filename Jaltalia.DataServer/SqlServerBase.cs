using Jaltalia.Configuration.DataAccessServer;
using Jaltalia.Data.Interfaces;
using Jaltalia.Data.Server.Internal;
using Jaltalia.Data.Server.Locking;
using Jaltalia.Diagnostics;
using Jaltalia.Reflection;
using Jaltalia.ServiceModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace Jaltalia.Data.Server
{
  /// <summary>
  /// Diese Basisklasse dient zur Anbindung von SQL Server-Datenbanken.
  /// </summary>
  [DatabaseType(DatabaseType.SqlServer)]
  public abstract class SqlServerBase : JaltaliaDbServerBase
  {
    /// <summary>
    /// Die SQL-Fehlernummer für einen fehlenden Parameter.
    /// </summary>
    internal const Int32 ProcedureExpectsParameter = 201;

    /// <summary>
    /// Die SQL-Fehlernummer für ein fehlendes Recht.
    /// </summary>
    internal const Int32 PermissionDenied = 229;

    /// <summary>Der Schemaname des Systemschemas.</summary>
    private const String SystemSchemaName = "sys";

    /// <summary>
    /// Der Befehl zum Lesen des aktuellen Datums der Datenbank.
    /// </summary>
    private const String DbNowSql = "select getdate();";

    /// <summary>
    /// Der Befehl zum Lesen der aktuellen Sitzunskennung der Datenbank.
    /// </summary>
    private const String SessionIdSql = "select @@SPID;";

    /// <summary>
    /// Holt den Namen der aktuellen SQL-Serverinstanz.
    /// </summary>
    private const String DatabaseServerNameSql = "select serverproperty('ServerName');";

    /// <summary>
    /// Fehler, die, wenn sie auftreten, zwingend eine Zurücksetzung des Proxys auslösen sollen
    /// </summary>
    static readonly IList<Tuple<string, object[]>> fatalSqlServerErrorNames = new[]
    {
      Tuple.Create("CR_AllAttemptsFailed", new object[]{ null, Guid.Empty }),
      Tuple.Create("CR_UnrecoverableClient", new object[]{ Guid.Empty }),
      Tuple.Create("CR_UnrecoverableServer", new object[]{ Guid.Empty }),
      Tuple.Create("ConnectionDoomed", (object[]) null),
    };

    /// <summary>
    /// SQL-Befehlsfelder der Schemanamen.
    /// </summary>
    private const String TableSchemaNamesCommand =
      "select name" +
      "\r\nfrom sys.schemas with(nolock)" +
      "\r\nwhere schema_id in(select schema_id" +
      "\r\n                   from sys.tables with(nolock)" +
      "\r\n                   union all" +
      "\r\n                   select schema_id" +
      "\r\n                   from sys.synonyms with(nolock)" +
      "\r\n                   union all" +
      "\r\n                   select schema_id" +
      "\r\n                   from sys.views with(nolock))" +
      "\r\norder by name;";

    /// <summary>
    /// SQL-Befehlsfelder der Tabellennamen.
    /// </summary>
    private const String TableNamesSql =
      "select t.name" +
      "\r\nfrom(select schema_id, " +
      "\r\n            name" +
      "\r\n     from sys.tables with(nolock)" +
      "\r\n     union all" +
      "\r\n     select schema_id, " +
      "\r\n            name" +
      "\r\n     from sys.synonyms with(nolock)" +
      "\r\n     union all" +
      "\r\n     select schema_id, " +
      "\r\n            name" +
      "\r\n     from sys.views with(nolock)) as t" +
      "\r\ninner join sys.schemas as s with(nolock) on t.schema_id = s.schema_id" +
      "\r\nwhere s.name = :SCHEMA" +
      "\r\norder by t.name;";

    /// <summary>
    /// Wird benutzt, um für das String-Format die Spalten aus der extended_properties-Tabelle anzufordern.
    /// </summary>
    private const String ExtendedMetadataColumns =
      "\r\nltrim(rtrim(cast(e.Value as varchar(255)))) as COMMENTS,";
    /// <summary>
    /// Wird benötigt, um für das String-Format die JOINs mit der extended-properties-Tabelle bei der Anforderung Meta-Informationen über die Spalten der Tabelle hinzuzufügen.
    /// </summary>
    private const String ExtendedMetadataJoins =
      "\r\n  left outer join sys.extended_properties e with (nolock) on c.object_id = e.major_id and c.column_id = e.minor_id and e.class = 1 and e.name = 'MS_Description'";

    /// <summary>
    /// Liefert den SQL-Befehl, der ausgeführt wird, um den nächsten Wert einer Sequenz zu bekommen.
    /// </summary>
    private const String GetSequenceValueSql = "select next value for {0}.{1}";

    /// <summary>
    /// Liefert den SQL-Befehl, der ausgeführt wird, um genau count Werte einer Sequenz zu bekommen.
    /// </summary>
    /// <remarks>SQL-Server erlaubt normalerweise nur 100 rekursive Aufrufe und das hardcoded.</remarks>
    private const String GetSequenceValuesSqlTemplate =
      "with Nums as (select 1 as Num union all select Num + 1 from Nums where Num < {0})" +
      "\r\nselect next value for {1}.{2} from Nums" +
      "\r\noption (maxrecursion {0})";

    /// <summary>
    /// Liefert den SQL-Befehl, der ausgeführt wird, um die Namen der Sequenzen einer Datenbank anzufordern.
    /// </summary>
    private const String GetSequenceNamesSql = "select sq.name from sys.sequences sq" +
      "\r\n  where sq.schema_id = (select sc.schema_id from sys.schemas sc where sc.name = :SchemaName)";

    /// <summary>
    /// Liefert den SQL-Befehl, der ausgeführt wird, um die Schemanamen der Sequenzen anzufordern.
    /// </summary>
    private const String GetSequenceSchemaNamesSql = "select name from sys.schemas" +
      "\r\n  where schema_id in (select schema_id from sys.sequences)";

    /// <summary>
    /// Die Typen, die als LOB-Typen behandelt werden.
    /// </summary>
    static readonly ICollection<Type> LobTypes = new[] { typeof(SqlBinary), typeof(SqlBytes) };

    /// <summary>
    /// Liefert den Typ der Ausnahmen-Implementierung.
    /// </summary>
    private static readonly Lazy<Type> sqlExceptionBuilder = new Lazy<Type>(() => typeof(SortOrder).Assembly.GetType(typeof(SortOrder).Namespace + ".SQL", false));

    /// <summary>Der Name des Schemas, das alle Sequencen enthält, die manuell verwaltet werden.</summary>
    private readonly String legacySequenceSchemaName;

    /// <summary>Der SQL-Befehl für das Holen der Namen der Schemata der Sequenzen.</summary>
    private readonly String getAllSequenceSchemaNamesSql;

    /// <summary>Der SQL-Befehl für das Holen der Namen der Sequenzen des Legacy-Schemas.</summary>
    private readonly String getLegacySequenceNamesSql;

    /// <summary>Der Legacy-SQL-Befehl für das Holen den SQL-Befehl, der ausgeführt wird, um den nächsten Wert einer Sequenz zu bekommen.</summary>
    private readonly String getLegacySequenceValueSql;

    /// <summary>
    /// Liefert, ob Erweiterungsmetadaten benötigt werden.
    /// </summary>
    private Boolean isExtendedMetadataRequired;

    /// <summary>
    /// Liefert die Fehler, die, wenn sie auftreten, zwingend eine Zurücksetzung des Proxys auslösen sollen
    /// </summary>
    private static readonly Lazy<IList<Exception>> fatalSqlServerErrors = new Lazy<IList<Exception>>(() => fatalSqlServerErrorNames.Select(error => CreateError(error.Item1, error.Item2)).ToList());

    /// <summary>
    /// Fehlerregistrierung genau einmal pro Appdomäne
    /// </summary>
    private static Int32 exceptionRevisorInitialized;
    /// <summary>
    /// Die SQL-Metadaten für die Tabelle Dictionary, genauer der Befehl zur Bestimmung der Tabellenstruktur einer Ansicht oder Tabelle.
    /// </summary>
    private const String DictionarySqlTemplate =
      "select c.name, ic.key_ordinal - 1 as key_index into #keyfields" +
      "\r\nfrom {0}sys.index_columns ic with (nolock) inner join" +
      "\r\n  (select top 1 i.object_id, i.index_id" +
      "\r\n   from {0}sys.indexes i with (nolock)" +
      "\r\n   where i.object_id = (select t.object_id" +
      "\r\n     from {0}sys.tables t with (nolock) inner join {0}sys.schemas s with (nolock)" +
      "\r\n       on t.schema_id = s.schema_id where s.name = @SCHEMA and t.name = @TABLE_NAME)" +
      "\r\n   and ((i.is_primary_key = 1) or (i.is_unique_constraint = 1))" +
      "\r\n   order by is_primary_key desc) ix" +
      "\r\n  on ic.object_id = ix.object_id and ic.index_id = ix.index_id" +
      "\r\n  inner join {0}sys.columns c with (nolock) on c.object_id = ix.object_id and c.column_id = ic.column_id;" +
      "\r\n" +
      "\r\nif (@@rowcount = 0) -- Sonderlocke für Views" +
      "\r\nbegin" +
      "\r\n  insert into #keyfields" +
      "\r\n  select c.name, cast(e.value as int) as key_index" +
      "\r\n  from sys.schemas s with (nolock)" +
      "\r\n    inner join sys.views v with (nolock) on s.schema_id = v.schema_id" +
      "\r\n    inner join sys.columns c with (nolock) on v.object_id = c.object_id" +
      "\r\n    inner join sys.extended_properties e with (nolock) on e.major_id = c.object_id and e.minor_id = c.column_id" +
      "\r\n  where e.class = 1 and e.name = 'PrimaryKeyIndex'" +
      "\r\n    and s.name = @SCHEMA and v.name = @TABLE_NAME;" +
      "\r\nend;" +
      "\r\n" +
      "\r\nselect case when c.name like '$%' then '_' + substring(c.name, 2, len(c.name) - 1) else c.name end as COLUMN_NAME," +
      "\r\n(case ty2.name" +
      "\r\n   when 'binary' then 'System.Byte[]'" +
      "\r\n   when 'bigint' then 'System.Int64'" +
      "\r\n   when 'bit' then 'System.Boolean'" +
      "\r\n   when 'decimal' then (case when c.scale = 0 and c.precision < 19 then 'System.Int64' else 'System.Decimal' end)" +
      "\r\n   when 'date' then 'System.DateTime'" +
      "\r\n   when 'datetime' then 'System.DateTime'" +
      "\r\n   when 'datetime2' then 'System.DateTime'      " +
      "\r\n   when 'datetimeoffset' then 'System.DateTime'" +
      "\r\n   when 'money' then (case c.scale when 0 then 'System.Int64' else 'System.Decimal' end)" +
      "\r\n   when 'numeric' then (case when c.scale = 0 and c.precision < 19 then 'System.Int64' else 'System.Decimal' end)" +
      "\r\n   when 'image' then 'System.Byte[]'" +
      "\r\n   when 'int' then 'System.Int64'" +
      "\r\n   when 'rowversion' then 'System.Byte[]'" +
      "\r\n   when 'smalldatetime' then 'System.DateTime'" +
      "\r\n   when 'smallint' then 'System.Int64'" +
      "\r\n   when 'smallmoney' then (case when c.scale = 0 and c.precision < 19 then 'System.Int64' else 'System.Decimal' end)" +
      "\r\n   when 'time' then 'System.DateTime'" +
      "\r\n   when 'timestamp' then 'System.Byte[]'" +
      "\r\n   when 'tinyint' then 'System.Int64'" +
      "\r\n   when 'uniqueidentifier' then 'System.Guid'" +
      "\r\n   when 'varbinary' then 'System.Byte[]'" +
      "\r\n else 'System.String' end) as DATA_TYPE," +
      "\r\n(case ty2.name" +
      "\r\n when 'binary' then null" +
      "\r\n when 'date' then null" +
      "\r\n when 'datetime' then null" +
      "\r\n when 'datetime2' then null  " +
      "\r\n when 'datetimeoffset' then null" +
      "\r\n when 'image' then null" +
      "\r\n when 'smalldatetime' then null" +
      "\r\n when 'time' then null" +
      "\r\n when 'varbinary' then null" +
      "\r\n else (case" +
      "\r\n       when isnull(d.definition, '') <= '' then null" +
      "\r\n       when (left(d.definition, 2) = '((') and (right(d.definition, 2) = '))')" +
      "\r\n       then (case when (right(d.definition, 3) = '.))') " +
      "\r\n             then substring(d.definition, 3, len(d.definition) - 5)" +
      "\r\n             else substring(d.definition, 3, len(d.definition) - 4)" +
      "\r\n             end)" +
      "\r\n       when (left(d.definition, 2) = '(N') and (right(d.definition, 1) = ')')" +
      "\r\n       then substring(d.definition, 3, len(d.definition) - 3)" +
      "\r\n       else substring(d.definition, 2, len(d.definition) - 2)" +
      "\r\n       end)" +
      "\r\n end) as DATA_DEFAULT," +
      "\r\n(case when c.precision <= 0 " +
      "\r\n      then (case when c.max_length <= 0 then -1" +
      "\r\n                 else (case ty2.name" +
      "\r\n              when 'image' then -1" +
      "\r\n              when 'text' then -1" +
      "\r\n              when 'ntext' then -1" +
      "\r\n              when 'nchar' then c.max_length / 2" +
      "\r\n              when 'nvarchar' then c.max_length / 2" +
      "\r\n              else c.max_length end)" +
      "\r\n            end)" +
      "\r\n      else c.precision end) as DATA_LENGTH," +
      "\r\n(case c.is_nullable when 0 then 'N' else 'Y' end) as NULLABLE," +
      "\r\nisnull((select key_index from #keyfields with (nolock) where #keyfields.name = c.name), -1) as KEY_INDEX," +
      "\r\n(case when c.scale < 0 then 0 else isnull(c.scale, 0) end) as DATA_SCALE,{1}" +
      "\r\n(case when ((c.is_computed = 1) or (((c.is_identity = 1) or (ty2.name = 'rowversion') or (ty2.name = 'timestamp')) and not exists (select 1 from #keyfields with (nolock) where #keyfields.name = c.name))) then 'Y' else 'N' end) as CALCULATED," +
      "\r\ncase when c.collation_name is null then null when c.collation_name like '%CS%' or c.collation_name like '%BIN%' then 'Y' else 'N' end as CASE_SENSITIVE" +
      "\r\nfrom (select name, object_id, schema_id from {0}sys.tables with (nolock)" +
      "\r\n      union all" +
      "\r\n      select name, object_id, schema_id from {0}sys.views with (nolock)) t" +
      "\r\n  inner join {0}sys.columns c with (nolock) on t.object_id = c.object_id" +
      "\r\n  inner join {0}sys.schemas s with (nolock) on t.schema_id = s.schema_id" +
      "\r\n  inner join {0}sys.types ty with (nolock) on c.system_type_id = ty.system_type_id and c.user_type_id = ty.user_type_id" +
      "\r\n  inner join {0}sys.types ty2 with (nolock) on ty2.system_type_id = ty.system_type_id and ty2.user_type_id = ty.system_type_id and ty2.is_user_defined = 0" +
      "\r\n  left outer join {0}sys.default_constraints d with (nolock) on c.default_object_id = d.object_id{2}" +
      "\r\nwhere s.name = @SCHEMA and t.name = @TABLE_NAME" +
      "\r\norder by c.column_id;" +
      "\r\n" +
      "\r\ndrop table #keyfields;";

    /// <summary>SQL-Befehlsfelder für Synonyme.</summary>
    private const String SynonymSql =
        "select schema_name(s.SCHEMA_ID) as TARGET_SCHEMA,\r\n" +
        "  s.NAME as TARGET_NAME, \r\n" +
        "  coalesce(parsename(s.BASE_OBJECT_NAME, 3), db_name()) as SOURCE_DATABASE,\r\n" +
        "  parsename(s.BASE_OBJECT_NAME, 2) as SOURCE_SCHEMA,\r\n" +
        "  parsename(s.BASE_OBJECT_NAME, 1) as SOURCE_TABLE\r\n" +
        "from sys.synonyms s with (nolock)";

    /// <summary>Das Wörterbuch für Synonyme.</summary>
    private IDictionary<TableIdentifier, TableIdentifier> synonyms;

    /// <summary>
    /// Der Name des Datenbankbenutzers.
    /// </summary>
    private string dbUserId;

    /// <summary>Wahr, wenn die Datenbankschnittstelle nicht mehr verwendet werden kann (oder sollte).</summary>
    private bool fatalSqlServerErrorOccured;

    /// <summary>
    /// Erzeugt eine Laufzeitaus­nah­me eines bestimmten Namens.
    /// </summary>
    /// <param name="name">Der Name des Ausnahmekonstruktors.</param>
    /// <param name="parameters">Die Parameter oder <c>null</c>.</param>
    /// <returns>Die neue Ausnahme oder <c>null</c> bei einem Fehler.</returns>
    private static Exception CreateError(string name, object[] parameters)
    {
      // Any failure other than a fatal one yields null instead of an exception, so an entry in the
      // fatal error list can be null and is then never matched.
      try
      {
        // The lookup type is resolved once and lazily from the assembly of SortOrder; if it is not
        // found, Value is null and this returns null without invoking anything.
        return sqlExceptionBuilder.Value?.Invoke<Exception>(name, parameters);
      }
      catch (Exception error)
      when (!error.IsFatal())
      {
        return null;
      }
    }

    /// <summary>
    /// Der Konstruktor.
    /// </summary>
    /// <param name="legacySequenceSchemaName">Der Name des Schemas, das alle Sequencen enthält, die manuell verwaltet werden.</param>
    /// <param name="getLegacySequenceSchemaNamesSql">Der SQL-Befehl für das Holen der Namen der Schemata der Sequenzen.</param>
    /// <param name="getLegacySequenceNamesSql">Der SQL-Befehl für das Holen der Namen der Sequenzen des Legacy-Schemas.</param>
    /// <param name="getLegacySequenceValueSql">Der Legacy-SQL-Befehl für das Holen den SQL-Befehl, der ausgeführt wird, um den nächsten Wert einer Sequenz zu bekommen.</param>
    protected SqlServerBase(
      String legacySequenceSchemaName,
      String getLegacySequenceSchemaNamesSql,
      String getLegacySequenceNamesSql,
      String getLegacySequenceValueSql)
      : base(SqlClientFactory.Instance, new SqlServerParser(), LobTypes, null, (reader, ordinal) => ((SqlDataReader)reader).GetTimeSpan(ordinal))
    {
      // The legacy schema name is later compared with ordinal string equality, so the schema names
      // passed to the sequence methods must match it exactly, including case.
      this.legacySequenceSchemaName = legacySequenceSchemaName;
      this.getLegacySequenceValueSql = getLegacySequenceValueSql;
      this.getLegacySequenceNamesSql = getLegacySequenceNamesSql;
      // Modern and legacy sequence schemas are joined with union all, so a schema that appears in
      // both lists is returned twice.
      this.getAllSequenceSchemaNamesSql = GetSequenceSchemaNamesSql + " union all " + getLegacySequenceSchemaNamesSql;

      // die Fehlerregistrierung genau einmal pro Appdomäne
      if ((exceptionRevisorInitialized == 0) && (Interlocked.CompareExchange(ref SqlServerBase.exceptionRevisorInitialized, 1, 0) == 0))
      {
        // The first check skips the interlocked call once registration is done; the
        // CompareExchange ensures that only one of several racing constructors registers the
        // revisers.
        ExceptionConverter.RegisterExceptionReviser<SqlException>((Func<SqlException, UpdateRecordInformation, string, Exception>)ReviseSqlException);
        ExceptionConverter.RegisterExceptionReviser<SqlTypeException>((Func<SqlTypeException, UpdateRecordInformation, string, Exception>)ReviseSqlTypeException);
      }
    }

    /// <summary>
    /// Liefert, ob die Schnittstelle noch funktional ist, also in einem Pool gehalten werden könnte.
    /// </summary>
    /// <value>Wahr, wenn die Schnittstelle noch benutzt werden kann.</value>
    /// <remarks>Dieser Fall tritt üblicherweise bei einem SQL Server-Fehler mit schlimmen Auswirkungen ein.</remarks>
    public override Boolean CanBePooled
    {
      get
      {
        // Once a fatal error has been seen, the instance is never pooled again, whatever the base
        // class reports.
        return !this.fatalSqlServerErrorOccured && base.CanBePooled;
      }
    }

    /// <summary>
    /// Liefert die "aktuelle" Zeit, also die laut DBMS.
    /// </summary>
    /// <value>Das DBMS-Datum &amp; Zeit.</value>
    public sealed override DateTime DbNow
    {
      get
      {
        // A direct cast, so a null or non-DateTime result from the query throws instead of being
        // converted.
        return (DateTime)QueryScalar(DbNowSql);
      }
    }

    /// <summary>
    /// Stellt die Datenbankverbindung her.
    /// </summary>
    /// <param name="builder">Die wohlgeformte DbConnectionStringBuilder für den Provider.</param>
    /// <param name="dbConfig">Die Datenbankkonfigurationen eines Proxys.</param>
    /// <param name="appConfig">Die Applikationskonfigurationen eines Proxys.</param>
    /// <param name="dbCommand">Das Kommando für die normale Bearbeitung oder <c>null</c>.</param>
    /// <param name="metaDbCommand">Das Kommando für die Metadatenverarbeitung oder <c>null</c>.</param>
    /// <returns>Die Session-ID.</returns>
    protected sealed override Int32 ConnectCore(
      DbConnectionStringBuilder builder,
      DatabaseConfigurationElement dbConfig,
      ApplicationConfigurationElement appConfig,
      DbCommand dbCommand,
      DbCommand metaDbCommand)
    {
      // Only appConfig is asserted; dbConfig and dbCommand go unchecked to the base.
      JaltaliaAssert.IsNotNull(appConfig, nameof(appConfig));

      // Login settings are written to this same builder object before the base call connects with
      // it.
      SqlConnectionStringBuilder sqlBuilder = JaltaliaAssert.Is<SqlConnectionStringBuilder>(builder, nameof(builder));

      // zwingend, da die Pools sonst interferieren können
      sqlBuilder.Pooling = false;

      // die Logingeschichte
      sqlBuilder.IntegratedSecurity = appConfig.DbUserId.IsNullOrEmpty() && appConfig.DbPassword.IsNullOrEmpty();

      // Integrated security is used only when both user id and password are null or empty; if only
      // one is set, SQL authentication is used with the other left empty.
      if (sqlBuilder.IntegratedSecurity)
      {
        // The user id is remembered so that permission errors can name the database user in their
        // message.
        this.dbUserId = EnvironmentHelper.UserPrincipalName;
      }
      else
      {
        // Credentials must be set before the base connects, because the connection is opened from
        // this builder.
        sqlBuilder.UserID = appConfig.DbUserId;
        sqlBuilder.Password = appConfig.DbPassword;
        this.dbUserId = appConfig.DbUserId;
      }

      // die eigentliche Session
      base.ConnectCore(builder, dbConfig, appConfig, dbCommand, metaDbCommand);

      // wird in "sqlexception" verwendet
      this.SqlParser.InitialCatalog = sqlBuilder.InitialCatalog;

      // die Session-ID besorgen
      Int32 sessionId = Convert.ToInt32(this.QueryScalar(SessionIdSql), CultureInfo.InvariantCulture);

      // Must be set before GetDictionarySql is called below, because it decides whether the
      // extended-property column and join are put into the template.
      this.isExtendedMetadataRequired = appConfig.ExtendedMetadata;

      // die Metakommandos vorbereiten
      SqlCommand metaCommand = JaltaliaAssert.Is<SqlCommand>(metaDbCommand, nameof(metaDbCommand));
      // An empty database name gives an unprefixed query against the current database's catalog
      // views.
      metaCommand.CommandText = GetDictionarySql(String.Empty);
      // Schema and table names longer than 64 characters are cut by these parameter sizes.
      metaCommand.Parameters.Add("@SCHEMA", SqlDbType.VarChar, 64);
      metaCommand.Parameters.Add("@TABLE_NAME", SqlDbType.VarChar, 64);
      // Synonyms are read once per connection; synonyms created later are not seen until the next
      // connect.
      metaCommand.Prepare();

      this.synonyms = this.GetSynonyms();

      return sessionId;
    }

    /// <summary>
    /// Liefert den SQL-Befehl zur Bestimmung der Tabellenstruktur, optional für eine andere Datenbank.
    /// </summary>
    /// <param name="databaseName">Der Name der Datenbank oder <c>null</c> bzw. leer für die aktuelle.</param>
    /// <returns>Der SQL-Befehl.</returns>
    private string GetDictionarySql(string databaseName)
    {
      // Wraps the name in double quotes and adds a dot, e.g. Sales gives "Sales"., which is placed
      // before every sys. view of the template.
      databaseName = databaseName.IsNullOrEmpty() ? String.Empty : "\"" + databaseName + "\".";

      if (this.isExtendedMetadataRequired)
      {
        // The template's {1} slot takes the column text and {2} the join text; both must be filled
        // together, or COMMENTS would refer to an alias e that was never joined.
        return DictionarySqlTemplate.FormatWith(databaseName, ExtendedMetadataColumns, ExtendedMetadataJoins);
      }
      else
      {
        return DictionarySqlTemplate.FormatWith(databaseName, String.Empty, String.Empty);
      }
    }

    /// <inheritdoc />
    protected override MetaTable GetMetaTableCore(String schemaName, String tableName, string metaCommandSql, string schemaNameForSql, string tableNameForSql)
    {
      // The first query runs with the given names; a table with no columns counts as not found.
      MetaTable metaTable = base.GetMetaTableCore(schemaName, tableName, metaCommandSql, schemaNameForSql, tableNameForSql);

      // hat die Tabelle Spalten ODER ist sie im Systemschema ... alles gut
      if ((metaTable.ColumnCount != 0) || SystemSchemaName.Equals(schemaName, StringComparison.OrdinalIgnoreCase))
      {
        return metaTable;
      }

      // alles noch nicht gut, wenn vorhanden ist es ein Synonym ...
      TableIdentifier table = new TableIdentifier(this.DatabaseName, schemaName, tableName);

      // The key is built with the current database name, the same way GetSynonyms builds it, so
      // only synonyms of this database can match.
      if (!this.synonyms.TryGetValue(table, out TableIdentifier synonym))
      {
        // weiter wird wirklich nichts bewegt
        return metaTable;
      }

      // jetzt mit den Quellwerten noch einmal anfordern ...
      return base.GetMetaTableCore(schemaName, tableName, GetDictionarySql(synonym.DatabaseName), synonym.SchemaName, synonym.TableName);
    }

    /// <summary>
    /// Liefert alle Synonyme des SQL-Servers.
    /// </summary>
    /// <returns>Das Wörterbuch für die Synonyme.</returns>
    private IDictionary<TableIdentifier, TableIdentifier> GetSynonyms()
    {
      // ToDictionary below throws on a duplicate key, so two rows with the same schema and name
      // would make the connect fail.
      QueryDataParameter queryData = new QueryDataParameter();
      queryData.SqlCommand = SynonymSql;

      using (DataTable synonyms = this.QueryData(queryData))
      {
        // Columns 0 and 1 are the synonym's own schema and name; columns 2 to 4 are the target
        // database, schema and table, where the database defaults to the current one if the base
        // name has none.
        return synonyms.AsEnumerable().ToDictionary(row => new TableIdentifier(this.DatabaseName, row.Field<String>(0), row.Field<String>(1)), row => new TableIdentifier(row.Field<String>(2), row.Field<String>(3), row.Field<String>(4)));
      }
    }

    /// <summary>
    /// Liefert, ob sich eine Prozedur changed hat. Beim Empfang sollte automatisch rekompiliert werden.
    /// </summary>
    /// <param name="exception">Die Datenbankausnahme.</param>
    /// <returns><c>true</c>, wenn die Prozedur neu übenommen ist, ansonst <c>false</c>.</returns>
    protected override Boolean WasProcedureChanged(Exception exception)
    {
      // 8144 is taken as a sign of a changed procedure as well as 201, per the notes below.
      SqlException sqle = exception as SqlException;

      // Fehlernummern inhaltlich
      // 201 Fehlen von Parametern (bei Änderung einer Prozedur immer)
      // 8144 Zweite Parametervariante einer Prozedur (bei Änderung einer Prozedur mit Defaults auf die Parameter)
      return (sqle != null) && ((sqle.Number == SqlServerBase.ProcedureExpectsParameter) || (sqle.Number == 8144));
    }

    /// <summary>
    /// Liefert den Namen des aktuellen SQL-Servers.
    /// </summary>
    /// <value>Der Name.</value>
    protected override String DatabaseServerNameCore
    {
      get
      {
        // Throws a NullReferenceException if the server property returns null.
        return this.QueryScalar(DatabaseServerNameSql).ToString();
      }
    }

    /// <summary>
    /// Liefert den SQL-Befehl für das Holen der Schemanamen.
    /// </summary>
    /// <returns>Der SQL-Befehl.</returns>
    protected sealed override String GetSchemaNamesSql(SchemaKind schemaKind)
    {
      // Only table and sequence schema kinds are supported; any other kind throws.
      switch (schemaKind)
      {
        case SchemaKind.Table:
          return TableSchemaNamesCommand;

        case SchemaKind.Sequence:
          return this.getAllSequenceSchemaNamesSql;

        default:
          throw new ArgumentOutOfRangeException(nameof(schemaKind));
      }
    }

    /// <inheritdoc/>
    protected override void SetSequenceNamesSql(String schemaName)
    {
      // konkretisieren
      if (schemaName == this.legacySequenceSchemaName)
      {
        // The legacy command is prepared without parameters, so it cannot be filtered by schema
        // name.
        this.SqlParser.PrepareCommand(this.getLegacySequenceNamesSql, CommandType.Text, null);
      }
      else
      {
        // The schema name is bound to the :SchemaName placeholder of the modern query.
        this.SqlParser.PrepareCommand(GetSequenceNamesSql, CommandType.Text, new[] { schemaName });
      }
    }

    /// <summary>
    /// Liefert den nächsten Wert der Sequenz.
    /// </summary>
    /// <param name="schemaName">Der Name des Schemas.</param>
    /// <param name="sequenceName">Der Name der Sequenz.</param>
    /// <returns>Der nächste Wert, niemals <c>null</c>.</returns>
    public sealed override Object GetSequenceValue(String schemaName, String sequenceName)
    {
      // konkretisieren
      if (schemaName == this.legacySequenceSchemaName)
      {
        // alt und etwas langsamer
        return this.QueryScalar(this.getLegacySequenceValueSql, new[] { sequenceName });
      }
      else
      {
        // modern
        return this.QueryScalar(GetSequenceValueSql.FormatWith(schemaName, sequenceName));
      }
    }

    /// <summary>
    /// Liefert den SQL-Befehl für das Holen genau count Werte einer Sequenz.
    /// </summary>
    /// <param name="schemaName">Der Name des Schemas.</param>
    /// <param name="sequenceName">Der Name der Sequenz.</param>
    /// <param name="count">Die Anzahl der gewünschten Werte.</param>
    /// <returns>Der SQL-Befehl.</returns>
    /// <exception cref="NotSupportedException"><para>*** Basisklasse ***</para> <para>Die Datenbank unterstützt gar keine Sequenzen oder aber nicht für mehr als einen Wert zugleich.</para></exception>
    /// <exception cref="ArgumentOutOfRangeException"><para>*** Basisklasse ***</para> <para><paramref name="count"/> ist negativ.</para></exception>
    /// <exception cref="ArgumentNullException"><para>*** Basisklasse ***</para> <para><paramref name="schemaName"/> und/oder <paramref name="sequenceName"/> ist <c>null</c>.</para></exception>
    /// <exception cref="ArgumentException"><para>*** Basisklasse ***</para> <para><paramref name="schemaName"/> und/oder <paramref name="sequenceName"/> ist leer.</para></exception>
    public override String GetSequenceValuesSql(String schemaName, String sequenceName, Int32 count)
    {
      // Legacy sequences have no multi-value form; only schemas other than the legacy one reach
      // the template.
      if (schemaName == this.legacySequenceSchemaName)
      {
        throw new NotSupportedException(ServerErrors.MultipleSequenceValuesOnlyForModernSequences);
      }

      // count is used for both the recursion limit and the number of rows: count 5 gives Num 1 to
      // 5 and five next values. The option lifts SQL Server's default limit of 100 recursions.
      return GetSequenceValuesSqlTemplate.FormatWith(count, schemaName, sequenceName);
    }

    /// <summary>
    /// Liefert den SQL-Befehl, um von der Datenbank die Namen der Tabellen und Ansichten zu erhalten.
    /// </summary>
    protected sealed override String TableNamesCommand
    {
      get { return TableNamesSql; }
    }

    /// <summary>
    /// Legt einen Parameterwert fest. Abhängig von der Datenbank wird versucht, den Datentyp richtig zu bestimmen.
    /// </summary>
    /// <param name="parameter">Der DataParameter oder <c>null</c>.</param>
    /// <param name="value">Der Wert.</param>
    /// <param name="metaTable">Das Wörterbuch der zugehörigen Tabelle.</param>
    /// <param name="columnName">Der Spaltenname des Parameters.</param>
    protected override void SetParameterValue(DbParameter parameter, Object value, MetaTable metaTable, String columnName)
    {
      // The column is looked up in metaTable only for null or DateTime values; other values keep
      // the type that the provider infers.
      JaltaliaAssert.IsNotNull(metaTable, nameof(metaTable));

      SqlParameter sqlParameter = JaltaliaAssert.Is<SqlParameter>(parameter, nameof(parameter));
      sqlParameter.Value = value;

      // Without an explicit type, an untyped null can be rejected by the server or can fail the
      // comparison, so the column's type is used.
      if ((value == null) || (value is DBNull))
      {
        // SQL-NULL ist nicht typisiert, daher hier einmal eine explizite Typisierung
        sqlParameter.SqlDbType = SqlServerParser.GetSqlType(metaTable[columnName]);
        return;
      }

      // DateTime values for old datetime columns get the narrower DateTime type, which avoids the
      // datetime2 conversion for those columns.
      if ((value is DateTime) && (SqlServerParser.IsLegacyDateTime(metaTable[columnName])))
      {
        // für Spalten des alten Datumstyps explizit typisieren
        sqlParameter.SqlDbType = SqlDbType.DateTime;
      }
    }

    /// <summary>
    /// Erlaubt das Manuipulieren des Parameterwerts, der von der Datenbank ermittelt wurde.
    /// </summary>
    /// <param name="value">Der Wert.</param>
    /// <returns>Der behandelte Wert.</returns>
    protected override object ReviseScalarValue(object value)
    {
      value = base.ReviseScalarValue(value);

      String text = value as String;

      // An empty string from the database is treated as null, so callers never receive "".
      if ((text != null) && (text.Length == 0))
      {
        value = null;
      }

      return value;
    }

    /// <summary>
    /// Wandelt eine SQL-Server-Ausnahme in einer Laufzeitaus­nah­me um.
    /// </summary>
    /// <param name="exception">Die SQL-Server-Ausnahme.</param>
    /// <returns>Die Datenbankausnahme.</returns>
    private static Exception ReviseSqlException(SqlException exception, UpdateRecordInformation record, String cancellationId)
    {
      // The server's line number, error number, procedure and server name are carried over so the
      // application's exception keeps the SQL context.
      return exception == null ? null : new JaltaliaDbException(exception.Message, exception.LineNumber, exception.Number, exception.Procedure, exception.Server, record, cancellationId, WasCanceled(exception, cancellationId));
    }

    /// <summary>
    /// Wandelt eine SQL-Server-Ausnahme in einer Laufzeitaus­nah­me um.
    /// </summary>
    /// <param name="exception">Die SQL-Typausnahme.</param>
    /// <returns>Die Datenbankausnahme.</returns>
    private static Exception ReviseSqlTypeException(SqlTypeException exception, UpdateRecordInformation record, String cancellationId)
    {
      return exception == null ? null : new JaltaliaDbException(exception.Message, record);
    }

    /// <summary>
    /// Liefert, ob eine SQLException das Ergebnis eines Abbruchs durch den Client ist.
    /// </summary>
    /// <param name="exception">Die SQLException.</param>
    /// <param name="cancellationId">Die Kennung des Abbruchs oder <c>null</c>.</param>
    /// <returns><c>true</c>, wenn der Abbruch vom Client stammt, ansonsten <c>false</c>.</returns>
    private static Boolean WasCanceled(SqlException exception, String cancellationId)
    {
      const Int32 OperationCanceled = 11;

      // A client cancel is detected by severity class 11 together with error number 0, and only if
      // a cancellation id was given.
      return !cancellationId.IsNullOrEmpty() && exception.Errors.OfType<SqlError>().Any(error => (error.Class == OperationCanceled) && (error.Number == 0));
    }

    /// <summary>
    /// Erzeugt einen neuen Thread-Sperranbieter.
    /// </summary>
    /// <value>Eine neue Instanz des Datenbank-Thread-Sperranbieters.</value>
    protected override LockProviderBase LockProviderCore
    {
      // Each access creates a new provider with a cloned parser, so callers should keep the
      // instance instead of reading the property again.
      get { return new SqlServerLockProvider(this.Connection, this.SqlParser.Clone(), this.HandleDatabaseException); }
    }

    /// <summary>
    /// Behandelt eine Datenbankausnahme und merkt sich, ob der Fehler schwerwiegender Natur ist.
    /// </summary>
    /// <param name="exception">Die Schnittstellenausnahme.</param>
    protected override void HandleDatabaseException(Exception exception)
    {
      // The base handling runs first; the throws below replace whatever the base did not throw
      // itself.
      base.HandleDatabaseException(exception);

      SqlException sqle = exception as SqlException;

      // spezielle Sondierung, um zusätzliche Informationen zu bieten
      if (sqle != null)
      {
        switch (sqle.Number)
        {
          case PermissionDenied:
            // Uses the current command text, so it reports the statement that ran last on this
            // interface.
            String text = ServerErrors.DbPermissionMissing.FormatWith(this.dbUserId, this.Command.CommandText, sqle.Message);

            Logger.WarnFormat(text);
            // Permission errors return before the fatal check, so they never mark the interface as
            // not poolable.
            throw new JaltaliaDbException(text, 0, sqle.Number, sqle.Procedure, sqle.Server, null, null, false);

          // Wrapping the original SqlException lets resolvers reach its number and details.
          case ProcedureExpectsParameter:

            // Mehr Informationen benötigt unter Umständen der Resolver
            throw new DataException(sqle.Message, sqle);
        }
      }

      // Das zwingende Rücksetzen der Schnittstelle ist besonders zu behandeln
      if (fatalSqlServerErrors.Value.Any(error => (error?.Message) == exception.Message))
      {
        this.fatalSqlServerErrorOccured = true;
      }
    }
  }
}
