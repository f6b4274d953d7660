namespace Jaltalia.Data.Server
{
	using Interfaces;
	using Jaltalia.Configuration.DataAccessServer;
	using Jaltalia.Data.Server.Locking;
	using Jaltalia.Extensions;
	using Jaltalia.Reflection;
	using Jaltalia.ServiceModel;
	using Oracle.ManagedDataAccess.Client;
	using Oracle.ManagedDataAccess.Types;
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.Common;
	using System.Threading;
	using Configuration = Jaltalia.Configuration.JaltaliaConfigurationSectionBase<Jaltalia.Configuration.DataAccessServer.JaltaliaServerConfigurationSection>;
	using System.Globalization;
	using System.Linq;

	[DatabaseType(DatabaseType.Oracle)]
	public class JaltaliaOracleServer : JaltaliaDbServerBase
	{
		#region Constants

		/// <summary>
		/// These are the Oracle error numbers that are reported as a missing database permission
		/// for the configured user.
		/// </summary>
		private static readonly ICollection<int> permissionErrors = new[] {TableOrViewNotFound,
																		  PermissionDenied};
		/// <summary>
		/// These value types are passed to the base class as large-object types.
		/// </summary>
		private static readonly ICollection<Type> LobTypes = new Type[]
		{
			typeof(OracleBFile),
			typeof(OracleBinary),
			typeof(OracleBlob),
			typeof(OracleClob),
		};

		private const string RowIdColumnName = "ROWID";
		/// <summary>
		/// Schema and sequence names are put straight into the SQL text, since identifiers cannot
		/// be bound. For example, ("HR", "SEQ_A") gives "select HR.SEQ_A.NEXTVAL from SYS.DUAL".
		/// </summary>
		private const string GetSequenceValueSql = @"select {0}.{1}.NEXTVAL from SYS.DUAL";
		/// <summary>
		/// This returns count rows, with one NEXTVAL per row. For example, count 3 gives "...
		/// connect by level &lt;= 3", which yields three values. A count of 0 or less still returns
		/// one row, because level 1 is always produced.
		/// </summary>
		private const string GetSequenceValuesSqlTemplate = @"select {0}.{1}.NEXTVAL from SYS.DUAL connect by level <= {2}";
		private const string GetDbNowSql = @"select SYSDATE from SYS.DUAL";
		private const string GetSessionIdSql = @"select sys_context('USERENV', 'SID') from SYS.DUAL";
		/// <summary>
		/// This returns the first run of upper-case letters in GLOBAL_NAME, trimmed. The result is
		/// null if there is none, in which case the ToString call on the result throws.
		/// </summary>
		private const string GetDatabaseServerNameSql = @"select trim(regexp_substr(global_name, '([A-Z]+)')) as DB " +
														"from sys.global_name";
		/// <summary>
		///   select distinct SEQUENCE_OWNER
		///   from SYS.DBA_SEQUENCES
		///   order by SEQUENCE_OWNER;
		/// </summary>
		private const string GetSequenceSchemaNamesSql = "select distinct SEQUENCE_OWNER\r\n" +
														 "from SYS.DBA_SEQUENCES\r\n" +
														 "order by SEQUENCE_OWNER";
		/// <summary>
		///   select distinct OWNER
		///   from IT.TABLE_COLS
		///   order by OWNER;
		/// </summary>
		private const string GetTableSchemaNamesSqlSimple = "select distinct OWNER\r\n" +
													  "from IT.TABLE_COLS\r\n" +
													  "order by OWNER";
		/// <summary>
		///   select distinct OBJECT_OWNER
		///   from (select TABLES.OWNER as OBJECT_OWNER
		///          from   SYS.DBA_TABLES TABLES
		///          where  TABLES.OWNER not in ('SYSTEM', 'XDB', 'SYS', 'TSMSYS', 'SYSMAN', 'EXFSYS', 'WMSYS', 'OUTLN', 'DBSNMP', 'DMSYS', 'CTXSYS', 'OLAPSYS', 'MDSYS', 'WKSYS', 'ORDSYS', 'WK_TEST')
		///          and    TABLES.TABLE_NAME not like '%$%'
		///          and    TABLES.TABLE_NAME not like '%/%')
		///         union all
		///         select *
		///         from   (select SYNONYMS.OWNER as OBJECT_OWNER
		///                  from   SYS.DBA_SYNONYMS SYNONYMS
		///                  where  SYNONYMS.OWNER not in
		///                         ('SYSTEM', 'XDB', 'SYS', 'TSMSYS', 'SYSMAN', 'EXFSYS', 'WMSYS', 'OUTLN', 'DBSNMP','DMSYS', 'CTXSYS', 'OLAPSYS', 'MDSYS', 'WKSYS', 'ORDSYS', 'WK_TEST')
		///                  and    SYNONYMS.TABLE_OWNER not in
		///                         ('SYSTEM', 'XDB', 'SYS', 'TSMSYS', 'SYSMAN', 'EXFSYS', 'WMSYS', 'OUTLN', 'DBSNMP','DMSYS', 'CTXSYS', 'OLAPSYS', 'MDSYS', 'WKSYS', 'ORDSYS', 'WK_TEST')
		///                  and    SYNONYMS.TABLE_NAME not like '%$%'
		///                  and    SYNONYMS.TABLE_NAME not like '%/%')
		///         union all
		///         select *
		///         from   (select VIEWS.OWNER as OBJECT_OWNER
		///                  from   SYS.DBA_VIEWS VIEWS
		///                  where  VIEWS.OWNER not in ('SYSTEM', 'XDB', 'SYS', 'TSMSYS', 'SYSMAN', 'EXFSYS', 'WMSYS', 'OUTLN', 'DBSNMP', 'DMSYS', 'CTXSYS', 'OLAPSYS', 'MDSYS', 'WKSYS', 'ORDSYS', 'WK_TEST')
		///                  and VIEWS.VIEW_NAME not like '%$%'
		///                  and VIEWS.VIEW_NAME not like '%/%'))
		///   order by OBJECT_OWNER;
		/// </summary>
		private const string GetTableSchemaNamesSqlExtended = "select distinct OBJECT_OWNER\r\n" +
														 "from  ((select TABLES.OWNER as OBJECT_OWNER\r\n" +
														 "        from   SYS.DBA_TABLES TABLES\r\n" +
														 "        where  TABLES.OWNER not in\r\n" +
														 "               ('SYSTEM', 'XDB', 'SYS', 'TSMSYS', 'SYSMAN', 'EXFSYS', 'WMSYS',\r\n" +
														 "                'OUTLN', 'DBSNMP', 'DMSYS', 'CTXSYS', 'OLAPSYS', 'MDSYS', 'WKSYS',\r\n" +
														 "                'ORDSYS', 'WK_TEST')\r\n" +
														 "        and    TABLES.TABLE_NAME not like '%$%'\r\n" +
														 "        and    TABLES.TABLE_NAME not like '%/%')\r\n" +
														 "union all\r\n" +
														 "select *\r\n" +
														 "from   (select SYNONYMS.OWNER as OBJECT_OWNER\r\n" +
														 "        from   SYS.DBA_SYNONYMS SYNONYMS\r\n" +
														 "        where  SYNONYMS.OWNER not in\r\n" +
														 "               ('SYSTEM', 'XDB', 'SYS', 'TSMSYS', 'SYSMAN', 'EXFSYS', 'WMSYS',\r\n" +
														 "                'OUTLN', 'DBSNMP', 'DMSYS', 'CTXSYS', 'OLAPSYS', 'MDSYS', 'WKSYS',\r\n" +
														 "                'ORDSYS', 'WK_TEST')\r\n" +
														 "        and    SYNONYMS.TABLE_OWNER not in\r\n" +
														 "               ('SYSTEM', 'XDB', 'SYS', 'TSMSYS', 'SYSMAN', 'EXFSYS', 'WMSYS',\r\n" +
														 "                'OUTLN', 'DBSNMP', 'DMSYS', 'CTXSYS', 'OLAPSYS', 'MDSYS',\r\n" +
														 "                'WKSYS', 'ORDSYS', 'WK_TEST')\r\n" +
														 "        and    SYNONYMS.TABLE_NAME not like '%$%'\r\n" +
														 "        and    SYNONYMS.TABLE_NAME not like '%/%')\r\n" +
														 "union all\r\n" +
														 "select *\r\n" +
														 "from   (select VIEWS.OWNER as OBJECT_OWNER\r\n" +
														 "        from   SYS.DBA_VIEWS VIEWS\r\n" +
														 "        where  VIEWS.OWNER not in\r\n" +
														 "               ('SYSTEM', 'XDB', 'SYS', 'TSMSYS', 'SYSMAN', 'EXFSYS', 'WMSYS',\r\n" +
														 "                'OUTLN', 'DBSNMP', 'DMSYS', 'CTXSYS', 'OLAPSYS', 'MDSYS', 'WKSYS',\r\n" +
														 "                'ORDSYS', 'WK_TEST')\r\n" +
														 "        and    VIEWS.VIEW_NAME not like '%$%'\r\n" +
														 "        and    VIEWS.VIEW_NAME not like '%/%'))\r\n" +
														 "order by OBJECT_OWNER";
		/// <summary>
		///   select distinct TABLE_NAME
		///   from IT.TABLE_COLS
		///   where OWNER = :OWNER
		///   order by TABLE_NAME;
		/// </summary>
		private const string GetTableNamesSqlSimple = "select distinct TABLE_NAME\r\n" +
														 "from IT.TABLE_COLS\r\n" +
														 "where OWNER = :OWNER\r\n" +
														 "order by TABLE_NAME";
		/// <summary>
		///   select distinct OBJECT_NAME
		///   from (select TABLES.OWNER as OBJECT_OWNER, TABLES.TABLE_NAME		 as OBJECT_NAME
		///          from   SYS.DBA_TABLES TABLES
		///          where  TABLES.OWNER not in ('SYSTEM', 'XDB', 'SYS', 'TSMSYS', 'SYSMAN', 'EXFSYS', 'WMSYS', 'OUTLN', 'DBSNMP', 'DMSYS', 'CTXSYS', 'OLAPSYS', 'MDSYS', 'WKSYS', 'ORDSYS', 'WK_TEST')
		///          and    TABLES.TABLE_NAME not like '%$%'
		///          and    TABLES.TABLE_NAME not like '%/%')
		///         union all
		///         select *
		///         from   (select SYNONYMS.OWNER		 as OBJECT_OWNER,
		///                        SYNONYMS.SYNONYM_NAME as OBJECT_NAME
		///                  from   SYS.DBA_SYNONYMS SYNONYMS
		///                  where  SYNONYMS.OWNER not in ('SYSTEM', 'XDB', 'SYS', 'TSMSYS', 'SYSMAN', 'EXFSYS', 'WMSYS', 'OUTLN', 'DBSNMP', 'DMSYS', 'CTXSYS', 'OLAPSYS', 'MDSYS', 'WKSYS', 'ORDSYS', 'WK_TEST')
		///                  and    SYNONYMS.TABLE_OWNER not in ('SYSTEM', 'XDB', 'SYS', 'TSMSYS', 'SYSMAN', 'EXFSYS', 'WMSYS', 'OUTLN', 'DBSNMP', 'DMSYS', 'CTXSYS', 'OLAPSYS', 'MDSYS', 'WKSYS', 'ORDSYS', 'WK_TEST')
		///                  and    SYNONYMS.TABLE_NAME not like '%$%'
		///                  and    SYNONYMS.TABLE_NAME not like '%/%')
		///         union all
		///         select *
		///         from   (select VIEWS.OWNER	 as OBJECT_OWNER,
		///                        VIEWS.VIEW_NAME as OBJECT_NAME
		///                  from   SYS.DBA_VIEWS VIEWS
		///                  where  VIEWS.OWNER not in ('SYSTEM', 'XDB', 'SYS', 'TSMSYS', 'SYSMAN', 'EXFSYS', 'WMSYS', 'OUTLN', 'DBSNMP', 'DMSYS', 'CTXSYS', 'OLAPSYS', 'MDSYS', 'WKSYS', 'ORDSYS', 'WK_TEST')
		///                  and VIEWS.VIEW_NAME not like '%$%'
		///                  and VIEWS.VIEW_NAME not like '%/%'))
		///			where OBJECT_OWNER = :OWNER
		///   order by OBJECT_NAME;
		/// </summary>
		private const string GetTableNamesSqlExtended = "select distinct OBJECT_NAME\r\n" +
														 "from  ((select TABLES.OWNER      as OBJECT_OWNER,\r\n" +
														 "               TABLES.TABLE_NAME as OBJECT_NAME\r\n" +
														 "        from   SYS.DBA_TABLES TABLES\r\n" +
														 "        where  TABLES.OWNER not in\r\n" +
														 "               ('SYSTEM', 'XDB', 'SYS', 'TSMSYS', 'SYSMAN', 'EXFSYS', 'WMSYS',\r\n" +
														 "                'OUTLN', 'DBSNMP', 'DMSYS', 'CTXSYS', 'OLAPSYS', 'MDSYS', 'WKSYS',\r\n" +
														 "                'ORDSYS', 'WK_TEST')\r\n" +
														 "        and    TABLES.TABLE_NAME not like '%$%'\r\n" +
														 "        and    TABLES.TABLE_NAME not like '%/%')\r\n" +
														 "union all\r\n" +
														 "select *\r\n" +
														 "from   (select SYNONYMS.OWNER        as OBJECT_OWNER,\r\n" +
														 "               SYNONYMS.SYNONYM_NAME as OBJECT_NAME\r\n" +
														 "        from   SYS.DBA_SYNONYMS SYNONYMS\r\n" +
														 "        where  SYNONYMS.OWNER not in\r\n" +
														 "               ('SYSTEM', 'XDB', 'SYS', 'TSMSYS', 'SYSMAN', 'EXFSYS', 'WMSYS',\r\n" +
														 "                'OUTLN', 'DBSNMP', 'DMSYS', 'CTXSYS', 'OLAPSYS', 'MDSYS', 'WKSYS',\r\n" +
														 "                'ORDSYS', 'WK_TEST')\r\n" +
														 "        and    SYNONYMS.TABLE_OWNER not in\r\n" +
														 "               ('SYSTEM', 'XDB', 'SYS', 'TSMSYS', 'SYSMAN', 'EXFSYS', 'WMSYS',\r\n" +
														 "                'OUTLN', 'DBSNMP', 'DMSYS', 'CTXSYS', 'OLAPSYS', 'MDSYS',\r\n" +
														 "                'WKSYS', 'ORDSYS', 'WK_TEST')\r\n" +
														 "        and    SYNONYMS.TABLE_NAME not like '%$%'\r\n" +
														 "        and    SYNONYMS.TABLE_NAME not like '%/%')\r\n" +
														 "union all\r\n" +
														 "select *\r\n" +
														 "from   (select VIEWS.OWNER     as OBJECT_OWNER,\r\n" +
														 "               VIEWS.VIEW_NAME as OBJECT_NAME\r\n" +
														 "        from   SYS.DBA_VIEWS VIEWS\r\n" +
														 "        where  VIEWS.OWNER not in\r\n" +
														 "               ('SYSTEM', 'XDB', 'SYS', 'TSMSYS', 'SYSMAN', 'EXFSYS', 'WMSYS',\r\n" +
														 "                'OUTLN', 'DBSNMP', 'DMSYS', 'CTXSYS', 'OLAPSYS', 'MDSYS', 'WKSYS',\r\n" +
														 "                'ORDSYS', 'WK_TEST')\r\n" +
														 "        and    VIEWS.VIEW_NAME not like '%$%'\r\n" +
														 "        and    VIEWS.VIEW_NAME not like '%/%'))\r\n" +
														 "where OBJECT_OWNER = :OWNER\r\n" +
														 "order by OBJECT_NAME";
		/// <summary>
		///   select SEQUENCE_NAME
		///   from SYS.DBA_SEQUENCES
		///   where  SEQUENCE_OWNER = :SEQUENCE_OWNER;
		/// </summary>
		private const string GetSequenceNamesSql = "select SEQUENCE_NAME\r\n" +
													"from SYS.DBA_SEQUENCES\r\n" +
													"where  SEQUENCE_OWNER = :SEQUENCE_OWNER";
		/// <summary>
		///   select C.COLUMN_NAME,
		///          C.DATA_TYPE,
		///          (case C.DATA_TYPE
		///            when 'System.Byte[]' then null
		///            when 'System.DateTime' then null
		///            else to_char(C.DATA_DEFAULT)
		///          end) as DATA_DEFAULT,
		///          C.DATA_LENGTH,
		///          C.NULLABLE,
		///          C.KEY_INDEX,
		///          C.DATA_SCALE,
		///          C.CALCULATED
		///   from   IT.TABLE_COLS C
		///   where  C.OWNER = :OWNER
		///   and    C.TABLE_NAME = :TABLE_NAME
		///   order by C.COLUMN_ID;
		/// </summary>
		private const string GetMetaColumnSqlSimple = "select C.COLUMN_NAME,\r\n" +
															"       C.DATA_TYPE,\r\n" +
															"       (case C.DATA_TYPE\r\n" +
															"         when 'System.Byte[]' then null\r\n" +
															"         when 'System.DateTime' then null\r\n" +
															"         else to_char(C.DATA_DEFAULT)\r\n" +
															"       end) as DATA_DEFAULT,\r\n" +
															"       C.DATA_LENGTH,\r\n" +
															"       C.NULLABLE,\r\n" +
															"       C.KEY_INDEX,\r\n" +
															"       C.DATA_SCALE,\r\n" +
															"       C.CALCULATED\r\n" +
															"from   IT.TABLE_COLS C\r\n" +
															"where  C.OWNER = :OWNER\r\n" +
															"and    C.TABLE_NAME = :TABLE_NAME\r\n" +
															"order by C.COLUMN_ID";
		/// <summary>
		///   select C.COLUMN_NAME,
		///          C.DATA_TYPE,
		///          (case C.DATA_TYPE
		///            when 'System.Byte[]' then null
		///            when 'System.DateTime' then null
		///            else C.DATA_DEFAULT
		///          end) as DATA_DEFAULT,
		///          C.DATA_LENGTH,
		///          C.NULLABLE,
		///          C.KEY_INDEX,
		///          C.DATA_SCALE,
		///			 trim(cast(K.COMMENTS as varchar2(255 char))) as COMMENTS,
		///			 C.CALCULATED
		///   from   IT.V_TABLE_COLS C left join SYS.DBA_COL_COMMENTS K
		///     on C.OWNER = K.OWNER and C.TABLE_NAME = K.TABLE_NAME and C.COLUMN_NAME = K.COLUMN_NAME
		///   where C.OWNER = :OWNER and C.TABLE_NAME = :TABLE_NAME
		///   order by C.COLUMN_ID;
		/// </summary>
		private const string GetMetaColumnSqlExtended = "select C.COLUMN_NAME,\r\n" +
															"       C.DATA_TYPE,\r\n" +
															"       (case C.DATA_TYPE\r\n" +
															"         when 'System.Byte[]' then null\r\n" +
															"         when 'System.DateTime' then null\r\n" +
															"         else C.DATA_DEFAULT\r\n" +
															"       end) as DATA_DEFAULT,\r\n" +
															"       C.DATA_LENGTH,\r\n" +
															"       C.NULLABLE,\r\n" +
															"       C.KEY_INDEX,\r\n" +
															"       C.DATA_SCALE,\r\n" +
															"       trim(cast(K.COMMENTS as varchar2(255 char))) as COMMENTS,\r\n" +
															"       C.CALCULATED\r\n" +
															"from   IT.V_TABLE_COLS C left join SYS.DBA_COL_COMMENTS K\r\n" +
															"  on C.OWNER = K.OWNER and C.TABLE_NAME = K.TABLE_NAME and C.COLUMN_NAME = K.COLUMN_NAME\r\n" +
															"where C.OWNER = :OWNER and C.TABLE_NAME = :TABLE_NAME\r\n" +
															"order by C.COLUMN_ID";

		/// <summary>
		/// Oracle error numbers: 942 is ORA-00942 and 1013 is ORA-01013. 1031, 6550 and 4068 follow
		/// the same pattern.
		/// </summary>
		internal const int TableOrViewNotFound = 942;
		internal const int OperationCanceled = 1013;
		internal const int PermissionDenied = 1031;
		const int ParameterError = 6550;
		const int PackageModified = 4068;
		#endregion

		#region statics

		private static int exceptionRevisorInitialized = 0;

		#endregion

		#region fields
		private bool extendedMetadata;
		private string dbUserId;
		private bool fatalOracleErrorOccured = false;
		#endregion

		#region Constructor
		public JaltaliaOracleServer()
			: base(OracleClientFactory.Instance,
			new OracleParser(),
			LobTypes,
			CreateFieldSerializer,
			(dr, ordinal) => ((OracleDataReader)dr).GetTimeSpan(ordinal))
		{
			// Register exception revisors
			if (exceptionRevisorInitialized == 0 && Interlocked.CompareExchange(ref exceptionRevisorInitialized, 1, 0) == 0)
			{
				ExceptionConverter.RegisterExceptionReviser<OracleException>(ReviseOracleException);
				ExceptionConverter.RegisterExceptionReviser<OracleTypeException>(ReviseOracleTypeException);
			}
		}

		private static DbFieldSerializer CreateFieldSerializer(DbTableSerializer tableSerializer, int ordinal, bool shouldEncodeAttributeNames)
		{
			return new OracleFieldSerializer(tableSerializer, ordinal, shouldEncodeAttributeNames);
		}

		#endregion

		#region Overrides of JaltaliaServerBase

		protected sealed override int ConnectCore(DbConnectionStringBuilder builder, DatabaseConfigurationElement dbConfig, ApplicationConfigurationElement appConfig, DbCommand dbCommand, DbCommand metaDbCommand)
		{
			JaltaliaAssert.IsNotNull(appConfig, "appConfig");
			extendedMetadata = appConfig.ExtendedMetadata;
			dbUserId = appConfig.DbUserId;
			OracleConnectionStringBuilder oBuilder = JaltaliaAssert.Is<OracleConnectionStringBuilder>(builder, "builder");
			oBuilder.UserID = appConfig.DbUserId;
			oBuilder.Password = appConfig.DbPassword;
			// Pooling is turned off at the driver level, and the session lifetime is managed by
			// this class instead. This lets a session with a fatal error be dropped rather than
			// handed back to a driver pool.
			oBuilder.Pooling = false;
			base.ConnectCore(oBuilder, dbConfig, appConfig, dbCommand, metaDbCommand);
			OracleCommand command = JaltaliaAssert.Is<OracleCommand>(dbCommand, "dbCommand");
			// The data command fetches up to 64 KB of LOB and LONG data inline, and uses a 64 KB
			// fetch buffer. Larger LOBs are read on demand.
			command.InitialLOBFetchSize = 65536;
			command.InitialLONGFetchSize = 65536;
			command.FetchSize = 65536;
			OracleCommand metaCommand = JaltaliaAssert.Is<OracleCommand>(metaDbCommand, "metaDbCommand");
			// The metadata query is fixed here and chosen by ExtendedMetadata. Only the extended
			// query returns the extra COMMENTS column. Both queries bind OWNER and TABLE_NAME,
			// which are added below in that order.
			metaCommand.CommandText = extendedMetadata ? GetMetaColumnSqlExtended : GetMetaColumnSqlSimple;
			// On the metadata command, -1 fetches LOB and LONG values in full. This is needed
			// because DATA_DEFAULT may be a LONG column.
			metaCommand.InitialLOBFetchSize = -1;
			metaCommand.InitialLONGFetchSize = -1;
			metaCommand.Parameters.Add("OWNER", OracleDbType.Varchar2, 64);
			metaCommand.Parameters.Add("TABLE_NAME", OracleDbType.Varchar2, 64);
			// The Oracle session id (SID) is returned as the connection id. It is read after the
			// base connect, because the query needs an open session.
			return Convert.ToInt32(QueryScalar(GetSessionIdSql), CultureInfo.InvariantCulture);
		}

		#endregion

		#region Overrides of JaltaliaDbServerBase

		public override bool CanBePooled => !fatalOracleErrorOccured && base.CanBePooled;

		public sealed override object GetSequenceValue(string schemaName, string sequenceName)
		{
			return QueryScalar(GetSequenceValueSql.FormatWith(schemaName, sequenceName));
		}

		public override string GetSequenceValuesSql(string schemaName, string sequenceName, int count)
		{
			return GetSequenceValuesSqlTemplate.FormatWith(schemaName, sequenceName, count);
		}

		public sealed override DateTime DbNow => (DateTime)QueryScalar(GetDbNowSql);

		protected sealed override bool WasProcedureChanged(Exception exception)
		{
			// ORA-06550: line x, column y:
			// ORA-04068: existing state of packages has been discarded
			OracleException oEx = exception as OracleException;
			// These errors are taken to mean that the called procedure or package changed since it
			// was last compiled or bound.
			return oEx != null && (oEx.Number == ParameterError || oEx.Number == PackageModified);
		}

		protected sealed override string DatabaseServerNameCore => QueryScalar(GetDatabaseServerNameSql).ToString();

		#endregion

		#region Implementation of JaltaliaDbServerBase

		protected override void SetSequenceNamesSql(string schemaName)
		{
			// The schema name is bound to :SEQUENCE_OWNER, not formatted into the SQL text.
			SqlParser.PrepareCommand(GetSequenceNamesSql, CommandType.Text, new object[] { schemaName });
		}

		protected sealed override string GetSchemaNamesSql(SchemaKind schemaKind)
		{
			switch (schemaKind)
			{
				case SchemaKind.Table: return extendedMetadata ? GetTableSchemaNamesSqlExtended : GetTableSchemaNamesSqlSimple;
				case SchemaKind.Sequence: return GetSequenceSchemaNamesSql;
				// Only the table/view and sequence schema kinds are supported.
				default: throw new ArgumentOutOfRangeException("schemaKind");
			}
		}

		protected sealed override string TableNamesCommand => extendedMetadata ? GetTableNamesSqlExtended : GetTableNamesSqlSimple;

		protected override void SetParameterValue(DbParameter parameter, object value, MetaTable metaTable, string columnName)
		{
			JaltaliaAssert.IsNotNull(parameter, nameof(parameter));
			JaltaliaAssert.IsNotNull(metaTable, nameof(metaTable));

			parameter.Value = value;
			if (value == null || value is DBNull)
			{
				var oracleParameter = JaltaliaAssert.Is<OracleParameter>(parameter, nameof(parameter));
				var dataType = metaTable[columnName].DataType;
				// Parameters with a null or DBNull value carry no type information. The Oracle
				// type is therefore taken from the column's metadata type. This throws if
				// columnName is not in metaTable.
				oracleParameter.OracleDbType = OracleParser.GetOracleType(dataType);
			}
		}

		protected sealed override bool TrySetPrimaryKey(DataTable dataTable, MetaTable metaTable)
		{
			JaltaliaAssert.IsNotNull(dataTable, nameof(dataTable));

			// ROWID is always excluded from change logging, even when a real primary key exists.
			// ROWID becomes the key only when the base found no primary key. In either case, a
			// table with a ROWID column reports that a key is present.
			bool found = base.TrySetPrimaryKey(dataTable, metaTable);
			DataColumn rowIdColumn = dataTable.Columns[RowIdColumnName];
			if (rowIdColumn != null)
			{
				rowIdColumn.ExtendedProperties["LogChanges"] = 0;
				if (!found)
				{
					dataTable.PrimaryKey = new[] { rowIdColumn };
				}
				return true;
			}
			return found;
		}

		private static Exception ReviseOracleException(OracleException exception, UpdateRecordInformation record, string cancellationId)
		{
			return exception != null
					   ? new JaltaliaDbException(exception.Message, 0,
											  exception.Number, exception.Procedure, exception.DataSource,
											  record, cancellationId,
											  exception.Number == OperationCanceled)
					   : null;
		}

		private static Exception ReviseOracleTypeException(OracleTypeException exception, UpdateRecordInformation record, string cancellationId)
		{
			// OracleTypeException has no procedure or data source, so these are passed as empty
			// strings.
			return exception != null
					   ? new JaltaliaDbException(exception.Message, 0,
											  exception.Number, string.Empty, string.Empty,
											  record, cancellationId,
											  exception.Number == OperationCanceled)
					   : null;
		}

		#endregion

		#region Overrides of JaltaliaDbServerBase

		protected override void HandleDatabaseException(Exception exception)
		{
			base.HandleDatabaseException(exception);
			OracleException oEx = exception as OracleException;
			if (oEx != null)
			{
				// Once a cancelled operation (ORA-01013) or a configured fatal error has been seen
				// on this session, it is never reused. CanBePooled then returns false for the rest
				// of this instance's life, and the flag is never reset.
				if (oEx.Number == OperationCanceled || Configuration.AllSettings.Any(settings => settings.FatalOracleErrors.IsFatalError(oEx.Number)))
				{
					// http://forums.oracle.com/forums/thread.jspa?threadID=773514
					fatalOracleErrorOccured = true;
				}

				// if the exception occurs while performing e.g. a table data query, the user specified in the
				// connection string might only has permission to select from the MetaTable view, therefore,
				// we throw a permissions exception instead

				if (permissionErrors.Contains(oEx.Number))
				{
					string errorMessage = ServerErrors.DbPermissionMissing.FormatWith(dbUserId, Command.CommandText, oEx.Message);
					Logger.WarnFormat(errorMessage);
					throw new JaltaliaDbException(errorMessage, 0, oEx.Number, oEx.Procedure, oEx.DataSource, null, null, false);
				}

				// ORA-06550 on a data path becomes a DataException carrying the original
				// exception. The base handler runs first, so it has already seen the raw
				// exception.
				if (oEx.Number == ParameterError)
				{
					throw new DataException(oEx.Message, oEx);
				}
			}
		}

		public override void Cancel()
		{
			// avoid connection being closed before actual query execution is finished
			Command.SetFieldValue("m_bExecuteInProgress", true);
			// Cancel reaches into private fields of the Oracle command by reflection. These fields
			// mark execution as in progress and not yet complete on the server, so the base cancel
			// does not close the connection while the query is still running. If the provider
			// renames these fields, the lookup fails or has no effect.
			Command.GetFieldValue<object>("m_commandImpl").SetFieldValue("m_bServerExecutionComplete", false);
			base.Cancel();
		}

		#endregion

		#region Implementation of JaltaliaDbServerBase

		/// <summary>
		/// Each read of this property creates a new lock provider. The provider uses the current
		/// connection, a cloned parser and this class's exception handling.
		/// </summary>
		protected override LockProviderBase LockProviderCore => new OracleLockProvider(Connection, SqlParser.Clone(), HandleDatabaseException);

		#endregion
	}
}
