/*
 * Supplies the Oracle settings for the shared SQL parser: ':' parameter markers, double-quoted
 * identifiers, and a PL/SQL block that tests sql%rowcount for statements that affected no rows. It
 * maps CLR types to OracleDbType and fills parameters, using DBNull for null values. When a
 * parameter's type is TimeStamp, it replaces that type with one mapped from the value's CLR type.
 * Before deriving procedure parameters, it strips trailing empty parentheses from the command
 * text, and it clones parameters through OracleParameter.
 */
using Jaltalia.Data.Interfaces;
using Oracle.ManagedDataAccess.Client;
using Oracle.ManagedDataAccess.Types;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace Jaltalia.Data.Server
{
  public sealed class OracleParser : SqlParserBase
  {
    /// <summary>Constructor: OracleParser</summary>
    /// <remarks>
    /// <para>Straight from BabelSqlWrapper.xml.</para>
    /// </remarks>
    public OracleParser()
      : base(parameterMarker: ':', markerInParameterName: false, quotePrefix: "\"", quoteSuffix: "\"",
                   ifNoRowsAffectedStatementStart: "if (sql%rowcount = 0) then", ifNoRowsAffectedStatementEnd: "\r  end if;")
    {
    }

    /// <param name="metaTable">Used for Oracle only, where ParameterDirection is on a row by row basis.</param>
    /// <param name="columnName">Used for Oracle only, where ParameterDirection is on a row by row basis.</param>
    protected override void SetParameterValue(DbParameter parameter, object value, MetaTable metaTable,
                                              string columnName)
    {
      // Only OracleParameter instances are accepted; the assertion gives the typed parameter used
      // below.
      var oracleParameter = JaltaliaAssert.Is<OracleParameter>(parameter, nameof(parameter));
      if (value == null)
      {
        oracleParameter.IsNullable = true;
        oracleParameter.Value = DBNull.Value;
        // With no value to infer from, the type comes from the DataType of the named column in the
        // meta table.
        oracleParameter.OracleDbType = GetOracleType(metaTable[columnName].DataType);
      }
      else
      {
        oracleParameter.Value = value;
        // A TimeStamp type is swapped for the mapped type of the value; a DateTime value, for
        // example, has TypeCode.DateTime and so becomes OracleDbType.Date.
        if (oracleParameter.OracleDbType == OracleDbType.TimeStamp)
        {
          oracleParameter.OracleDbType = GetOracleType(value.GetType());
        }
      }
    }

    /// <summary>
    /// Unsigned types map to a wider signed type, UInt16 to Int32 and UInt32 to Int64, and SByte
    /// maps to Int16.
    /// </summary>
    private static readonly Dictionary<TypeCode, OracleDbType> typeMapping = new Dictionary<TypeCode, OracleDbType>()
    {
      { TypeCode.Byte, OracleDbType.Byte },
      { TypeCode.DateTime, OracleDbType.Date },
      { TypeCode.Decimal, OracleDbType.Decimal },
      { TypeCode.Double, OracleDbType.Double },
      { TypeCode.Int16, OracleDbType.Int16 },
      { TypeCode.Int32, OracleDbType.Int32 },
      { TypeCode.Int64, OracleDbType.Int64 },
      { TypeCode.SByte, OracleDbType.Int16 },
      { TypeCode.Single, OracleDbType.Single },
      { TypeCode.String, OracleDbType.Varchar2 },
      { TypeCode.UInt16, OracleDbType.Int32 },
      { TypeCode.UInt32, OracleDbType.Int64 },
      { TypeCode.UInt64, OracleDbType.Int64 },
    };

    /// <summary>
    /// Types not in the table, such as Guid or Boolean, fall through to Varchar2, except byte
    /// arrays, which become Blob.
    /// </summary>
    internal static OracleDbType GetOracleType(Type dataType)
    {
      if (typeMapping.TryGetValue(Type.GetTypeCode(dataType), out var result))
      {
        return result;
      }
      if (dataType == typeof(byte[]))
      {
        return OracleDbType.Blob;
      }
      return OracleDbType.Varchar2;
    }

    internal sealed override void CreateSqlParameters(IList<object> sqlParameters)
    {
      // Parameter names are made unique and are compared case-sensitively.
      new SqlParameterCreator(this, sqlParameters, forceUniqueParameterNames: true, areParameterNamesCaseSensitive: true).Execute();
    }

    /// <summary>
    /// Same null and TimeStamp handling as the meta-table overload, but the value is assigned
    /// through the base implementation.
    /// </summary>
    protected sealed override void SetParameterValue(DbParameter parameter, object value)
    {
      var oracleParameter = JaltaliaAssert.Is<OracleParameter>(parameter, nameof(parameter));
      if (value is null)
      {
        oracleParameter.IsNullable = true;
        base.SetParameterValue(parameter, DBNull.Value);
      }
      else
      {
        base.SetParameterValue(parameter, value);
        if (oracleParameter.OracleDbType == OracleDbType.TimeStamp)
        {
          oracleParameter.OracleDbType = GetOracleType(value.GetType());
        }
      }
    }

    protected sealed override void DeriveProcedureParametersCore(DbCommand dbCommand)
    {
      // DeriveParameters needs a bare procedure name, so trailing empty parentheses are removed
      // first.
      dbCommand.CommandText = RemoveEmptyBrackets(dbCommand.CommandText);
      OracleCommandBuilder.DeriveParameters((OracleCommand)dbCommand);
    }

    /// <summary>
    /// Removes a trailing ´()' if present.<br />
    /// For Oracle <see cref="OracleCommandBuilder.DeriveParameters(OracleCommand)"/> fails if Command is 'MyProcedure()' and works with 'MyProcedure'.
    /// </summary>
    /// <param name="command"></param>
    private static string RemoveEmptyBrackets(string command)
    {
      // Walks back from the end over whitespace, then expects ')' and, after more whitespace, '('.
      // Example: "MyProc()" leaves i at 5 after both brackets and returns "MyProc". Example:
      // "P(1)" is returned unchanged because the character before ')' is not '('. An empty command
      // also comes back unchanged.
      StringBuilder builder = new StringBuilder(command);
      int i = builder.Length - 1;
      void SkipWhiteSpace()
      {
        while (i >= 0 && char.IsWhiteSpace(builder[i]))
        {
          i--;
        }
      }
      SkipWhiteSpace();
      if (i >= 0 && builder[i--] == ')')
      {
        SkipWhiteSpace();
        if (i >= 0 && builder[i--] == '(')
        {
          return builder.ToString(0, i + 1);//i points to last character to be copied in this case!
        }
      }
      return command;
    }

    protected sealed override DbParameter CloneParameter(DbParameter sourceParameter)
    {
      // Clones through OracleParameter, so the copy keeps the Oracle-specific settings.
      return (DbParameter)JaltaliaAssert.Is<OracleParameter>(sourceParameter, nameof(sourceParameter)).Clone();
    }
  }
}
