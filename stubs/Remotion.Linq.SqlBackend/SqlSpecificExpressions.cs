// Stands in for Remotion.Linq.SqlBackend's SQL-specific expressions (SqlStatementModel.SqlSpecificExpressions namespace): functions, LIKE, IS NULL, IN, EXISTS, literals and operators.
using System.Collections.ObjectModel;
using System.Linq.Expressions;

namespace Remotion.Linq.SqlBackend.SqlStatementModel.SqlSpecificExpressions
{
  public interface ISqlSpecificExpressionVisitor
  {
    Expression VisitSqlLiteral (SqlLiteralExpression expression);
    Expression VisitSqlFunction (SqlFunctionExpression expression);
    Expression VisitSqlLike (SqlLikeExpression expression);
    Expression VisitSqlIsNull (SqlIsNullExpression expression);
    Expression VisitSqlIsNotNull (SqlIsNotNullExpression expression);
    Expression VisitSqlIn (SqlInExpression expression);
    Expression VisitSqlExists (SqlExistsExpression expression);
    Expression VisitSqlCollection (SqlCollectionExpression expression);
    Expression VisitSqlBinaryOperator (SqlBinaryOperatorExpression expression);
    Expression VisitSqlRowNumber (SqlRowNumberExpression expression);
  }

  /// <summary>Base of the SQL-specific nodes: dispatches to <see cref="ISqlSpecificExpressionVisitor"/>.</summary>
  public abstract class SqlSpecificExpression : SqlExtensionExpression
  {
    protected SqlSpecificExpression (Type type) : base (type) { }
    protected abstract Expression AcceptSql (ISqlSpecificExpressionVisitor visitor);
    protected override Expression Accept (ExpressionVisitor visitor)
      => visitor is ISqlSpecificExpressionVisitor v ? AcceptSql (v) : base.Accept (visitor);
  }

  /// <summary>A value written into the statement text as it is, not as a parameter.</summary>
  public class SqlLiteralExpression : SqlSpecificExpression
  {
    public SqlLiteralExpression (int value, bool nullable = false) : base (nullable ? typeof (int?) : typeof (int)) { Value = value; }
    public SqlLiteralExpression (long value, bool nullable = false) : base (nullable ? typeof (long?) : typeof (long)) { Value = value; }
    public SqlLiteralExpression (double value, bool nullable = false) : base (nullable ? typeof (double?) : typeof (double)) { Value = value; }
    public SqlLiteralExpression (string value) : base (typeof (string)) { Value = value ?? throw new ArgumentNullException (nameof (value)); }
    public object Value { get; }
    protected override Expression VisitChildren (ExpressionVisitor visitor) => this;
    protected override Expression AcceptSql (ISqlSpecificExpressionVisitor visitor) => visitor.VisitSqlLiteral (this);
    public override string ToString () => Value is string s ? "'" + s + "'" : System.Convert.ToString (Value, System.Globalization.CultureInfo.InvariantCulture);
  }

  /// <summary>A SQL function call: NAME(arg, ...).</summary>
  public class SqlFunctionExpression : SqlSpecificExpression
  {
    public SqlFunctionExpression (Type type, string sqlFunctioName, params Expression[] args) : base (type)
    {
      SqlFunctioName = sqlFunctioName;
      Args = Array.AsReadOnly (args);
    }

    public string SqlFunctioName { get; }
    public ReadOnlyCollection<Expression> Args { get; }

    protected override Expression VisitChildren (ExpressionVisitor visitor)
    {
      var args = visitor.Visit (Args);
      return args == Args ? this : new SqlFunctionExpression (Type, SqlFunctioName, args.ToArray());
    }

    protected override Expression AcceptSql (ISqlSpecificExpressionVisitor visitor) => visitor.VisitSqlFunction (this);
    public override string ToString () => $"{SqlFunctioName}({string.Join (", ", Args)})";
  }

  /// <summary>left LIKE right ESCAPE escape.</summary>
  public class SqlLikeExpression : SqlSpecificExpression
  {
    /// <summary>
    /// This stub has only the constructor. The library's class also offers static Create and Escape
    /// helpers, which build a LIKE from a search text with prefix and postfix wildcards and escape
    /// the wildcard characters in that text.
    /// </summary>
    public SqlLikeExpression (Expression left, Expression right, Expression escapeExpression) : base (typeof (bool))
    {
      Left = left;
      Right = right;
      EscapeExpression = escapeExpression;
    }

    public Expression Left { get; }
    public Expression Right { get; }
    public Expression EscapeExpression { get; }

    protected override Expression VisitChildren (ExpressionVisitor visitor)
    {
      var l = visitor.Visit (Left);
      var r = visitor.Visit (Right);
      var e = visitor.Visit (EscapeExpression);
      return l == Left && r == Right && e == EscapeExpression ? this : new SqlLikeExpression (l, r, e);
    }

    protected override Expression AcceptSql (ISqlSpecificExpressionVisitor visitor) => visitor.VisitSqlLike (this);
    public override string ToString () => $"{Left} LIKE {Right} ESCAPE {EscapeExpression}";
  }

  public class SqlIsNullExpression : SqlSpecificExpression
  {
    public SqlIsNullExpression (Expression expression) : base (typeof (bool)) { Expression = expression; }
    public Expression Expression { get; }
    protected override Expression VisitChildren (ExpressionVisitor visitor)
    {
      var e = visitor.Visit (Expression);
      return e == Expression ? this : new SqlIsNullExpression (e);
    }
    protected override Expression AcceptSql (ISqlSpecificExpressionVisitor visitor) => visitor.VisitSqlIsNull (this);
    public override string ToString () => $"{Expression} IS NULL";
  }

  public class SqlIsNotNullExpression : SqlSpecificExpression
  {
    public SqlIsNotNullExpression (Expression expression) : base (typeof (bool)) { Expression = expression; }
    public Expression Expression { get; }
    protected override Expression VisitChildren (ExpressionVisitor visitor)
    {
      var e = visitor.Visit (Expression);
      return e == Expression ? this : new SqlIsNotNullExpression (e);
    }
    protected override Expression AcceptSql (ISqlSpecificExpressionVisitor visitor) => visitor.VisitSqlIsNotNull (this);
    public override string ToString () => $"{Expression} IS NOT NULL";
  }

  /// <summary>left IN right, where right is a constant collection, a list of items or a sub-select.</summary>
  public class SqlInExpression : SqlSpecificExpression
  {
    public SqlInExpression (Expression leftExpression, Expression rightExpression) : base (typeof (bool))
    {
      LeftExpression = leftExpression;
      RightExpression = rightExpression;
    }

    public Expression LeftExpression { get; }
    public Expression RightExpression { get; }

    protected override Expression VisitChildren (ExpressionVisitor visitor)
    {
      var l = visitor.Visit (LeftExpression);
      var r = visitor.Visit (RightExpression);
      return l == LeftExpression && r == RightExpression ? this : new SqlInExpression (l, r);
    }

    protected override Expression AcceptSql (ISqlSpecificExpressionVisitor visitor) => visitor.VisitSqlIn (this);
    public override string ToString () => $"{LeftExpression} IN {RightExpression}";
  }

  public class SqlExistsExpression : SqlSpecificExpression
  {
    public SqlExistsExpression (Expression expression) : base (typeof (bool)) { Expression = expression; }
    public Expression Expression { get; }
    protected override Expression VisitChildren (ExpressionVisitor visitor)
    {
      var e = visitor.Visit (Expression);
      return e == Expression ? this : new SqlExistsExpression (e);
    }
    protected override Expression AcceptSql (ISqlSpecificExpressionVisitor visitor) => visitor.VisitSqlExists (this);
    public override string ToString () => $"EXISTS({Expression})";
  }

  /// <summary>A parenthesised list of items: (a, b, c).</summary>
  public class SqlCollectionExpression : SqlSpecificExpression
  {
    public SqlCollectionExpression (Type type, IEnumerable<Expression> items) : base (type) { Items = items.ToList().AsReadOnly(); }
    public ReadOnlyCollection<Expression> Items { get; }
    protected override Expression VisitChildren (ExpressionVisitor visitor)
    {
      var items = visitor.Visit (Items);
      return items == Items ? this : new SqlCollectionExpression (Type, items);
    }
    protected override Expression AcceptSql (ISqlSpecificExpressionVisitor visitor) => visitor.VisitSqlCollection (this);
    public override string ToString () => "(" + string.Join (", ", Items) + ")";
  }

  /// <summary>A binary SQL operator given by its text: left OP right (BETWEEN, AND, AS, ||, +).</summary>
  public class SqlBinaryOperatorExpression : SqlSpecificExpression
  {
    public SqlBinaryOperatorExpression (Type type, string binaryOperator, Expression leftExpression, Expression rightExpression) : base (type)
    {
      BinaryOperator = binaryOperator;
      LeftExpression = leftExpression;
      RightExpression = rightExpression;
    }

    public string BinaryOperator { get; }
    public Expression LeftExpression { get; }
    public Expression RightExpression { get; }

    protected override Expression VisitChildren (ExpressionVisitor visitor)
    {
      var l = visitor.Visit (LeftExpression);
      var r = visitor.Visit (RightExpression);
      return l == LeftExpression && r == RightExpression ? this : new SqlBinaryOperatorExpression (Type, BinaryOperator, l, r);
    }

    protected override Expression AcceptSql (ISqlSpecificExpressionVisitor visitor) => visitor.VisitSqlBinaryOperator (this);
    public override string ToString () => $"{LeftExpression} {BinaryOperator} {RightExpression}";
  }

  /// <summary>ROW_NUMBER() OVER (ORDER BY ...), used to skip rows.</summary>
  public class SqlRowNumberExpression : SqlSpecificExpression
  {
    public SqlRowNumberExpression (IEnumerable<Clauses.Ordering> orderings) : base (typeof (int)) { Orderings = orderings.ToList().AsReadOnly(); }
    public ReadOnlyCollection<Clauses.Ordering> Orderings { get; }

    protected override Expression VisitChildren (ExpressionVisitor visitor)
    {
      var changed = false;
      var orderings = Orderings.Select (o =>
      {
        var e = visitor.Visit (o.Expression);
        changed |= e != o.Expression;
        return new Clauses.Ordering (e, o.OrderingDirection);
      }).ToList();
      return changed ? new SqlRowNumberExpression (orderings) : this;
    }

    protected override Expression AcceptSql (ISqlSpecificExpressionVisitor visitor) => visitor.VisitSqlRowNumber (this);
    public override string ToString () => $"ROW_NUMBER() OVER (ORDER BY {string.Join (", ", Orderings)})";
  }
}
