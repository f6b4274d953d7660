// Stands in for SQL Server's parser (SqlServerParser): the data server's SQL for PostgreSQL through Npgsql, and
// the SQL Server dialect that clients send (and that the parser's merge and delete statements use) adapted to it.
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Jaltalia.Data.Interfaces;
using Npgsql;

namespace Jaltalia.Data.Server
{
    /// <summary>
    /// A <see cref="SqlParserBase"/> for PostgreSQL: @ parameters, "quoted" identifiers, and "if not found" as
    /// the statement that runs an insert only when the preceding update changed no row.
    /// </summary>
    public sealed class PostgreSqlParser : SqlParserBase
    {
        private static readonly Dictionary<TypeCode, DbType> dbTypes = new Dictionary<TypeCode, DbType>
        {
            { TypeCode.Boolean, DbType.Boolean }, { TypeCode.Byte, DbType.Int16 }, { TypeCode.DateTime, DbType.DateTime },
            { TypeCode.Decimal, DbType.Decimal }, { TypeCode.Double, DbType.Double }, { TypeCode.Int16, DbType.Int16 },
            { TypeCode.Int32, DbType.Int32 }, { TypeCode.Int64, DbType.Int64 }, { TypeCode.Single, DbType.Single },
        };

        // begin <update>; if not found then <insert>; end if; end;  (the merge of SqlParserBase)
        private static readonly Regex merge = new Regex(@"^\s*begin\s+(update\b.*?;)\s*if not found then\s+(insert\b.*?);\s*end if;\s*end;\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex top = new Regex(@"\bselect\s+(distinct\s+)?top\s*(\(\s*([^()]+?)\s*\)|(\d+))\s*", RegexOptions.IgnoreCase);
        private static readonly Regex updateAlias = new Regex(@"^(?:\s*/\*.*?\*/)?\s*update\s+(""[^""]+""\.)?""[^""]+""\s+(?:as\s+)?(""[^""]+"")\s+set\s", RegexOptions.IgnoreCase);
        private const string subStatement = @"(\((?>[^()]+|\((?<d>)|\)(?<-d>))*(?(d)(?!))\)\s+as\s+""[^""]+"")";
        private static readonly (Regex Pattern, string Replacement)[] replacements =
        {
            (new Regex(@"\s*\bwith\s*\(\s*nolock\s*\)", RegexOptions.IgnoreCase), string.Empty),
            (new Regex(@"\bgetdate\s*\(\s*\)", RegexOptions.IgnoreCase), "localtimestamp"),
            (new Regex(@"\bisnull\s*\(", RegexOptions.IgnoreCase), "coalesce("),
            (new Regex(@"\blen\s*\(", RegexOptions.IgnoreCase), "length("),
            (new Regex(@"\bcross\s+apply\b", RegexOptions.IgnoreCase), "cross join lateral"),
            (new Regex(@"\bouter\s+apply\s*" + subStatement, RegexOptions.IgnoreCase), "left join lateral $1 on true"),
            (new Regex(@"^\s*delete\s+(?!from\b)", RegexOptions.IgnoreCase), "delete from "),
            // delete from "t" from "t" "a" where / update "a" set ... from "t" "a" where: SQL Server binds the target
            // to the table's one reference in FROM; PostgreSQL names the table once, with its alias
            (new Regex(@"^(?<c>(\s*/\*.*?\*/)?\s*)delete\s+from\s+(?<t>(""[^""]+""\.)?""[^""]+"")\s+from\s+\k<t>\s+(?=""[^""]+""(\s+where\b|\s*$))", RegexOptions.IgnoreCase), "${c}delete from ${t} "),
            (new Regex(@"^(?<c>(\s*/\*.*?\*/)?\s*)update\s+(?<a>""[^""]+"")\s+set\s+(?<s>.*?)\s+from\s+(?<t>(""[^""]+""\.)?""[^""]+"")\s+\k<a>(?=\s+where\b|\s*$)", RegexOptions.IgnoreCase), "${c}update ${t} ${a} set ${s}"),
        };

        public PostgreSqlParser() : base('@', true, "\"", "\"", "if not found then", "end if;")
        {
        }

        protected override void SetParameterValue(DbParameter parameter, object value, MetaTable metaTable, string columnName)
        {
            // SQL Server converts a text value (such as a column default) to the column's type itself; PostgreSQL
            // wants the value in that type, and a null with the type named.
            Type type = metaTable[columnName].DataType;
            if (value is string text && type != typeof(string) && type != typeof(byte[]))
            {
                try { value = type == typeof(Guid) ? new Guid(text) : Convert.ChangeType(text.Trim('\''), type, CultureInfo.InvariantCulture); }
                catch (FormatException) { }
            }

            parameter.Value = value ?? DBNull.Value;
            if (value == null)
            {
                parameter.DbType = GetDbType(type);
            }
        }

        protected override void SetParameterValue(DbParameter parameter, object value) => base.SetParameterValue(parameter, value ?? DBNull.Value);

        protected override void DeriveProcedureParametersCore(DbCommand dbCommand) => NpgsqlCommandBuilder.DeriveParameters((NpgsqlCommand)dbCommand);

        protected override DbParameter CloneParameter(DbParameter sourceParameter) => ((NpgsqlParameter)sourceParameter).Clone();

        internal override void CreateSqlParameters(IList<object> sqlParameters) => new SqlParameterCreator(this, sqlParameters, false, false).Execute();

        internal static DbType GetDbType(Type type) =>
            dbTypes.TryGetValue(Type.GetTypeCode(type), out DbType dbType) ? dbType
            : type == typeof(byte[]) ? DbType.Binary : type == typeof(Guid) ? DbType.Guid : DbType.String;

        /// <summary>Adapts SQL in SQL Server's dialect to PostgreSQL; SQL in PostgreSQL's passes unchanged.</summary>
        internal static string Adapt(string sql)
        {
            // The merge block cannot take bind parameters in PL/pgSQL: it runs as two statements, the insert giving
            // way to the row that the update brought back.
            Match match = merge.Match(sql);
            if (match.Success)
            {
                return match.Groups[1].Value + " " + match.Groups[2].Value + " on conflict do nothing";
            }

            var builder = new StringBuilder(sql.Length + 16);
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'' || c == '"')
                {
                    int end = sql.IndexOf(c, i + 1);
                    end = end < 0 ? sql.Length - 1 : end;
                    builder.Append(sql, i, end - i + 1);
                    i = end;
                }
                else
                {
                    builder.Append(c == '[' || c == ']' ? '"' : c);
                }
            }

            sql = builder.ToString();
            foreach (var (pattern, replacement) in replacements)
            {
                sql = pattern.Replace(sql, replacement);
            }

            // update "t" [as] "a" set "a"."c" = ...: PostgreSQL names the set columns without the alias
            Match alias = updateAlias.Match(sql);
            if (alias.Success)
            {
                int where = sql.IndexOf(" where ", alias.Length, StringComparison.OrdinalIgnoreCase);
                where = where < 0 ? sql.Length : where;
                sql = sql.Substring(0, where).Replace(alias.Groups[2].Value + ".", string.Empty) + sql.Substring(where);
            }

            // select top (n) ... becomes select ... limit n, the limit closing the select's own parentheses
            for (Match m = top.Match(sql); m.Success; m = top.Match(sql))
            {
                string count = m.Groups[3].Success ? m.Groups[3].Value : m.Groups[4].Value;
                int end = m.Index + m.Length, depth = 0;
                for (; end < sql.Length && depth >= 0 && sql[end] != ';'; end++)
                {
                    depth += sql[end] == '(' ? 1 : sql[end] == ')' ? -1 : 0;
                }
                end = depth < 0 ? end - 1 : end;
                sql = sql.Substring(0, m.Index) + "select " + m.Groups[1].Value + sql.Substring(m.Index + m.Length, end - m.Index - m.Length).TrimEnd()
                    + " limit " + count + sql.Substring(end);
            }

            return sql;
        }
    }
}
