// Stands in for Remotion.Linq.SqlBackend's statement model (SqlStatementModel namespace): statements, tables, joins and named expressions.
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Reflection;
using Remotion.Linq.Clauses;
using Remotion.Linq.Clauses.StreamedData;
using Remotion.Linq.SqlBackend.SqlStatementModel.Resolved;

namespace Remotion.Linq.SqlBackend
{
  /// <summary>Common helpers of the SQL back end.</summary>
  public static class SqlBackendUtility
  {
    /// <summary>Element type of an enumerable type, or null.</summary>
    public static Type GetItemType (Type type)
    {
      if (type == typeof (string)) return null;
      if (type.IsArray) return type.GetElementType();
      var e = type.IsGenericType && type.GetGenericTypeDefinition() == typeof (IEnumerable<>)
          ? type : type.GetInterfaces().FirstOrDefault (i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof (IEnumerable<>));
      return e?.GetGenericArguments()[0];
    }
  }
}

namespace Remotion.Linq.SqlBackend.SqlStatementModel
{
  public enum JoinSemantics { Inner, Left }
  public enum JoinCardinality { One, Many }
  public enum AggregationModifier { None, Count, Sum, Average, Min, Max }

  /// <summary>Base of the back end's own expression nodes: visitable as extensions, rebuilt through VisitChildren.</summary>
  public abstract class SqlExtensionExpression : Expression
  {
    readonly Type type;
    protected SqlExtensionExpression (Type type) { this.type = type ?? throw new ArgumentNullException (nameof (type)); }
    public override Type Type => type;
    public override ExpressionType NodeType => ExpressionType.Extension;
    public override bool CanReduce => false;
  }

  public interface INamedExpressionVisitor { Expression VisitNamed (NamedExpression expression); }
  public interface ISqlGroupingSelectExpressionVisitor { Expression VisitSqlGroupingSelect (SqlGroupingSelectExpression expression); }
  public interface IAggregationExpressionVisitor { Expression VisitAggregation (AggregationExpression expression); }
  public interface ISqlSubStatementVisitor { Expression VisitSqlSubStatement (SqlSubStatementExpression expression); }

  /// <summary>An expression with the column name it is selected under.</summary>
  public class NamedExpression : SqlExtensionExpression
  {
    public static readonly string DefaultName = "value";

    public static Expression CreateNewExpressionWithNamedArguments (NewExpression expression, IEnumerable<Expression> processedArguments)
    {
      var args = processedArguments.Select ((a, i) => a is NamedExpression ne && ne.Name == GetName (expression, i) ? a : new NamedExpression (GetName (expression, i), a)).ToArray();
      return expression.Members == null ? Expression.New (expression.Constructor, args) : Expression.New (expression.Constructor, args, expression.Members);
    }

    public static Expression CreateNewExpressionWithNamedArguments (NewExpression expression)
      => CreateNewExpressionWithNamedArguments (expression, expression.Arguments);

    static string GetName (NewExpression expression, int index)
    {
      if (expression.Members == null || index >= expression.Members.Count) return "m" + index;
      var name = expression.Members[index].Name;
      return name.StartsWith ("get_", StringComparison.Ordinal) ? name.Substring (4) : name;
    }

    public NamedExpression (string name, Expression expression) : base (expression.Type)
    {
      Name = name;
      Expression = expression;
    }

    public string Name { get; }
    public Expression Expression { get; }

    protected override Expression VisitChildren (ExpressionVisitor visitor)
    {
      var e = visitor.Visit (Expression);
      return e == Expression ? this : new NamedExpression (Name, e);
    }

    protected override Expression Accept (ExpressionVisitor visitor)
      => visitor is INamedExpressionVisitor v ? v.VisitNamed (this) : base.Accept (visitor);

    public override string ToString () => $"{Expression} AS {Name ?? DefaultName}";
  }

  /// <summary>An aggregate (COUNT, SUM, ...) over the select projection.</summary>
  public class AggregationExpression : SqlExtensionExpression
  {
    public AggregationExpression (Type type, Expression expression, AggregationModifier modifier) : base (type)
    {
      Expression = expression;
      AggregationModifier = modifier;
    }

    public Expression Expression { get; }
    public AggregationModifier AggregationModifier { get; }

    protected override Expression VisitChildren (ExpressionVisitor visitor)
    {
      var e = visitor.Visit (Expression);
      return e == Expression ? this : new AggregationExpression (Type, e, AggregationModifier);
    }

    protected override Expression Accept (ExpressionVisitor visitor)
      => visitor is IAggregationExpressionVisitor v ? v.VisitAggregation (this) : base.Accept (visitor);

    public override string ToString () => $"{AggregationModifier}({Expression})";
  }

  /// <summary>The key, element and aggregations of a grouping; grouping itself is not translated.</summary>
  public class SqlGroupingSelectExpression : SqlExtensionExpression
  {
    readonly List<Expression> aggregationExpressions;

    public static SqlGroupingSelectExpression CreateWithNames (Expression unnamedKeySelector, Expression elementSelector)
      => new SqlGroupingSelectExpression (new NamedExpression ("key", unnamedKeySelector), new NamedExpression ("element", elementSelector));

    public SqlGroupingSelectExpression (Expression keyExpression, Expression elementExpression, IEnumerable<Expression> aggregationExpressions = null)
      : base (typeof (IGrouping<,>).MakeGenericType (keyExpression.Type, elementExpression.Type))
    {
      KeyExpression = keyExpression;
      ElementExpression = elementExpression;
      this.aggregationExpressions = (aggregationExpressions ?? Enumerable.Empty<Expression>()).ToList();
    }

    public Expression KeyExpression { get; }
    public Expression ElementExpression { get; }
    public ReadOnlyCollection<Expression> AggregationExpressions => aggregationExpressions.AsReadOnly();

    public string AddAggregationExpressionWithName (Expression unnamedExpression)
    {
      var name = "a" + aggregationExpressions.Count;
      aggregationExpressions.Add (new NamedExpression (name, unnamedExpression));
      return name;
    }

    protected override Expression VisitChildren (ExpressionVisitor visitor)
    {
      var k = visitor.Visit (KeyExpression);
      var e = visitor.Visit (ElementExpression);
      var a = aggregationExpressions.Select (visitor.Visit).ToList();
      return k == KeyExpression && e == ElementExpression && a.SequenceEqual (aggregationExpressions) ? this : new SqlGroupingSelectExpression (k, e, a);
    }

    protected override Expression Accept (ExpressionVisitor visitor)
      => visitor is ISqlGroupingSelectExpressionVisitor v ? v.VisitSqlGroupingSelect (this) : base.Accept (visitor);
  }

  /// <summary>A statement used as an expression (scalar sub-select, IN list, EXISTS operand).</summary>
  public class SqlSubStatementExpression : SqlExtensionExpression
  {
    public SqlSubStatementExpression (SqlStatement sqlStatement) : base (sqlStatement.DataInfo.DataType) { SqlStatement = sqlStatement; }
    public SqlStatement SqlStatement { get; }
    protected override Expression VisitChildren (ExpressionVisitor visitor) => this;
    protected override Expression Accept (ExpressionVisitor visitor)
      => visitor is ISqlSubStatementVisitor v ? v.VisitSqlSubStatement (this) : base.Accept (visitor);
    public override string ToString () => "(" + SqlStatement + ")";
  }

  /// <summary>One SELECT statement: projection, tables, condition, ordering, TOP, DISTINCT and row numbering.</summary>
  public class SqlStatement
  {
    public SqlStatement (IStreamedDataInfo dataInfo, Expression selectProjection, IEnumerable<SqlTable> sqlTables, Expression whereCondition,
        Expression groupByExpression, IEnumerable<Ordering> orderings, Expression topExpression, bool isDistinctQuery,
        Expression rowNumberSelector, Expression currentRowNumberOffset)
    {
      DataInfo = dataInfo ?? throw new ArgumentNullException (nameof (dataInfo));
      SelectProjection = selectProjection ?? throw new ArgumentNullException (nameof (selectProjection));
      SqlTables = sqlTables.ToList().AsReadOnly();
      WhereCondition = whereCondition;
      GroupByExpression = groupByExpression;
      Orderings = orderings.ToList().AsReadOnly();
      TopExpression = topExpression;
      IsDistinctQuery = isDistinctQuery;
      RowNumberSelector = rowNumberSelector;
      CurrentRowNumberOffset = currentRowNumberOffset;
    }

    public IStreamedDataInfo DataInfo { get; }
    public Expression SelectProjection { get; }
    public ReadOnlyCollection<SqlTable> SqlTables { get; }
    public Expression WhereCondition { get; }
    public Expression GroupByExpression { get; }
    public ReadOnlyCollection<Ordering> Orderings { get; }
    public Expression TopExpression { get; }
    public bool IsDistinctQuery { get; }
    public Expression RowNumberSelector { get; }
    public Expression CurrentRowNumberOffset { get; }

    /// <summary>A statement that only selects a value, without tables or clauses, can stand inline.</summary>
    public bool IsSelectOnly
      => SqlTables.Count == 0 && WhereCondition == null && GroupByExpression == null && Orderings.Count == 0 && TopExpression == null
         && !IsDistinctQuery && RowNumberSelector == null;

    public override string ToString ()
    {
      var s = "SELECT " + (IsDistinctQuery ? "DISTINCT " : "") + (TopExpression != null ? $"TOP ({TopExpression}) " : "") + SelectProjection;
      if (SqlTables.Count > 0) s += " FROM " + string.Join (", ", SqlTables);
      if (WhereCondition != null) s += " WHERE " + WhereCondition;
      if (GroupByExpression != null) s += " GROUP BY " + GroupByExpression;
      if (Orderings.Count > 0) s += " ORDER BY " + string.Join (", ", Orderings);
      return s;
    }
  }

  /// <summary>Mutable builder of a <see cref="SqlStatement"/>.</summary>
  public class SqlStatementBuilder
  {
    public SqlStatementBuilder () { }

    public SqlStatementBuilder (SqlStatement statement)
    {
      DataInfo = statement.DataInfo;
      SelectProjection = statement.SelectProjection;
      SqlTables.AddRange (statement.SqlTables);
      WhereCondition = statement.WhereCondition;
      GroupByExpression = statement.GroupByExpression;
      Orderings.AddRange (statement.Orderings);
      TopExpression = statement.TopExpression;
      IsDistinctQuery = statement.IsDistinctQuery;
      RowNumberSelector = statement.RowNumberSelector;
      CurrentRowNumberOffset = statement.CurrentRowNumberOffset;
    }

    public IStreamedDataInfo DataInfo { get; set; }
    public Expression SelectProjection { get; set; }
    public List<SqlTable> SqlTables { get; } = new List<SqlTable>();
    public Expression WhereCondition { get; set; }
    public Expression GroupByExpression { get; set; }
    public List<Ordering> Orderings { get; } = new List<Ordering>();
    public Expression TopExpression { get; set; }
    public bool IsDistinctQuery { get; set; }
    public Expression RowNumberSelector { get; set; }
    public Expression CurrentRowNumberOffset { get; set; }

    public void AddWhereCondition (Expression condition)
      => WhereCondition = WhereCondition == null ? condition : Expression.AndAlso (WhereCondition, condition);

    public SqlStatement GetSqlStatement ()
      => new SqlStatement (DataInfo, SelectProjection, SqlTables, WhereCondition, GroupByExpression, Orderings, TopExpression, IsDistinctQuery, RowNumberSelector, CurrentRowNumberOffset);

    public SqlStatement GetStatementAndResetBuilder ()
    {
      var statement = GetSqlStatement();
      DataInfo = null;
      SelectProjection = null;
      SqlTables.Clear();
      WhereCondition = GroupByExpression = TopExpression = RowNumberSelector = CurrentRowNumberOffset = null;
      Orderings.Clear();
      IsDistinctQuery = false;
      return statement;
    }
  }

  public interface ITableInfo
  {
    Type ItemType { get; }
    IResolvedTableInfo GetResolvedTableInfo ();
    ITableInfo Accept (ITableInfoVisitor visitor);
  }

  public interface IJoinInfo
  {
    Type ItemType { get; }
    ResolvedJoinInfo GetResolvedJoinInfo ();
    IJoinInfo Accept (IJoinInfoVisitor visitor);
  }

  public interface ITableInfoVisitor
  {
    ITableInfo VisitUnresolvedTableInfo (Unresolved.UnresolvedTableInfo tableInfo);
    ITableInfo VisitSimpleTableInfo (ResolvedSimpleTableInfo tableInfo);
    ITableInfo VisitSubStatementTableInfo (ResolvedSubStatementTableInfo tableInfo);
    ITableInfo VisitJoinedGroupingTableInfo (ResolvedJoinedGroupingTableInfo tableInfo);
  }

  public interface IJoinInfoVisitor
  {
    IJoinInfo VisitUnresolvedJoinInfo (Unresolved.UnresolvedJoinInfo joinInfo);
    IJoinInfo VisitResolvedJoinInfo (ResolvedJoinInfo joinInfo);
  }

  /// <summary>A table of the FROM clause, with the tables joined to it.</summary>
  public abstract class SqlTableBase
  {
    readonly List<SqlJoinedTable> joinedTables = new List<SqlJoinedTable>();
    readonly Dictionary<MemberInfo, SqlJoinedTable> joinsByMember = new Dictionary<MemberInfo, SqlJoinedTable>();

    protected SqlTableBase (Type itemType, JoinSemantics joinSemantics)
    {
      ItemType = itemType;
      JoinSemantics = joinSemantics;
    }

    public Type ItemType { get; }
    public JoinSemantics JoinSemantics { get; }
    public IEnumerable<SqlJoinedTable> JoinedTables => joinedTables.AsReadOnly();
    public abstract IResolvedTableInfo GetResolvedTableInfo ();

    /// <summary>One join per member: a second path through the same reference reuses the join.</summary>
    public SqlJoinedTable GetOrAddLeftJoin (IJoinInfo joinInfo, MemberInfo memberInfo)
    {
      if (!joinsByMember.TryGetValue (memberInfo, out var joined))
      {
        joined = new SqlJoinedTable (joinInfo, JoinSemantics.Left);
        joinsByMember.Add (memberInfo, joined);
        joinedTables.Add (joined);
      }
      return joined;
    }
  }

  public class SqlTable : SqlTableBase
  {
    public SqlTable (ITableInfo tableInfo, JoinSemantics joinSemantics) : base (tableInfo.ItemType, joinSemantics) { TableInfo = tableInfo; }
    public ITableInfo TableInfo { get; set; }
    public override IResolvedTableInfo GetResolvedTableInfo () => TableInfo.GetResolvedTableInfo();
    public override string ToString () => TableInfo + string.Concat (JoinedTables.Select (j => " " + j));
  }

  public class SqlJoinedTable : SqlTableBase
  {
    public SqlJoinedTable (IJoinInfo joinInfo, JoinSemantics joinSemantics) : base (joinInfo.ItemType, joinSemantics) { JoinInfo = joinInfo; }
    public IJoinInfo JoinInfo { get; set; }
    public override IResolvedTableInfo GetResolvedTableInfo () => JoinInfo.GetResolvedJoinInfo().ForeignTableInfo;
    public override string ToString () => (JoinSemantics == JoinSemantics.Left ? "LEFT JOIN " : "JOIN ") + JoinInfo;
  }
}
