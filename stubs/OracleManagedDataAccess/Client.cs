// Stand-in for the Oracle data provider for .NET Framework (Oracle.ManagedDataAccess.Client), which is not
// served. Only the members the data server calls. No Oracle server can be reached from here: opening a
// connection fails as it does when no listener answers (ORA-12541).
using System.Collections;
using System.Data;
using System.Data.Common;
using Oracle.ManagedDataAccess.Types;

namespace Oracle.ManagedDataAccess.Client
{
  public enum OracleDbType { BFile, Blob, Byte, Char, Clob, Date, Decimal, Double, Int16, Int32, Int64, NChar, NClob, NVarchar2, Single, TimeStamp, Varchar2 }

  public enum OracleCollectionType { None, PLSQLAssociativeArray }

  public enum OracleParameterStatus { Success, NullFetched, NullInsert, Truncation }

  public sealed class OracleClientFactory : DbProviderFactory
  {
    public static readonly OracleClientFactory Instance = new OracleClientFactory();
    public override DbConnection CreateConnection() => new OracleConnection();
    public override DbCommand CreateCommand() => new OracleCommand();
    public override DbParameter CreateParameter() => new OracleParameter();
    public override DbConnectionStringBuilder CreateConnectionStringBuilder() => new OracleConnectionStringBuilder();
    public override DbDataAdapter CreateDataAdapter() => new OracleDataAdapter();
  }

  public sealed class OracleException : DbException
  {
    internal OracleException(int number, string message, string dataSource) : base(message) { Number = number; DataSource = dataSource; }
    public int Number { get; }
    public string DataSource { get; }
    public string Procedure => string.Empty;
  }

  public sealed class OracleConnectionStringBuilder : DbConnectionStringBuilder
  {
    public OracleConnectionStringBuilder() { }
    public OracleConnectionStringBuilder(string connectionString) => ConnectionString = connectionString;
    public string DataSource { get => Get("Data Source"); set => this["Data Source"] = value; }
    public string UserID { get => Get("User Id"); set => this["User Id"] = value; }
    public string Password { get => Get("Password"); set => this["Password"] = value; }
    public bool Pooling { get => !TryGetValue("Pooling", out var v) || Convert.ToBoolean(v); set => this["Pooling"] = value; }
    private string Get(string key) => TryGetValue(key, out var v) ? Convert.ToString(v) : string.Empty;
  }

  public sealed class OracleConnection : DbConnection
  {
    private ConnectionState state = ConnectionState.Closed;
    public OracleConnection() { }
    public OracleConnection(string connectionString) => ConnectionString = connectionString;
    public override string ConnectionString { get; set; } = string.Empty;
    public override string Database => string.Empty;
    public override string DataSource => new OracleConnectionStringBuilder(ConnectionString).DataSource;
    public override string ServerVersion => throw NotOpen();
    public override ConnectionState State => state;
    public override void ChangeDatabase(string databaseName) => throw new NotSupportedException();
    public override void Close() => state = ConnectionState.Closed;

    public override void Open()
    {
      if (state == ConnectionState.Open) throw new InvalidOperationException("Connection is already open");
      // ODP.NET's Open connects to the listener named by Data Source. Here any call on a closed
      // connection throws ORA-12541, and since nothing ever sets state to Open, State stays
      // Closed.
      throw new OracleException(12541, "ORA-12541: TNS:no listener (" + DataSource + ")", DataSource);
    }

    public new OracleCommand CreateCommand() => new OracleCommand { Connection = this };
    protected override DbCommand CreateDbCommand() => CreateCommand();
    protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => throw NotOpen();
    internal static InvalidOperationException NotOpen() => new InvalidOperationException("Connection must be open for this operation");
  }

  public sealed class OracleCommand : DbCommand
  {
    private readonly OracleParameterCollection parameters = new OracleParameterCollection();
    private bool m_bExecuteInProgress;
    private readonly CommandState m_commandImpl = new CommandState();
    public override string CommandText { get; set; } = string.Empty;
    public override int CommandTimeout { get; set; }
    public override CommandType CommandType { get; set; } = CommandType.Text;
    public override UpdateRowSource UpdatedRowSource { get; set; }
    public override bool DesignTimeVisible { get; set; }
    public long FetchSize { get; set; } = 131072;
    public int InitialLOBFetchSize { get; set; }
    public int InitialLONGFetchSize { get; set; }
    public new OracleConnection? Connection { get; set; }
    public new OracleParameterCollection Parameters => parameters;
    protected override DbConnection? DbConnection { get => Connection; set => Connection = (OracleConnection?)value; }
    protected override DbParameterCollection DbParameterCollection => parameters;
    protected override DbTransaction? DbTransaction { get; set; }
    /// <summary>
    /// ODP.NET's Cancel asks the server to stop the running command; here it only clears two flags
    /// and sends nothing.
    /// </summary>
    public override void Cancel() => m_bExecuteInProgress = m_commandImpl.m_bServerExecutionComplete = false;
    public override void Prepare() => CheckOpen();
    protected override DbParameter CreateDbParameter() => new OracleParameter();
    /// <summary>
    /// After CheckOpen these three return fixed results (0, null and a null reader) and run
    /// nothing, but they are never reached because State is never Open.
    /// </summary>
    public override int ExecuteNonQuery() { CheckOpen(); return 0; }
    public override object? ExecuteScalar() { CheckOpen(); return null; }
    protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { CheckOpen(); return null!; }

    // A command can only run on an open connection, and no connection opens here.
    internal void CheckOpen()
    {
      if (Connection?.State != ConnectionState.Open) throw OracleConnection.NotOpen();
    }

    private sealed class CommandState { internal bool m_bServerExecutionComplete; }
  }

  public sealed class OracleParameter : DbParameter, ICloneable, IDisposable
  {
    private OracleDbType? oracleDbType;
    private object? value;
    public OracleParameter() { }
    public OracleParameter(string name, OracleDbType type) { ParameterName = name; oracleDbType = type; }

    public OracleDbType OracleDbType { get => oracleDbType ?? TypeOf(value); set => oracleDbType = value; }
    public OracleCollectionType CollectionType { get; set; }
    public int[]? ArrayBindSize { get; set; }
    public OracleParameterStatus[]? ArrayBindStatus { get; set; }
    public override DbType DbType { get; set; } = DbType.String;
    public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
    public override bool IsNullable { get; set; }
    public override string ParameterName { get; set; } = string.Empty;
    public override int Size { get; set; }
    public override string SourceColumn { get; set; } = string.Empty;
    public override bool SourceColumnNullMapping { get; set; }
    public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
    public override object? Value { get => value; set => this.value = value; }
    public override void ResetDbType() => oracleDbType = null;
    public object Clone() => MemberwiseClone();
    public void Dispose() => value = null;

    // The provider's type for a value whose type was not set.
    private static OracleDbType TypeOf(object? value)
    {
      switch (value)
      {
        case DateTime _: return OracleDbType.TimeStamp;
        case decimal _: return OracleDbType.Decimal;
        case double _: return OracleDbType.Double;
        case float _: return OracleDbType.Single;
        case long _: return OracleDbType.Int64;
        case int _: return OracleDbType.Int32;
        case short _: return OracleDbType.Int16;
        case byte _: return OracleDbType.Byte;
        case byte[] _: return OracleDbType.Blob;
        default: return OracleDbType.Varchar2;
      }
    }
  }

  public sealed class OracleParameterCollection : DbParameterCollection
  {
    private readonly List<OracleParameter> items = new List<OracleParameter>();

    public OracleParameter Add(string name, OracleDbType dbType, int size = 0, ParameterDirection direction = ParameterDirection.Input)
    {
      var parameter = new OracleParameter(name, dbType) { Size = size, Direction = direction };
      items.Add(parameter);
      return parameter;
    }

    public override int Count => items.Count;
    public override object SyncRoot => items;
    public override int Add(object value) { items.Add((OracleParameter)value); return items.Count - 1; }
    public override void AddRange(Array values) { foreach (var v in values) Add(v); }
    public override void Clear() => items.Clear();
    public override bool Contains(object value) => items.Contains(value as OracleParameter);
    public override bool Contains(string value) => IndexOf(value) >= 0;
    public override void CopyTo(Array array, int index) => ((ICollection)items).CopyTo(array, index);
    public override IEnumerator GetEnumerator() => items.GetEnumerator();
    public override int IndexOf(object value) => items.IndexOf(value as OracleParameter);
    public override int IndexOf(string parameterName) => items.FindIndex(p => string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase));
    public override void Insert(int index, object value) => items.Insert(index, (OracleParameter)value);
    public override void Remove(object value) => items.Remove((OracleParameter)value);
    public override void RemoveAt(int index) => items.RemoveAt(index);
    public override void RemoveAt(string parameterName) => items.RemoveAt(IndexOf(parameterName));
    protected override DbParameter GetParameter(int index) => items[index];
    protected override DbParameter GetParameter(string parameterName) => items[IndexOf(parameterName)];
    protected override void SetParameter(int index, DbParameter value) => items[index] = (OracleParameter)value;
    protected override void SetParameter(string parameterName, DbParameter value) => items[IndexOf(parameterName)] = (OracleParameter)value;
  }

  /// <summary>
  /// ODP.NET's DeriveParameters fills the command's Parameters from the server; this one adds none
  /// and only calls CheckOpen, which always throws here.
  /// </summary>
  public static class OracleCommandBuilder
  {
    /// <summary>Reads a procedure's parameters from the server; needs an open connection.</summary>
    public static void DeriveParameters(OracleCommand command) => command.CheckOpen();
  }

  public abstract class OracleDataReader : DbDataReader
  {
    public OracleDecimal GetOracleDecimal(int i) => IsDBNull(i) ? default : new OracleDecimal(GetDecimal(i));
    public TimeSpan GetTimeSpan(int i) => (TimeSpan)GetValue(i);
  }

  /// <summary>
  /// This adapter declares nothing of its own, so it lacks ODP.NET's constructors that take a
  /// select command, or command text and a connection.
  /// </summary>
  public sealed class OracleDataAdapter : DbDataAdapter { }
}
