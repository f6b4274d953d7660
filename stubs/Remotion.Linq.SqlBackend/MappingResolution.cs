// Stands in for Remotion.Linq.SqlBackend's mapping resolution stage (MappingResolution namespace): tables, members, joins and entity comparisons resolved through an IMappingResolver.
using System.Collections;
using System.Linq.Expressions;
using System.Reflection;
using Remotion.Linq.Clauses;
using Remotion.Linq.Parsing;
using Remotion.Linq.SqlBackend.SqlPreparation;
using Remotion.Linq.SqlBackend.SqlStatementModel;
using Remotion.Linq.SqlBackend.SqlStatementModel.Resolved;
using Remotion.Linq.SqlBackend.SqlStatementModel.SqlSpecificExpressions;
using Remotion.Linq.SqlBackend.SqlStatementModel.Unresolved;

namespace Remotion.Linq.SqlBackend.MappingResolution
{
  public enum SqlExpressionContext { ValueRequired, SingleValueRequired, PredicateRequired }

  /// <summary>What the back end asks of the mapping: tables, columns, joins, constants and type checks.</summary>
  public interface IMappingResolver
  {
    IResolvedTableInfo ResolveTableInfo (UnresolvedTableInfo tableInfo, UniqueIdentifierGenerator generator);
    ResolvedJoinInfo ResolveJoinInfo (UnresolvedJoinInfo joinInfo, UniqueIdentifierGenerator generator);
    SqlEntityDefinitionExpression ResolveSimpleTableInfo (IResolvedTableInfo tableInfo, UniqueIdentifierGenerator generator);
    Expression ResolveMemberExpression (SqlEntityExpression originatingEntity, MemberInfo memberInfo);
    Expression ResolveMemberExpression (SqlColumnExpression sqlColumnExpression, MemberInfo memberInfo);
    Expression ResolveConstantExpression (ConstantExpression constantExpression);
    Expression ResolveTypeCheck (Expression expression, Type desiredType);
    Expression TryResolveOptimizedIdentity (SqlEntityRefMemberExpression entityRefMemberExpression);
    Expression TryResolveOptimizedMemberExpression (SqlEntityRefMemberExpression entityRefMemberExpression, MemberInfo memberInfo);
  }

  public interface IMappingResolutionContext
  {
    void AddSqlEntityMapping (SqlEntityExpression entityExpression, SqlTableBase sqlTable);
    void AddGroupReferenceMapping (SqlGroupingSelectExpression groupingSelectExpression, SqlTableBase sqlTable);
    SqlTableBase GetSqlTableForEntityExpression (SqlEntityExpression entityExpression);
    SqlEntityExpression UpdateEntityAndAddMapping (SqlEntityExpression entityExpression, Type itemType, string tableAlias, string newName);
  }

  /// <summary>Which table each resolved entity came from, so that joins can be hung on it.</summary>
  public class MappingResolutionContext : IMappingResolutionContext
  {
    readonly Dictionary<Expression, SqlTableBase> tables = new Dictionary<Expression, SqlTableBase>();

    public void AddSqlEntityMapping (SqlEntityExpression entityExpression, SqlTableBase sqlTable) => tables[entityExpression] = sqlTable;
    public void AddGroupReferenceMapping (SqlGroupingSelectExpression groupingSelectExpression, SqlTableBase sqlTable) => tables[groupingSelectExpression] = sqlTable;

    public SqlTableBase GetSqlTableForEntityExpression (SqlEntityExpression entityExpression)
      => tables.TryGetValue (entityExpression, out var table) ? table
         : throw new InvalidOperationException ($"No associated table found for entity '{entityExpression}'.");

    public SqlEntityExpression UpdateEntityAndAddMapping (SqlEntityExpression entityExpression, Type itemType, string tableAlias, string newName)
    {
      var updated = entityExpression.Update (itemType, tableAlias, newName);
      if (tables.TryGetValue (entityExpression, out var table)) tables[updated] = table;
      return updated;
    }
  }

  public interface IMappingResolutionStage
  {
    Expression ResolveSelectExpression (Expression expression, SqlStatementBuilder sqlStatementBuilder, IMappingResolutionContext context);
    Expression ResolveWhereExpression (Expression expression, IMappingResolutionContext context);
    Expression ResolveOrderingExpression (Expression expression, IMappingResolutionContext context);
    Expression ResolveTopExpression (Expression expression, IMappingResolutionContext context);
    IResolvedTableInfo ResolveTableInfo (ITableInfo tableInfo, IMappingResolutionContext context);
    SqlStatement ResolveSqlStatement (SqlStatement sqlStatement, IMappingResolutionContext context);
    Expression ResolveTableReferenceExpression (SqlTableReferenceExpression expression, IMappingResolutionContext context);
    Expression ResolveMemberAccess (Expression resolvedSourceExpression, MemberInfo memberInfo, IMappingResolver mappingResolver, IMappingResolutionContext context);
    SqlEntityExpression ResolveEntityRefMemberExpression (SqlEntityRefMemberExpression expression, IJoinInfo joinInfo, IMappingResolutionContext context);
    Expression ApplyContext (Expression expression, SqlExpressionContext expressionContext, IMappingResolutionContext context);
  }

  /// <summary>The mapping resolution stage: resolves every part of a prepared statement, tables first.</summary>
  public class DefaultMappingResolutionStage : IMappingResolutionStage
  {
    public DefaultMappingResolutionStage (IMappingResolver resolver, UniqueIdentifierGenerator uniqueIdentifierGenerator)
    {
      Resolver = resolver ?? throw new ArgumentNullException (nameof (resolver));
      UniqueIdentifierGenerator = uniqueIdentifierGenerator ?? throw new ArgumentNullException (nameof (uniqueIdentifierGenerator));
    }

    public IMappingResolver Resolver { get; }
    public UniqueIdentifierGenerator UniqueIdentifierGenerator { get; }
    IMappingResolutionStage Self => this;

    protected virtual Expression ResolveExpression (Expression expression, IMappingResolutionContext context)
      => ResolvingExpressionVisitor.ResolveExpression (expression, Resolver, this, context, UniqueIdentifierGenerator);

    public virtual Expression ResolveSelectExpression (Expression expression, SqlStatementBuilder sqlStatementBuilder, IMappingResolutionContext context)
      => ApplyContext (ResolvingSelectExpressionVisitor.ResolveExpression (expression, Resolver, this, context, UniqueIdentifierGenerator, sqlStatementBuilder), SqlExpressionContext.ValueRequired, context);

    public virtual Expression ResolveWhereExpression (Expression expression, IMappingResolutionContext context)
      => Self.ApplyContext (ResolveExpression (expression, context), SqlExpressionContext.PredicateRequired, context);

    public virtual Expression ResolveOrderingExpression (Expression expression, IMappingResolutionContext context)
      => Self.ApplyContext (ResolveExpression (expression, context), SqlExpressionContext.SingleValueRequired, context);

    public virtual Expression ResolveTopExpression (Expression expression, IMappingResolutionContext context)
      => Self.ApplyContext (ResolveExpression (expression, context), SqlExpressionContext.SingleValueRequired, context);

    public virtual IResolvedTableInfo ResolveTableInfo (ITableInfo tableInfo, IMappingResolutionContext context)
    {
      switch (tableInfo)
      {
        case UnresolvedTableInfo unresolved: return Resolver.ResolveTableInfo (unresolved, UniqueIdentifierGenerator);
        case ResolvedJoinedGroupingTableInfo _: throw new NotSupportedException ("Grouping is not supported.");
        case ResolvedSubStatementTableInfo sub: return new ResolvedSubStatementTableInfo (sub.TableAlias, Self.ResolveSqlStatement (sub.SqlStatement, context));
        case IResolvedTableInfo resolved: return resolved;
        default: throw new NotSupportedException ($"Table info '{tableInfo}' cannot be resolved.");
      }
    }

    public virtual SqlStatement ResolveSqlStatement (SqlStatement sqlStatement, IMappingResolutionContext context)
    {
      var builder = new SqlStatementBuilder (sqlStatement);
      foreach (var table in builder.SqlTables)
      {
        if (table.TableInfo is UnresolvedCollectionTableInfo collection)
        {
          // o.Lines as a table: the lines' table, with the reference's keys as condition.
          var source = ResolveExpression (collection.SourceExpression, context);
          if (source is SqlEntityRefMemberExpression refMember) source = Self.ResolveEntityRefMemberExpression (refMember, new UnresolvedJoinInfo (refMember.OriginatingEntity, refMember.MemberInfo, JoinCardinality.One), context);
          if (!(source is SqlEntityExpression entity)) throw new NotSupportedException ($"Only collections of entities can be queried: '{collection}'.");
          var join = Resolver.ResolveJoinInfo (new UnresolvedJoinInfo (entity, collection.MemberInfo, JoinCardinality.Many), UniqueIdentifierGenerator);
          table.TableInfo = join.ForeignTableInfo;
          builder.AddWhereCondition (join.JoinCondition);
        }
        else
          table.TableInfo = Self.ResolveTableInfo (table.TableInfo, context);
      }

      if (builder.GroupByExpression != null) throw new NotSupportedException ("Grouping is not supported.");
      builder.SelectProjection = Self.ResolveSelectExpression (NameSelectProjection (builder.SelectProjection), builder, context);
      if (builder.WhereCondition != null) builder.WhereCondition = Self.ResolveWhereExpression (builder.WhereCondition, context);
      if (builder.TopExpression != null) builder.TopExpression = Self.ResolveTopExpression (builder.TopExpression, context);
      if (builder.RowNumberSelector != null) builder.RowNumberSelector = Self.ResolveOrderingExpression (builder.RowNumberSelector, context);
      if (builder.CurrentRowNumberOffset != null) builder.CurrentRowNumberOffset = Self.ResolveTopExpression (builder.CurrentRowNumberOffset, context);
      var orderings = builder.Orderings.Select (o => new Ordering (Self.ResolveOrderingExpression (o.Expression, context), o.OrderingDirection)).ToList();
      builder.Orderings.Clear();
      builder.Orderings.AddRange (orderings);
      return builder.GetSqlStatement();
    }

    /// <summary>A selected value gets a column name; new { } and member initializers name their members, entities their columns.</summary>
    protected static Expression NameSelectProjection (Expression projection)
      => projection is NamedExpression || projection is NewExpression || projection is MemberInitExpression ? projection : new NamedExpression (null, projection);

    public virtual Expression ResolveTableReferenceExpression (SqlTableReferenceExpression expression, IMappingResolutionContext context)
      => expression.SqlTable.GetResolvedTableInfo().ResolveReference (expression.SqlTable, Resolver, context, UniqueIdentifierGenerator);

    public virtual Expression ResolveMemberAccess (Expression resolvedSourceExpression, MemberInfo memberInfo, IMappingResolver mappingResolver, IMappingResolutionContext context)
    {
      switch (resolvedSourceExpression)
      {
        case NamedExpression named:
          return Self.ResolveMemberAccess (named.Expression, memberInfo, mappingResolver, context);
        case UnaryExpression unary when unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.TypeAs:
          return Self.ResolveMemberAccess (unary.Operand, memberInfo, mappingResolver, context);
        case SqlEntityRefMemberExpression refMember:
          var optimized = mappingResolver.TryResolveOptimizedMemberExpression (refMember, memberInfo);
          if (optimized != null) return optimized;
          var joined = Self.ResolveEntityRefMemberExpression (refMember, new UnresolvedJoinInfo (refMember.OriginatingEntity, refMember.MemberInfo, JoinCardinality.One), context);
          return mappingResolver.ResolveMemberExpression (joined, memberInfo);
        case SqlEntityExpression entity:
          return mappingResolver.ResolveMemberExpression (entity, memberInfo);
        case SqlColumnExpression column:
          return mappingResolver.ResolveMemberExpression (column, memberInfo);
        case NewExpression newExpression when newExpression.Members != null:
          for (var i = 0; i < newExpression.Members.Count; i++)
            if (MemberName (newExpression.Members[i]) == MemberName (memberInfo))
              return newExpression.Arguments[i] is NamedExpression n ? n.Expression : newExpression.Arguments[i];
          break;
        case MemberInitExpression init:
          var binding = init.Bindings.OfType<MemberAssignment>().FirstOrDefault (b => MemberName (b.Member) == MemberName (memberInfo));
          if (binding != null) return binding.Expression;
          break;
        case ConstantExpression constant:
          var value = memberInfo is FieldInfo f ? f.GetValue (constant.Value) : ((PropertyInfo) memberInfo).GetValue (constant.Value, null);
          return Expression.Constant (value, memberInfo is FieldInfo fi ? fi.FieldType : ((PropertyInfo) memberInfo).PropertyType);
        case SqlEntityConstantExpression entityConstant:
          var member = memberInfo is FieldInfo ef ? ef.GetValue (entityConstant.Value) : ((PropertyInfo) memberInfo).GetValue (entityConstant.Value, null);
          return mappingResolver.ResolveConstantExpression (Expression.Constant (member, memberInfo is FieldInfo efi ? efi.FieldType : ((PropertyInfo) memberInfo).PropertyType));
      }
      throw new NotSupportedException ($"Cannot resolve member '{memberInfo.Name}' applied to expression '{resolvedSourceExpression}'; the member is not mapped to the database.");
    }

    static string MemberName (MemberInfo member) => member is MethodInfo m && m.Name.StartsWith ("get_", StringComparison.Ordinal) ? m.Name.Substring (4) : member.Name;

    public virtual SqlEntityExpression ResolveEntityRefMemberExpression (SqlEntityRefMemberExpression expression, IJoinInfo joinInfo, IMappingResolutionContext context)
    {
      var joinedTable = context.GetSqlTableForEntityExpression (expression.OriginatingEntity).GetOrAddLeftJoin (joinInfo, expression.MemberInfo);
      if (joinedTable.JoinInfo is UnresolvedJoinInfo unresolved)
        joinedTable.JoinInfo = Resolver.ResolveJoinInfo (unresolved, UniqueIdentifierGenerator);
      return (SqlEntityExpression) joinedTable.JoinInfo.GetResolvedJoinInfo().ForeignTableInfo.ResolveReference (joinedTable, Resolver, context, UniqueIdentifierGenerator);
    }

    public virtual Expression ApplyContext (Expression expression, SqlExpressionContext expressionContext, IMappingResolutionContext mappingResolutionContext)
      => SqlContextExpressionVisitor.ApplySqlExpressionContext (expression, expressionContext, this, mappingResolutionContext);

    public virtual IJoinInfo ApplyContext (IJoinInfo joinInfo, SqlExpressionContext expressionContext, IMappingResolutionContext mappingResolutionContext) => joinInfo;
    public virtual ITableInfo ApplyContext (ITableInfo tableInfo, SqlExpressionContext expressionContext, IMappingResolutionContext mappingResolutionContext) => tableInfo;
  }

  public interface IEntityIdentityResolver
  {
    Expression ResolvePotentialEntity (Expression expression);
    Expression ResolvePotentialEntityComparison (BinaryExpression binaryExpression);
    Expression ResolvePotentialEntityComparison (SqlInExpression inExpression);
  }

  public interface ICompoundExpressionComparisonSplitter { Expression SplitPotentialCompoundComparison (BinaryExpression potentialCompoundComparison); }
  public interface INamedExpressionCombiner { Expression ProcessNames (NamedExpression outerExpression); }
  public interface IGroupAggregateSimplifier { Expression SimplifyIfPossible (SqlSubStatementExpression subStatementExpression, Expression unresolvedSelectProjection); }

  /// <summary>Entities are compared by identity: o.Customer == c becomes the comparison of their keys.</summary>
  public class EntityIdentityResolver : IEntityIdentityResolver
  {
    readonly IMappingResolutionStage stage;
    readonly IMappingResolver resolver;
    readonly IMappingResolutionContext context;

    public EntityIdentityResolver (IMappingResolutionStage stage, IMappingResolver resolver, IMappingResolutionContext context)
    {
      this.stage = stage;
      this.resolver = resolver;
      this.context = context;
    }

    static bool IsEntity (Expression e) => e is SqlEntityExpression || e is SqlEntityConstantExpression || e is SqlEntityRefMemberExpression;

    public Expression ResolvePotentialEntity (Expression expression)
    {
      switch (expression)
      {
        case SqlEntityExpression entity: return entity.GetIdentityExpression();
        case SqlEntityConstantExpression constant: return constant.IdentityExpression;
        case SqlEntityRefMemberExpression refMember:
          return resolver.TryResolveOptimizedIdentity (refMember)
                 ?? stage.ResolveEntityRefMemberExpression (refMember, new UnresolvedJoinInfo (refMember.OriginatingEntity, refMember.MemberInfo, JoinCardinality.One), context).GetIdentityExpression();
        case UnaryExpression unary when unary.NodeType == ExpressionType.Convert && IsEntity (unary.Operand): return ResolvePotentialEntity (unary.Operand);
        default: return expression;
      }
    }

    public Expression ResolvePotentialEntityComparison (BinaryExpression binaryExpression)
    {
      if (binaryExpression.NodeType != ExpressionType.Equal && binaryExpression.NodeType != ExpressionType.NotEqual) return binaryExpression;
      var left = ResolvePotentialEntity (binaryExpression.Left);
      var right = ResolvePotentialEntity (binaryExpression.Right);
      if (left == binaryExpression.Left && right == binaryExpression.Right) return binaryExpression;
      var equal = binaryExpression.NodeType == ExpressionType.Equal;
      if (IsNull (right)) return NullCheck (left, equal);
      if (IsNull (left)) return NullCheck (right, equal);
      if (left.Type != right.Type)
      {
        var type = Nullable.GetUnderlyingType (left.Type) != null ? left.Type : right.Type;
        left = left.Type == type ? left : Expression.Convert (left, type);
        right = right.Type == type ? right : Expression.Convert (right, type);
      }
      return equal ? Expression.Equal (left, right) : Expression.NotEqual (left, right);
    }

    static bool IsNull (Expression e) => e is ConstantExpression c && c.Value == null;

    static Expression NullCheck (Expression identity, bool isNull)
    {
      var parts = identity is NewExpression n ? n.Arguments : (IEnumerable<Expression>) new[] { identity };
      return parts.Select (p => isNull ? (Expression) new SqlIsNullExpression (p) : new SqlIsNotNullExpression (p)).Aggregate (isNull ? (Func<Expression, Expression, Expression>) Expression.AndAlso : Expression.OrElse);
    }

    public Expression ResolvePotentialEntityComparison (SqlInExpression inExpression)
    {
      if (!IsEntity (inExpression.LeftExpression)) return inExpression;
      var left = ResolvePotentialEntity (inExpression.LeftExpression);
      switch (inExpression.RightExpression)
      {
        case ConstantExpression constant when constant.Value is IEnumerable values:
          var items = values.Cast<object>().Select (v => ResolvePotentialEntity (resolver.ResolveConstantExpression (Expression.Constant (v, inExpression.LeftExpression.Type))));
          return new SqlInExpression (left, new SqlCollectionExpression (constant.Type, items));
        case SqlSubStatementExpression sub when sub.SqlStatement.SelectProjection is SqlEntityExpression entity:
          var builder = new SqlStatementBuilder (sub.SqlStatement) { SelectProjection = new NamedExpression (null, entity.GetIdentityExpression()) };
          return new SqlInExpression (left, new SqlSubStatementExpression (builder.GetSqlStatement()));
        default:
          return new SqlInExpression (left, inExpression.RightExpression);
      }
    }
  }

  /// <summary>Compound keys (new { a, b } == new { c, d }) are compared part by part.</summary>
  public class CompoundExpressionComparisonSplitter : ICompoundExpressionComparisonSplitter
  {
    public Expression SplitPotentialCompoundComparison (BinaryExpression potentialCompoundComparison)
    {
      var b = potentialCompoundComparison;
      if ((b.NodeType != ExpressionType.Equal && b.NodeType != ExpressionType.NotEqual) || !(b.Left is NewExpression l) || !(b.Right is NewExpression r) || l.Arguments.Count != r.Arguments.Count)
        return b;
      var equal = b.NodeType == ExpressionType.Equal;
      return l.Arguments.Zip (r.Arguments, (x, y) => SplitPotentialCompoundComparison ((BinaryExpression) (equal ? Expression.Equal (Unname (x), Unname (y)) : Expression.NotEqual (Unname (x), Unname (y)))))
          .Aggregate (equal ? (Func<Expression, Expression, Expression>) Expression.AndAlso : Expression.OrElse);
    }

    static Expression Unname (Expression e) => e is NamedExpression n ? n.Expression : e;
  }

  /// <summary>Names move into what they name: a named entity gets the name, new { } gets prefixed member names.</summary>
  public class NamedExpressionCombiner : INamedExpressionCombiner
  {
    readonly IMappingResolutionContext context;
    public NamedExpressionCombiner (IMappingResolutionContext context) { this.context = context; }

    static string Combine (string outer, string inner) => outer == null ? inner : inner == null ? outer : outer + "_" + inner;

    public Expression ProcessNames (NamedExpression outerExpression)
    {
      var name = outerExpression.Name;
      switch (outerExpression.Expression)
      {
        case SqlEntityExpression entity:
          return name == null ? entity : context.UpdateEntityAndAddMapping (entity, entity.Type, entity.TableAlias, Combine (name, entity.Name));
        case NamedExpression inner:
          return ProcessNames (new NamedExpression (Combine (name, inner.Name), inner.Expression));
        case NewExpression newExpression:
          var args = newExpression.Arguments.Select ((a, i) => a is NamedExpression n
              ? ProcessNames (new NamedExpression (Combine (name, n.Name), n.Expression))
              : ProcessNames (new NamedExpression (Combine (name, newExpression.Members?[i].Name ?? "m" + i), a)));
          return newExpression.Members == null ? Expression.New (newExpression.Constructor, args) : Expression.New (newExpression.Constructor, args, newExpression.Members);
        default:
          return outerExpression;
      }
    }
  }

  /// <summary>Grouping is not translated, so there is nothing to simplify.</summary>
  public class GroupAggregateSimplifier : IGroupAggregateSimplifier
  {
    public GroupAggregateSimplifier (IMappingResolutionStage stage, IMappingResolutionContext context) { }
    public Expression SimplifyIfPossible (SqlSubStatementExpression subStatementExpression, Expression unresolvedSelectProjection) => subStatementExpression;
  }

  /// <summary>Resolves an expression: table references to entities, members to columns or joins, constants through the mapping.</summary>
  public class ResolvingExpressionVisitor : RelinqExpressionVisitor, IUnresolvedSqlExpressionVisitor, INamedExpressionVisitor, ISqlSubStatementVisitor
  {
    readonly IEntityIdentityResolver entityIdentityResolver;
    readonly ICompoundExpressionComparisonSplitter compoundComparisonSplitter;
    readonly INamedExpressionCombiner namedExpressionCombiner;
    readonly IGroupAggregateSimplifier groupAggregateSimplifier;
    readonly bool resolveEntityRefMemberExpressions;

    /// <summary>Two passes: the first leaves references (o.Customer) alone so that comparisons can use their keys, the second joins.</summary>
    public static Expression ResolveExpression (Expression expression, IMappingResolver resolver, IMappingResolutionStage stage, IMappingResolutionContext context, UniqueIdentifierGenerator generator)
    {
      var entityIdentityResolver = new EntityIdentityResolver (stage, resolver, context);
      var splitter = new CompoundExpressionComparisonSplitter();
      var combiner = new NamedExpressionCombiner (context);
      var simplifier = new GroupAggregateSimplifier (stage, context);
      var first = new ResolvingExpressionVisitor (resolver, stage, context, generator, entityIdentityResolver, splitter, combiner, simplifier, false).Visit (expression);
      return new ResolvingExpressionVisitor (resolver, stage, context, generator, entityIdentityResolver, splitter, combiner, simplifier, true).Visit (first);
    }

    protected ResolvingExpressionVisitor (IMappingResolver resolver, IMappingResolutionStage stage, IMappingResolutionContext context, UniqueIdentifierGenerator generator,
        IEntityIdentityResolver entityIdentityResolver, ICompoundExpressionComparisonSplitter compoundComparisonSplitter, INamedExpressionCombiner namedExpressionCombiner,
        IGroupAggregateSimplifier groupAggregateSimplifier, bool resolveEntityRefMemberExpressions)
    {
      Resolver = resolver;
      Stage = stage;
      Context = context;
      Generator = generator;
      this.entityIdentityResolver = entityIdentityResolver;
      this.compoundComparisonSplitter = compoundComparisonSplitter;
      this.namedExpressionCombiner = namedExpressionCombiner;
      this.groupAggregateSimplifier = groupAggregateSimplifier;
      this.resolveEntityRefMemberExpressions = resolveEntityRefMemberExpressions;
    }

    protected IMappingResolver Resolver { get; }
    protected IMappingResolutionStage Stage { get; }
    protected IMappingResolutionContext Context { get; }
    protected UniqueIdentifierGenerator Generator { get; }

    protected override Expression VisitConstant (ConstantExpression expression) => Resolver.ResolveConstantExpression (expression);

    public virtual Expression VisitSqlTableReference (SqlTableReferenceExpression expression) => Stage.ResolveTableReferenceExpression (expression, Context);

    public virtual Expression VisitSqlEntityRefMember (SqlEntityRefMemberExpression expression)
      => resolveEntityRefMemberExpressions
          ? Stage.ResolveEntityRefMemberExpression (expression, new UnresolvedJoinInfo (expression.OriginatingEntity, expression.MemberInfo, JoinCardinality.One), Context)
          : expression;

    protected override Expression VisitMember (MemberExpression expression)
    {
      var source = Visit (expression.Expression);
      var resolved = Stage.ResolveMemberAccess (source, expression.Member, Resolver, Context);
      return resolved is MemberExpression m && m.Member == expression.Member && m.Expression == expression.Expression ? resolved : Visit (resolved);
    }

    protected override Expression VisitBinary (BinaryExpression expression)
    {
      var left = Visit (expression.Left);
      var right = Visit (expression.Right);
      var updated = left == expression.Left && right == expression.Right ? expression : MakeBinary (expression, left, right);
      var resolved = updated is BinaryExpression b ? entityIdentityResolver.ResolvePotentialEntityComparison (b) : updated;
      return resolved is BinaryExpression split ? compoundComparisonSplitter.SplitPotentialCompoundComparison (split) : resolved;
    }

    /// <summary>Operands whose types changed in resolution (entities, enums as database values) are compared as they are now.</summary>
    static Expression MakeBinary (BinaryExpression expression, Expression left, Expression right)
    {
      try
      {
        return Expression.MakeBinary (expression.NodeType, left, right, expression.IsLiftedToNull, expression.Method, expression.Conversion);
      }
      catch (InvalidOperationException)
      {
        return Expression.MakeBinary (expression.NodeType, left, right);
      }
      catch (ArgumentException)
      {
        return Expression.MakeBinary (expression.NodeType, left, right);
      }
    }

    protected override Expression VisitTypeBinary (TypeBinaryExpression expression)
      => Visit (Resolver.ResolveTypeCheck (Visit (expression.Expression), expression.TypeOperand));

    public virtual Expression VisitNamed (NamedExpression expression)
    {
      var inner = Visit (expression.Expression);
      return namedExpressionCombiner.ProcessNames (inner == expression.Expression ? expression : new NamedExpression (expression.Name, inner));
    }

    public virtual Expression VisitSqlSubStatement (SqlSubStatementExpression expression)
    {
      var resolved = new SqlSubStatementExpression (Stage.ResolveSqlStatement (expression.SqlStatement, Context));
      return groupAggregateSimplifier.SimplifyIfPossible (resolved, expression.SqlStatement.SelectProjection);
    }

    protected override Expression VisitExtension (Expression node)
    {
      var visited = base.VisitExtension (node);
      return visited is SqlInExpression inExpression ? entityIdentityResolver.ResolvePotentialEntityComparison (inExpression) : visited;
    }
  }

  /// <summary>Resolves a select projection; sequences selected inside a projection are not translated.</summary>
  public class ResolvingSelectExpressionVisitor : ResolvingExpressionVisitor
  {
    public static Expression ResolveExpression (Expression expression, IMappingResolver resolver, IMappingResolutionStage stage, IMappingResolutionContext context, UniqueIdentifierGenerator generator, SqlStatementBuilder sqlStatementBuilder)
    {
      var entityIdentityResolver = new EntityIdentityResolver (stage, resolver, context);
      var splitter = new CompoundExpressionComparisonSplitter();
      var combiner = new NamedExpressionCombiner (context);
      var simplifier = new GroupAggregateSimplifier (stage, context);
      var first = new ResolvingSelectExpressionVisitor (resolver, stage, context, generator, entityIdentityResolver, splitter, combiner, simplifier, false, sqlStatementBuilder).Visit (expression);
      return new ResolvingSelectExpressionVisitor (resolver, stage, context, generator, entityIdentityResolver, splitter, combiner, simplifier, true, sqlStatementBuilder).Visit (first);
    }

    protected ResolvingSelectExpressionVisitor (IMappingResolver resolver, IMappingResolutionStage stage, IMappingResolutionContext context, UniqueIdentifierGenerator generator,
        IEntityIdentityResolver entityIdentityResolver, ICompoundExpressionComparisonSplitter compoundComparisonSplitter, INamedExpressionCombiner namedExpressionCombiner,
        IGroupAggregateSimplifier groupAggregateSimplifier, bool resolveEntityRefMemberExpressions, SqlStatementBuilder sqlStatementBuilder)
      : base (resolver, stage, context, generator, entityIdentityResolver, compoundComparisonSplitter, namedExpressionCombiner, groupAggregateSimplifier, resolveEntityRefMemberExpressions)
    {
      SqlStatementBuilder = sqlStatementBuilder;
    }

    protected SqlStatementBuilder SqlStatementBuilder { get; }

    public override Expression VisitSqlSubStatement (SqlSubStatementExpression expression)
    {
      if (expression.SqlStatement.DataInfo is Clauses.StreamedData.StreamedSequenceInfo)
        throw new NotSupportedException ($"Sequences cannot be selected as part of a projection: '{expression}'.");
      return base.VisitSqlSubStatement (expression);
    }
  }

  /// <summary>Puts an expression into value or predicate form: a predicate selected as a value becomes CASE WHEN ... THEN 1 ELSE 0 END, a boolean value tested as a predicate becomes value = 1.</summary>
  public class SqlContextExpressionVisitor : RelinqExpressionVisitor
  {
    public static Expression ApplySqlExpressionContext (Expression expression, SqlExpressionContext initialSemantics, IMappingResolutionStage stage, IMappingResolutionContext context)
      => new SqlContextExpressionVisitor (initialSemantics, stage, context).Visit (expression);

    protected SqlContextExpressionVisitor (SqlExpressionContext currentContext, IMappingResolutionStage stage, IMappingResolutionContext context)
    {
      CurrentContext = currentContext;
      Stage = stage;
      Context = context;
    }

    protected SqlExpressionContext CurrentContext { get; private set; }
    protected IMappingResolutionStage Stage { get; }
    protected IMappingResolutionContext Context { get; }

    protected static bool IsBoolType (Type type) => type == typeof (bool) || type == typeof (bool?);

    protected virtual bool IsPredicate (Expression expression)
    {
      switch (expression.NodeType)
      {
        case ExpressionType.Equal: case ExpressionType.NotEqual: case ExpressionType.LessThan: case ExpressionType.LessThanOrEqual:
        case ExpressionType.GreaterThan: case ExpressionType.GreaterThanOrEqual: case ExpressionType.AndAlso: case ExpressionType.OrElse: case ExpressionType.TypeIs:
          return true;
        case ExpressionType.Not: case ExpressionType.And: case ExpressionType.Or: case ExpressionType.ExclusiveOr:
          return IsBoolType (expression.Type);
      }
      return expression is SqlIsNullExpression || expression is SqlIsNotNullExpression || expression is SqlLikeExpression || expression is SqlInExpression || expression is SqlExistsExpression
             || (expression is SqlBinaryOperatorExpression || expression is SqlFunctionExpression) && IsBoolType (expression.Type);
    }

    protected Expression VisitInContext (Expression expression, SqlExpressionContext context)
    {
      var previous = CurrentContext;
      CurrentContext = context;
      try { return Visit (expression); }
      finally { CurrentContext = previous; }
    }

    public override Expression Visit (Expression expression)
    {
      if (expression == null) return null;
      if (CurrentContext == SqlExpressionContext.PredicateRequired)
      {
        if (IsPredicate (expression)) return VisitPredicate (expression);
        if (!IsBoolType (expression.Type)) throw new NotSupportedException ($"Cannot convert an expression of type '{expression.Type}' to a boolean expression: '{expression}'.");
        return ConvertValueToPredicate (VisitInContext (expression, SqlExpressionContext.ValueRequired));
      }
      if (IsBoolType (expression.Type) && IsPredicate (expression))
        return ConvertPredicateToValue (VisitInContext (expression, SqlExpressionContext.PredicateRequired));
      return base.Visit (expression);
    }

    /// <summary>Logical operators take predicates, everything else in a predicate (comparisons, LIKE, IN) takes values.</summary>
    protected virtual Expression VisitPredicate (Expression expression)
    {
      switch (expression.NodeType)
      {
        case ExpressionType.AndAlso: case ExpressionType.OrElse: case ExpressionType.And: case ExpressionType.Or: case ExpressionType.ExclusiveOr:
          var b = (BinaryExpression) expression;
          return Expression.MakeBinary (b.NodeType, VisitInContext (b.Left, SqlExpressionContext.PredicateRequired), VisitInContext (b.Right, SqlExpressionContext.PredicateRequired));
        case ExpressionType.Not:
          return Expression.Not (VisitInContext (((UnaryExpression) expression).Operand, SqlExpressionContext.PredicateRequired));
      }
      var previous = CurrentContext;
      CurrentContext = SqlExpressionContext.ValueRequired;
      try { return base.Visit (expression); }
      finally { CurrentContext = previous; }
    }

    protected virtual Expression ConvertPredicateToValue (Expression predicate)
      => new SqlConvertedBooleanExpression (Expression.Condition (predicate.Type == typeof (bool) ? predicate : Expression.Convert (predicate, typeof (bool)), new SqlLiteralExpression (1), new SqlLiteralExpression (0)));

    protected virtual Expression ConvertValueToPredicate (Expression value)
    {
      if (value is ConstantExpression constant && constant.Value is bool b)
        return new SqlBinaryOperatorExpression (typeof (bool), "=", new SqlLiteralExpression (1), new SqlLiteralExpression (b ? 1 : 0));
      return new SqlBinaryOperatorExpression (typeof (bool), "=", value is SqlConvertedBooleanExpression converted ? converted.Expression : value, new SqlLiteralExpression (1));
    }

    protected override Expression VisitConditional (ConditionalExpression expression)
      => Expression.Condition (VisitInContext (expression.Test, SqlExpressionContext.PredicateRequired), Visit (expression.IfTrue), Visit (expression.IfFalse), expression.Type);

    protected override Expression VisitExtension (Expression node)
      => node is SqlSubStatementExpression ? node : base.VisitExtension (node);
  }

  /// <summary>Re-reads what a sub-select selects through the sub-select's alias.</summary>
  public class SubStatementReferenceResolver : RelinqExpressionVisitor, IResolvedSqlExpressionVisitor, INamedExpressionVisitor
  {
    public static Expression ResolveSubStatementReferenceExpression (Expression referencedExpression, ResolvedSubStatementTableInfo containingSubStatementTableInfo, SqlTableBase containingSqlTable, IMappingResolutionContext context)
      => new SubStatementReferenceResolver (containingSubStatementTableInfo, containingSqlTable, context).Visit (referencedExpression);

    readonly ResolvedSubStatementTableInfo tableInfo;
    readonly SqlTableBase sqlTable;
    readonly IMappingResolutionContext context;

    protected SubStatementReferenceResolver (ResolvedSubStatementTableInfo tableInfo, SqlTableBase sqlTable, IMappingResolutionContext context)
    {
      this.tableInfo = tableInfo;
      this.sqlTable = sqlTable;
      this.context = context;
    }

    public Expression VisitSqlColumn (SqlColumnExpression expression) => throw new InvalidOperationException ("A column of a sub-select must be named.");

    public Expression VisitSqlEntity (SqlEntityExpression expression)
    {
      var reference = expression.CreateReference (tableInfo.TableAlias, expression.Type);
      context.AddSqlEntityMapping (reference, sqlTable);
      return reference;
    }

    public Expression VisitSqlEntityConstant (SqlEntityConstantExpression expression) => throw new InvalidOperationException ("An entity constant cannot be selected from a sub-select.");

    public Expression VisitNamed (NamedExpression expression)
      => new SqlColumnDefinitionExpression (expression.Type, tableInfo.TableAlias, expression.Name ?? NamedExpression.DefaultName, false);

    protected override Expression VisitNew (NewExpression expression)
      => NamedExpression.CreateNewExpressionWithNamedArguments (expression, expression.Arguments.Select (Visit));
  }
}
