// Stands in for Remotion.Linq.SqlBackend's unresolved statement model (SqlStatementModel.Unresolved namespace): references resolved by the mapping stage.
using System.Linq.Expressions;
using System.Reflection;
using Remotion.Linq.SqlBackend.SqlStatementModel.Resolved;

namespace Remotion.Linq.SqlBackend.SqlStatementModel.Unresolved
{
  public interface IUnresolvedSqlExpressionVisitor
  {
    Expression VisitSqlTableReference (SqlTableReferenceExpression expression);
    Expression VisitSqlEntityRefMember (SqlEntityRefMemberExpression expression);
  }

  /// <summary>A table of an entity type, before the mapping names the table.</summary>
  public class UnresolvedTableInfo : ITableInfo
  {
    public UnresolvedTableInfo (Type itemType) { ItemType = itemType; }
    public Type ItemType { get; }
    public IResolvedTableInfo GetResolvedTableInfo () => throw new InvalidOperationException ("This table has not yet been resolved; call the resolution step first.");
    public ITableInfo Accept (ITableInfoVisitor visitor) => visitor.VisitUnresolvedTableInfo (this);
    public override string ToString () => "TABLE(" + ItemType.Name + ")";
  }

  /// <summary>A join along a reference member of an entity, before the mapping resolves it.</summary>
  public class UnresolvedJoinInfo : IJoinInfo
  {
    public UnresolvedJoinInfo (SqlEntityExpression originatingEntity, MemberInfo memberInfo, JoinCardinality cardinality)
    {
      OriginatingEntity = originatingEntity;
      MemberInfo = memberInfo;
      Cardinality = cardinality;
      var memberType = memberInfo is PropertyInfo p ? p.PropertyType : memberInfo is FieldInfo f ? f.FieldType : ((MethodInfo) memberInfo).ReturnType;
      ItemType = cardinality == JoinCardinality.Many ? SqlBackendUtility.GetItemType (memberType) ?? memberType : memberType;
    }

    public SqlEntityExpression OriginatingEntity { get; }
    public MemberInfo MemberInfo { get; }
    public JoinCardinality Cardinality { get; }
    public Type ItemType { get; }
    public ResolvedJoinInfo GetResolvedJoinInfo () => throw new InvalidOperationException ("This join has not yet been resolved; call the resolution step first.");
    public IJoinInfo Accept (IJoinInfoVisitor visitor) => visitor.VisitUnresolvedJoinInfo (this);
    public override string ToString () => $"{OriginatingEntity}.{MemberInfo.Name}";
  }

  /// <summary>A reference to the item of a table of the statement.</summary>
  public class SqlTableReferenceExpression : SqlExtensionExpression
  {
    public SqlTableReferenceExpression (SqlTableBase sqlTable) : base (sqlTable.ItemType) { SqlTable = sqlTable; }
    public SqlTableBase SqlTable { get; }
    protected override Expression VisitChildren (ExpressionVisitor visitor) => this;
    protected override Expression Accept (ExpressionVisitor visitor)
      => visitor is IUnresolvedSqlExpressionVisitor v ? v.VisitSqlTableReference (this) : base.Accept (visitor);
    public override string ToString () => "TABLE-REF(" + SqlTable + ")";
  }

  /// <summary>A reference member of an entity (o.Customer) whose join is made only when needed.</summary>
  public class SqlEntityRefMemberExpression : SqlExtensionExpression
  {
    public SqlEntityRefMemberExpression (SqlEntityExpression originatingEntity, MemberInfo memberInfo)
      : base (memberInfo is PropertyInfo p ? p.PropertyType : ((FieldInfo) memberInfo).FieldType)
    {
      OriginatingEntity = originatingEntity;
      MemberInfo = memberInfo;
    }

    public SqlEntityExpression OriginatingEntity { get; }
    public MemberInfo MemberInfo { get; }
    protected override Expression VisitChildren (ExpressionVisitor visitor) => this;
    protected override Expression Accept (ExpressionVisitor visitor)
      => visitor is IUnresolvedSqlExpressionVisitor v ? v.VisitSqlEntityRefMember (this) : base.Accept (visitor);
    public override string ToString () => $"{OriginatingEntity}.{MemberInfo.Name}";
  }
}
