// Stands in for Remotion.Linq.SqlBackend's SQL generation stage (SqlGeneration namespace): statement text, parameters and the in-memory projection that reads result rows.
using System.Collections;
using System.Globalization;
using System.Linq.Expressions;
using Remotion.Linq.Clauses;
using Remotion.Linq.Parsing;
using Remotion.Linq.SqlBackend.SqlStatementModel;
using Remotion.Linq.SqlBackend.SqlStatementModel.Resolved;
using Remotion.Linq.SqlBackend.SqlStatementModel.SqlSpecificExpressions;
using Remotion.Linq.SqlBackend.SqlStatementModel.Unresolved;

namespace Remotion.Linq.SqlBackend.SqlGeneration
{
  /// <summary>
  /// Turns a resolved SQL statement model into command text. DefaultSqlGenerationStage hands
  /// statements to SqlStatementTextGenerator, which writes the clauses in a fixed order (SELECT,
  /// DISTINCT, TOP, projection, FROM, WHERE, GROUP BY, ORDER BY) and calls back into the stage for
  /// each part. The stage sends FROM tables to SqlTableAndJoinTextGenerator and expressions to the
  /// generating visitors, and sub-statements return to the stage the same way. Every one of these
  /// writers appends to the same ISqlCommandBuilder passed down the calls, so text and parameters
  /// come out in the order the parts are visited.
  /// </summary>
  public enum SetOperationsMode { StatementIsSetCombined, StatementIsNotSetCombined }

  /// <summary>A column of the result: its name and its position in the projection.</summary>
  public sealed class ColumnID
  {
    public ColumnID (string columnName, int position)
    {
      ColumnName = columnName;
      Position = position;
    }

    public string ColumnName { get; }
    public int Position { get; }
    public override string ToString () => $"{ColumnName} ({Position})";
  }

  public struct CommandParameter
  {
    public CommandParameter (string name, object value)
    {
      Name = name;
      Value = value;
    }

    public string Name { get; }
    public object Value { get; }
  }

  /// <summary>One row of a result, read by the in-memory projection.</summary>
  public interface IDatabaseResultRow
  {
    T GetValue<T> (ColumnID columnID);
    T GetEntity<T> (params ColumnID[] columnIDs);
  }

  /// <summary>The generated statement: text, parameters and the projection from a result row to a result item.</summary>
  public struct SqlCommandData
  {
    readonly ParameterExpression inMemoryProjectionParameter;
    readonly Expression inMemoryProjectionBody;

    public SqlCommandData (string commandText, CommandParameter[] parameters, ParameterExpression inMemoryProjectionParameter, Expression inMemoryProjectionBody)
    {
      CommandText = commandText ?? throw new ArgumentNullException (nameof (commandText));
      Parameters = parameters ?? throw new ArgumentNullException (nameof (parameters));
      this.inMemoryProjectionParameter = inMemoryProjectionParameter;
      this.inMemoryProjectionBody = inMemoryProjectionBody;
    }

    public string CommandText { get; }
    public CommandParameter[] Parameters { get; }

    public Expression<Func<IDatabaseResultRow, T>> GetInMemoryProjection<T> ()
      => Expression.Lambda<Func<IDatabaseResultRow, T>> (inMemoryProjectionBody.Type == typeof (T) ? inMemoryProjectionBody : Expression.Convert (inMemoryProjectionBody, typeof (T)), inMemoryProjectionParameter);
  }

  public interface ISqlCommandBuilder
  {
    ParameterExpression InMemoryProjectionRowParameter { get; }
    CommandParameter CreateParameter (object value);
    CommandParameter GetOrCreateParameter (ConstantExpression constantExpression);
    CommandParameter AppendParameter (object value);
    void Append (string stringToAppend);
    void AppendSeparated<T> (string separator, IEnumerable<T> values, Action<ISqlCommandBuilder, T> appender);
    void AppendIdentifier (string identifier);
    void AppendStringLiteral (string value);
    void AppendFormat (string stringToAppend, params object[] parameters);
    void SetInMemoryProjectionBody (Expression body);
    Expression GetInMemoryProjectionBody ();
    string GetCommandText ();
    CommandParameter[] GetCommandParameters ();
    SqlCommandData GetCommand ();
  }

  public interface ISqlCustomTextExpressionVisitor { Expression VisitSqlCustomText (SqlCustomTextExpression expression); }

  /// <summary>Text written into the statement as it is (a type name, a keyword).</summary>
  public class SqlCustomTextExpression : SqlExtensionExpression
  {
    public SqlCustomTextExpression (string sqlText, Type type) : base (type) { Text = sqlText; }
    public string Text { get; }
    protected override Expression VisitChildren (ExpressionVisitor visitor) => this;
    protected override Expression Accept (ExpressionVisitor visitor)
      => visitor is ISqlCustomTextExpressionVisitor v ? v.VisitSqlCustomText (this) : base.Accept (visitor);
    public override string ToString () => Text;
  }

  public interface ISqlGenerationStage
  {
    void GenerateTextForFromTable (ISqlCommandBuilder commandBuilder, SqlTable table, bool isFirstTable);
    void GenerateTextForSelectExpression (ISqlCommandBuilder commandBuilder, Expression expression);
    void GenerateTextForOuterSelectExpression (ISqlCommandBuilder commandBuilder, Expression expression, SetOperationsMode setOperationsMode);
    void GenerateTextForWhereExpression (ISqlCommandBuilder commandBuilder, Expression expression);
    void GenerateTextForOrderByExpression (ISqlCommandBuilder commandBuilder, Expression expression);
    void GenerateTextForTopExpression (ISqlCommandBuilder commandBuilder, Expression expression);
    void GenerateTextForGroupByExpression (ISqlCommandBuilder commandBuilder, Expression expression);
    void GenerateTextForJoinCondition (ISqlCommandBuilder commandBuilder, Expression expression);
    void GenerateTextForOrdering (ISqlCommandBuilder commandBuilder, Ordering ordering);
    void GenerateTextForSqlStatement (ISqlCommandBuilder commandBuilder, SqlStatement sqlStatement);
    void GenerateTextForOuterSqlStatement (ISqlCommandBuilder commandBuilder, SqlStatement sqlStatement);
  }

  /// <summary>The generation stage: statements through <see cref="SqlStatementTextGenerator"/>, expressions through the generating visitors.</summary>
  public class DefaultSqlGenerationStage : ISqlGenerationStage
  {
    public virtual void GenerateTextForFromTable (ISqlCommandBuilder commandBuilder, SqlTable table, bool isFirstTable)
      => SqlTableAndJoinTextGenerator.GenerateSql (table, commandBuilder, this, isFirstTable);

    public virtual void GenerateTextForSelectExpression (ISqlCommandBuilder commandBuilder, Expression expression)
      => SqlGeneratingSelectExpressionVisitor.GenerateSql (expression, commandBuilder, this);

    /// <summary>
    /// In this stub the set-operations mode is ignored, and the outermost projection is written
    /// like an inner one, with no in-memory projection body set on the builder; in re-linq the
    /// outer select expression goes through a separate outer-select visitor, which also records
    /// that projection for reading result rows.
    /// </summary>
    public virtual void GenerateTextForOuterSelectExpression (ISqlCommandBuilder commandBuilder, Expression expression, SetOperationsMode setOperationsMode)
      => SqlGeneratingSelectExpressionVisitor.GenerateSql (expression, commandBuilder, this);

    public virtual void GenerateTextForWhereExpression (ISqlCommandBuilder commandBuilder, Expression expression) => GenerateTextForNonSelectExpression (commandBuilder, expression);
    public virtual void GenerateTextForOrderByExpression (ISqlCommandBuilder commandBuilder, Expression expression) => GenerateTextForNonSelectExpression (commandBuilder, expression);
    public virtual void GenerateTextForTopExpression (ISqlCommandBuilder commandBuilder, Expression expression) => GenerateTextForNonSelectExpression (commandBuilder, expression);
    public virtual void GenerateTextForGroupByExpression (ISqlCommandBuilder commandBuilder, Expression expression) => GenerateTextForNonSelectExpression (commandBuilder, expression);
    public virtual void GenerateTextForJoinCondition (ISqlCommandBuilder commandBuilder, Expression expression) => GenerateTextForNonSelectExpression (commandBuilder, expression);

    public virtual void GenerateTextForOrdering (ISqlCommandBuilder commandBuilder, Ordering ordering)
    {
      GenerateTextForOrderByExpression (commandBuilder, ordering.Expression);
      commandBuilder.Append (ordering.OrderingDirection == OrderingDirection.Asc ? " ASC" : " DESC");
    }

    public virtual void GenerateTextForSqlStatement (ISqlCommandBuilder commandBuilder, SqlStatement sqlStatement)
      => new SqlStatementTextGenerator (this).Build (sqlStatement, commandBuilder, false);

    public virtual void GenerateTextForOuterSqlStatement (ISqlCommandBuilder commandBuilder, SqlStatement sqlStatement)
      => new SqlStatementTextGenerator (this).Build (sqlStatement, commandBuilder, true);

    protected virtual void GenerateTextForNonSelectExpression (ISqlCommandBuilder commandBuilder, Expression expression)
      => SqlGeneratingExpressionVisitor.GenerateSql (expression, commandBuilder, this);
  }

  /// <summary>SELECT [DISTINCT] [TOP (n)] projection FROM tables WHERE condition ORDER BY orderings.</summary>
  public class SqlStatementTextGenerator
  {
    public SqlStatementTextGenerator (ISqlGenerationStage stage) { Stage = stage ?? throw new ArgumentNullException (nameof (stage)); }

    protected ISqlGenerationStage Stage { get; }

    public virtual void Build (SqlStatement sqlStatement, ISqlCommandBuilder commandBuilder, bool isOutermostStatement)
    {
      commandBuilder.Append ("SELECT ");
      if (sqlStatement.IsDistinctQuery) commandBuilder.Append ("DISTINCT ");
      BuildTopPart (sqlStatement, commandBuilder);
      BuildSelectPart (sqlStatement, commandBuilder, isOutermostStatement);
      BuildFromPart (sqlStatement, commandBuilder);
      BuildWherePart (sqlStatement, commandBuilder);
      BuildGroupByPart (sqlStatement, commandBuilder);
      BuildOrderByPart (sqlStatement, commandBuilder);
    }

    protected virtual void BuildSelectPart (SqlStatement sqlStatement, ISqlCommandBuilder commandBuilder, bool isOutermostStatement)
    {
      if (isOutermostStatement) Stage.GenerateTextForOuterSelectExpression (commandBuilder, sqlStatement.SelectProjection, SetOperationsMode.StatementIsNotSetCombined);
      else Stage.GenerateTextForSelectExpression (commandBuilder, sqlStatement.SelectProjection);
    }

    protected virtual void BuildTopPart (SqlStatement sqlStatement, ISqlCommandBuilder commandBuilder)
    {
      if (sqlStatement.TopExpression == null) return;
      commandBuilder.Append ("TOP (");
      Stage.GenerateTextForTopExpression (commandBuilder, sqlStatement.TopExpression);
      commandBuilder.Append (") ");
    }

    protected virtual void BuildFromPart (SqlStatement sqlStatement, ISqlCommandBuilder commandBuilder)
    {
      if (sqlStatement.SqlTables.Count == 0) return;
      commandBuilder.Append (" FROM ");
      for (var i = 0; i < sqlStatement.SqlTables.Count; i++)
        Stage.GenerateTextForFromTable (commandBuilder, sqlStatement.SqlTables[i], i == 0);
    }

    protected virtual void BuildWherePart (SqlStatement sqlStatement, ISqlCommandBuilder commandBuilder)
    {
      if (sqlStatement.WhereCondition == null) return;
      commandBuilder.Append (" WHERE ");
      Stage.GenerateTextForWhereExpression (commandBuilder, sqlStatement.WhereCondition);
    }

    protected virtual void BuildGroupByPart (SqlStatement sqlStatement, ISqlCommandBuilder commandBuilder)
    {
      if (sqlStatement.GroupByExpression == null) return;
      commandBuilder.Append (" GROUP BY ");
      Stage.GenerateTextForGroupByExpression (commandBuilder, sqlStatement.GroupByExpression);
    }

    protected virtual void BuildOrderByPart (SqlStatement sqlStatement, ISqlCommandBuilder commandBuilder)
    {
      if (sqlStatement.Orderings.Count == 0) return;
      commandBuilder.Append (" ORDER BY ");
      commandBuilder.AppendSeparated (", ", sqlStatement.Orderings, (cb, o) => Stage.GenerateTextForOrdering (cb, o));
    }
  }

  /// <summary>Writes a FROM table: name and alias, or a sub-select, followed by its joins.</summary>
  public class SqlTableAndJoinTextGenerator : ITableInfoVisitor, IJoinInfoVisitor
  {
    public static void GenerateSql (SqlTable sqlTable, ISqlCommandBuilder commandBuilder, ISqlGenerationStage stage, bool isFirstTable)
    {
      var generator = new SqlTableAndJoinTextGenerator (commandBuilder, stage);
      if (!isFirstTable)
        commandBuilder.Append (sqlTable.JoinSemantics == JoinSemantics.Left ? " OUTER APPLY " : sqlTable.TableInfo is ResolvedSimpleTableInfo ? " CROSS JOIN " : " CROSS APPLY ");
      sqlTable.TableInfo.Accept (generator);
      generator.GenerateJoins (sqlTable);
    }

    protected SqlTableAndJoinTextGenerator (ISqlCommandBuilder commandBuilder, ISqlGenerationStage stage)
    {
      CommandBuilder = commandBuilder;
      Stage = stage;
    }

    protected ISqlCommandBuilder CommandBuilder { get; }
    protected ISqlGenerationStage Stage { get; }

    void GenerateJoins (SqlTableBase table)
    {
      foreach (var joined in table.JoinedTables)
      {
        CommandBuilder.Append (joined.JoinSemantics == JoinSemantics.Left ? " LEFT OUTER JOIN " : " INNER JOIN ");
        joined.JoinInfo.Accept (this);
        GenerateJoins (joined);
      }
    }

    public virtual ITableInfo VisitUnresolvedTableInfo (UnresolvedTableInfo tableInfo) => throw new InvalidOperationException ("Unresolved table: resolve the statement first.");

    public virtual ITableInfo VisitSimpleTableInfo (ResolvedSimpleTableInfo tableInfo)
    {
      CommandBuilder.AppendIdentifier (tableInfo.TableName);
      CommandBuilder.Append (" AS ");
      CommandBuilder.AppendIdentifier (tableInfo.TableAlias);
      return tableInfo;
    }

    public virtual ITableInfo VisitSubStatementTableInfo (ResolvedSubStatementTableInfo tableInfo)
    {
      CommandBuilder.Append ("(");
      Stage.GenerateTextForSqlStatement (CommandBuilder, tableInfo.SqlStatement);
      CommandBuilder.Append (") AS ");
      CommandBuilder.AppendIdentifier (tableInfo.TableAlias);
      return tableInfo;
    }

    public virtual ITableInfo VisitJoinedGroupingTableInfo (ResolvedJoinedGroupingTableInfo tableInfo) => VisitSubStatementTableInfo (tableInfo);

    public virtual IJoinInfo VisitUnresolvedJoinInfo (UnresolvedJoinInfo joinInfo) => throw new InvalidOperationException ("Unresolved join: resolve the statement first.");

    public virtual IJoinInfo VisitResolvedJoinInfo (ResolvedJoinInfo joinInfo)
    {
      joinInfo.ForeignTableInfo.Accept (this);
      CommandBuilder.Append (" ON ");
      Stage.GenerateTextForJoinCondition (CommandBuilder, joinInfo.JoinCondition);
      return joinInfo;
    }
  }

  /// <summary>Writes binary expressions: infix operators, IS [NOT] NULL for comparisons with null, COALESCE and POWER.</summary>
  public class BinaryExpressionTextGenerator
  {
    public BinaryExpressionTextGenerator (ISqlCommandBuilder commandBuilder, ExpressionVisitor expressionVisitor)
    {
      CommandBuilder = commandBuilder;
      ExpressionVisitor = expressionVisitor;
    }

    protected ISqlCommandBuilder CommandBuilder { get; }
    protected ExpressionVisitor ExpressionVisitor { get; }

    static bool IsNull (Expression e) => e is ConstantExpression c && c.Value == null;

    public virtual void GenerateSqlForBinaryExpression (BinaryExpression expression)
    {
      switch (expression.NodeType)
      {
        case ExpressionType.Equal when IsNull (expression.Left) || IsNull (expression.Right):
        case ExpressionType.NotEqual when IsNull (expression.Left) || IsNull (expression.Right):
          ExpressionVisitor.Visit (IsNull (expression.Left) ? expression.Right : expression.Left);
          CommandBuilder.Append (expression.NodeType == ExpressionType.Equal ? " IS NULL" : " IS NOT NULL");
          return;
        case ExpressionType.Coalesce:
          CommandBuilder.Append ("COALESCE (");
          ExpressionVisitor.Visit (expression.Left);
          CommandBuilder.Append (", ");
          ExpressionVisitor.Visit (expression.Right);
          CommandBuilder.Append (")");
          return;
        case ExpressionType.Power:
          CommandBuilder.Append ("POWER (");
          ExpressionVisitor.Visit (expression.Left);
          CommandBuilder.Append (", ");
          ExpressionVisitor.Visit (expression.Right);
          CommandBuilder.Append (")");
          return;
      }
      GenerateSqlForInfixOperatorCore (expression.Left, expression.Right, expression.NodeType);
    }

    protected virtual void GenerateSqlForInfixOperatorCore (Expression left, Expression right, ExpressionType nodeType)
    {
      CommandBuilder.Append ("(");
      ExpressionVisitor.Visit (left);
      CommandBuilder.Append (" " + GetOperator (nodeType, left.Type) + " ");
      ExpressionVisitor.Visit (right);
      CommandBuilder.Append (")");
    }

    static string GetOperator (ExpressionType nodeType, Type operandType)
    {
      var isBool = operandType == typeof (bool) || operandType == typeof (bool?);
      switch (nodeType)
      {
        case ExpressionType.Add: case ExpressionType.AddChecked: return "+";
        case ExpressionType.Subtract: case ExpressionType.SubtractChecked: return "-";
        case ExpressionType.Multiply: case ExpressionType.MultiplyChecked: return "*";
        case ExpressionType.Divide: return "/";
        case ExpressionType.Modulo: return "%";
        case ExpressionType.And: return isBool ? "AND" : "&";
        case ExpressionType.Or: return isBool ? "OR" : "|";
        case ExpressionType.ExclusiveOr: return "^";
        case ExpressionType.AndAlso: return "AND";
        case ExpressionType.OrElse: return "OR";
        case ExpressionType.Equal: return "=";
        case ExpressionType.NotEqual: return "<>";
        case ExpressionType.LessThan: return "<";
        case ExpressionType.LessThanOrEqual: return "<=";
        case ExpressionType.GreaterThan: return ">";
        case ExpressionType.GreaterThanOrEqual: return ">=";
        default: throw new NotSupportedException ($"The binary operator '{nodeType}' is not supported.");
      }
    }
  }

  /// <summary>Writes resolved expressions as SQL text; constants become parameters.</summary>
  public class SqlGeneratingExpressionVisitor : RelinqExpressionVisitor,
      IResolvedSqlExpressionVisitor, ISqlSpecificExpressionVisitor, INamedExpressionVisitor, IAggregationExpressionVisitor, ISqlConvertedBooleanExpressionVisitor,
      ISqlSubStatementVisitor, ISqlCustomTextExpressionVisitor, IUnresolvedSqlExpressionVisitor, ISqlGroupingSelectExpressionVisitor
  {
    public static void GenerateSql (Expression expression, ISqlCommandBuilder commandBuilder, ISqlGenerationStage stage)
      => new SqlGeneratingExpressionVisitor (commandBuilder, stage).Visit (expression);

    protected SqlGeneratingExpressionVisitor (ISqlCommandBuilder commandBuilder, ISqlGenerationStage stage)
    {
      CommandBuilder = commandBuilder ?? throw new ArgumentNullException (nameof (commandBuilder));
      Stage = stage ?? throw new ArgumentNullException (nameof (stage));
    }

    protected ISqlCommandBuilder CommandBuilder { get; }
    protected ISqlGenerationStage Stage { get; }

    protected virtual BinaryExpressionTextGenerator CreateBinaryExpressionTextGenerator () => new BinaryExpressionTextGenerator (CommandBuilder, this);

    protected override Expression VisitBinary (BinaryExpression expression)
    {
      CreateBinaryExpressionTextGenerator().GenerateSqlForBinaryExpression (expression);
      return expression;
    }

    protected override Expression VisitConstant (ConstantExpression expression)
    {
      if (expression.Value == null)
        CommandBuilder.Append ("NULL");
      else if (expression.Value is ICollection collection && !(expression.Value is string) && !(expression.Value is byte[]))
      {
        if (collection.Count == 0) CommandBuilder.Append ("(SELECT NULL WHERE 1 = 0)");
        else
        {
          CommandBuilder.Append ("(");
          CommandBuilder.AppendSeparated (", ", collection.Cast<object>(), (cb, v) => cb.AppendParameter (v));
          CommandBuilder.Append (")");
        }
      }
      else
        CommandBuilder.Append (CommandBuilder.GetOrCreateParameter (expression).Name);
      return expression;
    }

    protected override Expression VisitUnary (UnaryExpression expression)
    {
      switch (expression.NodeType)
      {
        case ExpressionType.Not:
          if (expression.Type == typeof (bool) || expression.Type == typeof (bool?))
          {
            CommandBuilder.Append ("NOT (");
            Visit (expression.Operand);
            CommandBuilder.Append (")");
          }
          else
          {
            CommandBuilder.Append ("~");
            Visit (expression.Operand);
          }
          break;
        case ExpressionType.Negate: case ExpressionType.NegateChecked:
          CommandBuilder.Append ("-");
          Visit (expression.Operand);
          break;
        case ExpressionType.UnaryPlus: case ExpressionType.Convert: case ExpressionType.ConvertChecked: case ExpressionType.TypeAs:
          Visit (expression.Operand);
          break;
        default:
          throw new NotSupportedException ($"The unary operator '{expression.NodeType}' is not supported: '{expression}'.");
      }
      return expression;
    }

    protected override Expression VisitConditional (ConditionalExpression expression)
    {
      CommandBuilder.Append ("CASE WHEN ");
      Visit (expression.Test);
      CommandBuilder.Append (" THEN ");
      Visit (expression.IfTrue);
      CommandBuilder.Append (" ELSE ");
      Visit (expression.IfFalse);
      CommandBuilder.Append (" END");
      return expression;
    }

    protected override Expression VisitNew (NewExpression expression)
    {
      CommandBuilder.AppendSeparated (", ", expression.Arguments, (cb, a) => Visit (a));
      return expression;
    }

    protected override Expression VisitMember (MemberExpression expression)
      => throw new NotSupportedException ($"The member '{expression.Member.DeclaringType?.Name}.{expression.Member.Name}' is not mapped to the database: '{expression}'.");

    protected override Expression VisitMethodCall (MethodCallExpression expression)
      => throw new NotSupportedException ($"The method '{expression.Method.DeclaringType?.Name}.{expression.Method.Name}' is not supported by this code generator: '{expression}'.");

    protected override Expression VisitParameter (ParameterExpression expression) => throw new NotSupportedException ($"Parameter '{expression}' cannot be translated.");
    protected override Expression VisitTypeBinary (TypeBinaryExpression expression) => throw new NotSupportedException ($"Type check '{expression}' was not resolved.");

    public virtual Expression VisitSqlColumn (SqlColumnExpression expression)
    {
      CommandBuilder.AppendIdentifier (expression.OwningTableAlias);
      CommandBuilder.Append (".");
      CommandBuilder.AppendIdentifier (expression is SqlColumnReferenceExpression reference ? reference.ReferencedColumnName : expression.ColumnName);
      return expression;
    }

    public virtual Expression VisitSqlEntity (SqlEntityExpression expression)
    {
      Visit (expression.GetIdentityExpression());
      return expression;
    }

    public virtual Expression VisitSqlEntityConstant (SqlEntityConstantExpression expression)
    {
      Visit (expression.IdentityExpression);
      return expression;
    }

    Expression ISqlConvertedBooleanExpressionVisitor.VisitSqlConvertedBoolean (SqlConvertedBooleanExpression expression)
    {
      Visit (expression.Expression);
      return expression;
    }

    public virtual Expression VisitNamed (NamedExpression expression)
    {
      Visit (expression.Expression);
      return expression;
    }

    public virtual Expression VisitAggregation (AggregationExpression expression)
    {
      if (expression.AggregationModifier == AggregationModifier.Count)
      {
        CommandBuilder.Append ("COUNT(*)");
        return expression;
      }
      CommandBuilder.Append (expression.AggregationModifier == AggregationModifier.Average ? "AVG" : expression.AggregationModifier.ToString().ToUpperInvariant());
      CommandBuilder.Append ("(");
      Visit (expression.Expression is NamedExpression named ? named.Expression : expression.Expression);
      CommandBuilder.Append (")");
      return expression;
    }

    public virtual Expression VisitSqlSubStatement (SqlSubStatementExpression expression)
    {
      CommandBuilder.Append ("(");
      Stage.GenerateTextForSqlStatement (CommandBuilder, expression.SqlStatement);
      CommandBuilder.Append (")");
      return expression;
    }

    public virtual Expression VisitSqlCustomText (SqlCustomTextExpression expression)
    {
      CommandBuilder.Append (expression.Text);
      return expression;
    }

    public virtual Expression VisitSqlLiteral (SqlLiteralExpression expression)
    {
      if (expression.Value is string s) CommandBuilder.AppendStringLiteral (s);
      else CommandBuilder.Append (Convert.ToString (expression.Value, CultureInfo.InvariantCulture));
      return expression;
    }

    public virtual Expression VisitSqlFunction (SqlFunctionExpression expression)
    {
      CommandBuilder.Append (expression.SqlFunctioName);
      CommandBuilder.Append ("(");
      CommandBuilder.AppendSeparated (", ", expression.Args, (cb, a) => Visit (a));
      CommandBuilder.Append (")");
      return expression;
    }

    public virtual Expression VisitSqlLike (SqlLikeExpression expression)
    {
      Visit (expression.Left);
      CommandBuilder.Append (" LIKE ");
      Visit (expression.Right);
      if (expression.EscapeExpression != null)
      {
        CommandBuilder.Append (" ESCAPE ");
        Visit (expression.EscapeExpression);
      }
      return expression;
    }

    public virtual Expression VisitSqlIsNull (SqlIsNullExpression expression)
    {
      CommandBuilder.Append ("(");
      Visit (expression.Expression);
      CommandBuilder.Append (" IS NULL)");
      return expression;
    }

    public virtual Expression VisitSqlIsNotNull (SqlIsNotNullExpression expression)
    {
      CommandBuilder.Append ("(");
      Visit (expression.Expression);
      CommandBuilder.Append (" IS NOT NULL)");
      return expression;
    }

    public virtual Expression VisitSqlIn (SqlInExpression expression)
    {
      Visit (expression.LeftExpression);
      CommandBuilder.Append (" IN ");
      Visit (expression.RightExpression);
      return expression;
    }

    public virtual Expression VisitSqlExists (SqlExistsExpression expression)
    {
      CommandBuilder.Append ("EXISTS");
      Visit (expression.Expression);
      return expression;
    }

    public virtual Expression VisitSqlCollection (SqlCollectionExpression expression)
    {
      if (expression.Items.Count == 0)
      {
        CommandBuilder.Append ("(SELECT NULL WHERE 1 = 0)");
        return expression;
      }
      CommandBuilder.Append ("(");
      CommandBuilder.AppendSeparated (", ", expression.Items, (cb, i) => Visit (i));
      CommandBuilder.Append (")");
      return expression;
    }

    /// <summary>BETWEEN's "a AND b" and CAST's "x AS type" stand without parentheses; other operators are parenthesised.</summary>
    public virtual Expression VisitSqlBinaryOperator (SqlBinaryOperatorExpression expression)
    {
      var bare = expression.BinaryOperator == "AS" || expression.BinaryOperator == "AND";
      if (!bare) CommandBuilder.Append ("(");
      Visit (expression.LeftExpression);
      CommandBuilder.Append (" " + expression.BinaryOperator + " ");
      Visit (expression.RightExpression);
      if (!bare) CommandBuilder.Append (")");
      return expression;
    }

    public virtual Expression VisitSqlRowNumber (SqlRowNumberExpression expression)
    {
      CommandBuilder.Append ("ROW_NUMBER() OVER (ORDER BY ");
      CommandBuilder.AppendSeparated (", ", expression.Orderings, (cb, o) => Stage.GenerateTextForOrdering (cb, o));
      CommandBuilder.Append (")");
      return expression;
    }

    public virtual Expression VisitSqlTableReference (SqlTableReferenceExpression expression) => throw new InvalidOperationException ($"Unresolved table reference '{expression}'.");
    public virtual Expression VisitSqlEntityRefMember (SqlEntityRefMemberExpression expression) => throw new InvalidOperationException ($"Unresolved reference '{expression}'.");
    public virtual Expression VisitSqlGroupingSelect (SqlGroupingSelectExpression expression) => throw new NotSupportedException ("Grouping is not supported.");
  }

  /// <summary>Writes a select list: named values as "value AS name", entities as their columns.</summary>
  public class SqlGeneratingSelectExpressionVisitor : SqlGeneratingExpressionVisitor
  {
    public new static void GenerateSql (Expression expression, ISqlCommandBuilder commandBuilder, ISqlGenerationStage stage)
    {
      EnsureNoCollectionExpression (expression);
      new SqlGeneratingSelectExpressionVisitor (commandBuilder, stage).Visit (expression);
    }

    protected SqlGeneratingSelectExpressionVisitor (ISqlCommandBuilder commandBuilder, ISqlGenerationStage stage) : base (commandBuilder, stage) { }

    protected static void EnsureNoCollectionExpression (Expression expression)
    {
      var inner = expression is NamedExpression named ? named.Expression : expression;
      if (inner is SqlCollectionExpression || inner is ConstantExpression c && c.Value is ICollection && !(c.Value is string) && !(c.Value is byte[]))
        throw new NotSupportedException ($"A collection cannot be selected as a value: '{expression}'.");
    }

    protected string GetAliasForColumnOfEntity (SqlColumnExpression column, SqlEntityExpression entity)
      => entity.Name == null ? null : entity.Name + "_" + column.ColumnName;

    public override Expression VisitNamed (NamedExpression expression)
    {
      Visit (expression.Expression);
      CommandBuilder.Append (" AS ");
      CommandBuilder.AppendIdentifier (expression.Name ?? NamedExpression.DefaultName);
      return expression;
    }

    public override Expression VisitSqlEntity (SqlEntityExpression expression)
    {
      CommandBuilder.AppendSeparated (",", expression.Columns, (cb, column) =>
      {
        VisitSqlColumn (column);
        var alias = GetAliasForColumnOfEntity (column, expression) ?? column.ColumnName;
        if (alias != (column is SqlColumnReferenceExpression reference ? reference.ReferencedColumnName : column.ColumnName))
        {
          cb.Append (" AS ");
          cb.AppendIdentifier (alias);
        }
      });
      return expression;
    }

    protected override Expression VisitNew (NewExpression expression)
    {
      CommandBuilder.AppendSeparated (",", expression.Arguments, (cb, a) => Visit (a));
      return expression;
    }

    public override Expression VisitSqlGroupingSelect (SqlGroupingSelectExpression expression) => throw new NotSupportedException ("Grouping is not supported.");
  }
}
