// Stands in for Remotion.Linq.SqlBackend's resolved statement model (SqlStatementModel.Resolved namespace): tables, joins, columns and entities.
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using Remotion.Linq.SqlBackend.MappingResolution;
using Remotion.Linq.SqlBackend.SqlStatementModel.Unresolved;

namespace Remotion.Linq.SqlBackend.SqlStatementModel.Resolved
{
  public interface IResolvedTableInfo : ITableInfo
  {
    string TableAlias { get; }
    Expression ResolveReference (SqlTableBase sqlTable, IMappingResolver mappingResolver, IMappingResolutionContext context, UniqueIdentifierGenerator generator);
  }

  public interface IResolvedSqlExpressionVisitor
  {
    Expression VisitSqlColumn (SqlColumnExpression expression);
    Expression VisitSqlEntity (SqlEntityExpression expression);
    Expression VisitSqlEntityConstant (SqlEntityConstantExpression expression);
  }

  public interface ISqlConvertedBooleanExpressionVisitor { Expression VisitSqlConvertedBoolean (SqlConvertedBooleanExpression expression); }

  /// <summary>A database table under an alias.</summary>
  public class ResolvedSimpleTableInfo : IResolvedTableInfo
  {
    /// <summary>
    /// This stub stores every argument unchecked, in this and the other constructors of the file;
    /// re-linq's constructors check their arguments and throw ArgumentNullException for null.
    /// </summary>
    public ResolvedSimpleTableInfo (Type itemType, string tableName, string tableAlias)
    {
      ItemType = itemType;
      TableName = tableName;
      TableAlias = tableAlias;
    }

    public Type ItemType { get; }
    public string TableName { get; }
    public string TableAlias { get; }
    public IResolvedTableInfo GetResolvedTableInfo () => this;
    public virtual ITableInfo Accept (ITableInfoVisitor visitor) => visitor.VisitSimpleTableInfo (this);

    public Expression ResolveReference (SqlTableBase sqlTable, IMappingResolver mappingResolver, IMappingResolutionContext context, UniqueIdentifierGenerator generator)
    {
      var entity = mappingResolver.ResolveSimpleTableInfo (this, generator);
      context.AddSqlEntityMapping (entity, sqlTable);
      return entity;
    }

    public override string ToString () => $"[{TableName}] [{TableAlias}]";
  }

  /// <summary>A sub-select under an alias.</summary>
  public class ResolvedSubStatementTableInfo : IResolvedTableInfo
  {
    public ResolvedSubStatementTableInfo (string tableAlias, SqlStatement sqlStatement)
    {
      TableAlias = tableAlias;
      SqlStatement = sqlStatement;
    }

    public Type ItemType => SqlBackendUtility.GetItemType (SqlStatement.DataInfo.DataType) ?? SqlStatement.DataInfo.DataType;
    public string TableAlias { get; }
    public SqlStatement SqlStatement { get; }
    public IResolvedTableInfo GetResolvedTableInfo () => this;
    public virtual ITableInfo Accept (ITableInfoVisitor visitor) => visitor.VisitSubStatementTableInfo (this);

    public Expression ResolveReference (SqlTableBase sqlTable, IMappingResolver mappingResolver, IMappingResolutionContext context, UniqueIdentifierGenerator generator)
      => SubStatementReferenceResolver.ResolveSubStatementReferenceExpression (SqlStatement.SelectProjection, this, sqlTable, context);

    public override string ToString () => $"({SqlStatement}) [{TableAlias}]";
  }

  /// <summary>A grouping sub-select joined to a table; grouping is not translated.</summary>
  public class ResolvedJoinedGroupingTableInfo : ResolvedSubStatementTableInfo
  {
    public ResolvedJoinedGroupingTableInfo (string tableAlias, SqlStatement sqlStatement) : base (tableAlias, sqlStatement) { }
    public override ITableInfo Accept (ITableInfoVisitor visitor) => visitor.VisitJoinedGroupingTableInfo (this);
  }

  /// <summary>A joined table and the ON condition.</summary>
  public class ResolvedJoinInfo : IJoinInfo
  {
    public ResolvedJoinInfo (IResolvedTableInfo foreignTableInfo, Expression joinCondition)
    {
      ForeignTableInfo = foreignTableInfo;
      JoinCondition = joinCondition;
    }

    public IResolvedTableInfo ForeignTableInfo { get; }
    public Expression JoinCondition { get; }
    public Type ItemType => ForeignTableInfo.ItemType;
    public ResolvedJoinInfo GetResolvedJoinInfo () => this;
    public IJoinInfo Accept (IJoinInfoVisitor visitor) => visitor.VisitResolvedJoinInfo (this);
    public override string ToString () => $"{ForeignTableInfo} ON {JoinCondition}";
  }

  /// <summary>A column of a table alias.</summary>
  public abstract class SqlColumnExpression : SqlExtensionExpression
  {
    protected SqlColumnExpression (Type type, string owningTableAlias, string columnName, bool isPrimaryKey) : base (type)
    {
      OwningTableAlias = owningTableAlias;
      ColumnName = columnName;
      IsPrimaryKey = isPrimaryKey;
    }

    public string OwningTableAlias { get; }
    public string ColumnName { get; }
    public bool IsPrimaryKey { get; }
    public abstract SqlColumnExpression Update (Type type, string owningTableAlias, string columnName, bool isPrimaryKey);
    protected override Expression VisitChildren (ExpressionVisitor visitor) => this;

    protected override Expression Accept (ExpressionVisitor visitor)
      => visitor is IResolvedSqlExpressionVisitor v ? v.VisitSqlColumn (this) : base.Accept (visitor);

    public override string ToString () => $"[{OwningTableAlias}].[{ColumnName}]";
  }

  public class SqlColumnDefinitionExpression : SqlColumnExpression
  {
    public SqlColumnDefinitionExpression (Type type, string owningTableAlias, string columnName, bool isPrimaryKey)
      : base (type, owningTableAlias, columnName, isPrimaryKey) { }

    public override SqlColumnExpression Update (Type type, string owningTableAlias, string columnName, bool isPrimaryKey)
      => new SqlColumnDefinitionExpression (type, owningTableAlias, columnName, isPrimaryKey);
  }

  /// <summary>A column of an entity selected by a sub-select, read through the sub-select's alias.</summary>
  public class SqlColumnReferenceExpression : SqlColumnExpression
  {
    public SqlColumnReferenceExpression (Type type, string owningTableAlias, string columnName, bool isPrimaryKey, SqlEntityExpression referencedEntity)
      : base (type, owningTableAlias, columnName, isPrimaryKey) { ReferencedEntity = referencedEntity; }

    public SqlEntityExpression ReferencedEntity { get; }

    public override SqlColumnExpression Update (Type type, string owningTableAlias, string columnName, bool isPrimaryKey)
      => new SqlColumnReferenceExpression (type, owningTableAlias, columnName, isPrimaryKey, ReferencedEntity);

    /// <summary>The name the sub-select gave the column: entity name and column name, as in "Key_Id".</summary>
    public string ReferencedColumnName => ReferencedEntity.Name != null ? ReferencedEntity.Name + "_" + ColumnName : ColumnName;
    public override string ToString () => $"[{OwningTableAlias}].[{ReferencedColumnName}]";
  }

  /// <summary>An entity: its columns under a table alias, an optional name and the way its identity is formed.</summary>
  public abstract class SqlEntityExpression : SqlExtensionExpression
  {
    protected SqlEntityExpression (Type entityType, string tableAlias, string entityName, Func<SqlEntityExpression, Expression> identityExpressionGenerator)
      : base (entityType)
    {
      TableAlias = tableAlias;
      Name = entityName;
      IdentityExpressionGenerator = identityExpressionGenerator;
    }

    public string TableAlias { get; }
    public string Name { get; }
    public Func<SqlEntityExpression, Expression> IdentityExpressionGenerator { get; }
    public abstract ReadOnlyCollection<SqlColumnExpression> Columns { get; }
    public abstract SqlColumnExpression GetColumn (Type type, string columnName, bool isPrimaryKey);
    public abstract SqlEntityExpression CreateReference (string newTableAlias, Type newType);
    public abstract SqlEntityExpression Update (Type itemType, string tableAlias, string entityName);
    public Expression GetIdentityExpression () => IdentityExpressionGenerator (this);

    protected override Expression Accept (ExpressionVisitor visitor)
      => visitor is IResolvedSqlExpressionVisitor v ? v.VisitSqlEntity (this) : base.Accept (visitor);

    public override string ToString () => $"[{TableAlias}]" + (Name != null ? " AS " + Name : "");
  }

  public class SqlEntityDefinitionExpression : SqlEntityExpression
  {
    public SqlEntityDefinitionExpression (Type entityType, string tableAlias, string entityName,
        Func<SqlEntityExpression, Expression> identityExpressionGenerator, params SqlColumnExpression[] projectionColumns)
      : base (entityType, tableAlias, entityName, identityExpressionGenerator)
    {
      Columns = Array.AsReadOnly (projectionColumns);
    }

    public override ReadOnlyCollection<SqlColumnExpression> Columns { get; }

    public override SqlColumnExpression GetColumn (Type type, string columnName, bool isPrimaryKey)
      => new SqlColumnDefinitionExpression (type, TableAlias, columnName, isPrimaryKey);

    public override SqlEntityExpression CreateReference (string newTableAlias, Type newType)
      => new SqlEntityReferenceExpression (newType, newTableAlias, null, this);

    public override SqlEntityExpression Update (Type itemType, string tableAlias, string entityName)
      => new SqlEntityDefinitionExpression (itemType, tableAlias, entityName, IdentityExpressionGenerator, Columns.ToArray());

    protected override Expression VisitChildren (ExpressionVisitor visitor)
    {
      var columns = visitor.VisitAndConvert (Columns, nameof (VisitChildren));
      return columns == Columns ? this : new SqlEntityDefinitionExpression (Type, TableAlias, Name, IdentityExpressionGenerator, columns.ToArray());
    }
  }

  /// <summary>An entity selected by a sub-select, read through the sub-select's alias.</summary>
  public class SqlEntityReferenceExpression : SqlEntityExpression
  {
    public SqlEntityReferenceExpression (Type itemType, string tableAlias, string entityName, SqlEntityExpression referencedEntity)
      : base (itemType, tableAlias, entityName, referencedEntity.IdentityExpressionGenerator)
    {
      ReferencedEntity = referencedEntity;
    }

    public SqlEntityExpression ReferencedEntity { get; }

    ReadOnlyCollection<SqlColumnExpression> columns;
    public override ReadOnlyCollection<SqlColumnExpression> Columns
      => columns ??= Array.AsReadOnly (ReferencedEntity.Columns.Select (c => (SqlColumnExpression) new SqlColumnReferenceExpression (c.Type, TableAlias, c.ColumnName, c.IsPrimaryKey, ReferencedEntity)).ToArray());

    public override SqlColumnExpression GetColumn (Type type, string columnName, bool isPrimaryKey)
      => new SqlColumnReferenceExpression (type, TableAlias, columnName, isPrimaryKey, ReferencedEntity);

    public override SqlEntityExpression CreateReference (string newTableAlias, Type newType)
      => new SqlEntityReferenceExpression (newType, newTableAlias, null, this);

    public override SqlEntityExpression Update (Type itemType, string tableAlias, string entityName)
      => new SqlEntityReferenceExpression (itemType, tableAlias, entityName, ReferencedEntity);

    protected override Expression VisitChildren (ExpressionVisitor visitor) => this;
  }

  /// <summary>An entity given as a value (a constant), compared by its identity.</summary>
  public class SqlEntityConstantExpression : SqlExtensionExpression
  {
    public SqlEntityConstantExpression (Type type, object value, Expression identityExpression) : base (type)
    {
      Value = value;
      IdentityExpression = identityExpression;
    }

    public object Value { get; }
    public Expression IdentityExpression { get; }
    protected override Expression VisitChildren (ExpressionVisitor visitor) => this;

    protected override Expression Accept (ExpressionVisitor visitor)
      => visitor is IResolvedSqlExpressionVisitor v ? v.VisitSqlEntityConstant (this) : base.Accept (visitor);

    public override string ToString () => $"ENTITY({IdentityExpression})";
  }

  /// <summary>A boolean held as a value (an integer column or 1/0), as opposed to a predicate.</summary>
  public class SqlConvertedBooleanExpression : SqlExtensionExpression
  {
    /// <summary>
    /// The stub accepts an inner expression of any type, and any nullable type gives bool?;
    /// re-linq's constructor throws ArgumentException unless the inner expression is of type Int32
    /// or nullable Int32.
    /// </summary>
    public SqlConvertedBooleanExpression (Expression expression)
      : base (Nullable.GetUnderlyingType (expression.Type) != null ? typeof (bool?) : typeof (bool))
    {
      Expression = expression;
    }

    public Expression Expression { get; }

    protected override Expression VisitChildren (ExpressionVisitor visitor)
    {
      var e = visitor.Visit (Expression);
      return e == Expression ? this : new SqlConvertedBooleanExpression (e);
    }

    protected override Expression Accept (ExpressionVisitor visitor)
      => visitor is ISqlConvertedBooleanExpressionVisitor v ? v.VisitSqlConvertedBoolean (this) : base.Accept (visitor);

    public override string ToString () => $"CONVERT_TO_BOOL({Expression})";
  }
}
