// Stands in for Remotion.Linq.SqlBackend's preparation stage (SqlPreparation namespace): turns a re-linq QueryModel into an unresolved SqlStatement.
using System.Collections;
using System.Linq.Expressions;
using System.Reflection;
using Remotion.Linq.Clauses;
using Remotion.Linq.Clauses.Expressions;
using Remotion.Linq.Clauses.StreamedData;
using Remotion.Linq.Parsing;
using Remotion.Linq.SqlBackend.SqlGeneration;
using Remotion.Linq.SqlBackend.SqlPreparation.ResultOperatorHandlers;
using Remotion.Linq.SqlBackend.SqlStatementModel;
using Remotion.Linq.SqlBackend.SqlStatementModel.Resolved;
using Remotion.Linq.SqlBackend.SqlStatementModel.SqlSpecificExpressions;
using Remotion.Linq.SqlBackend.SqlStatementModel.Unresolved;
using Remotion.Linq.SqlBackend.Utilities;

namespace Remotion.Linq.SqlBackend.SqlPreparation
{
  public interface IMethodCallTransformer { Expression Transform (MethodCallExpression methodCallExpression); }
  public interface IMethodCallTransformerProvider { IMethodCallTransformer GetTransformer (MethodCallExpression methodCallExpression); }

  public interface IResultOperatorHandler
  {
    Type SupportedResultOperatorType { get; }
    void HandleResultOperator (ResultOperatorBase resultOperator, SqlStatementBuilder sqlStatementBuilder, UniqueIdentifierGenerator generator, ISqlPreparationStage stage, ISqlPreparationContext context);
  }

  public enum OrderingExtractionPolicy { ExtractOrderingsIntoProjection, DoNotExtractOrderings }

  /// <summary>What a FROM source turned into: the table, the expression standing for its item, orderings taken out of a sub-select and a join condition.</summary>
  public sealed class FromExpressionInfo
  {
    public FromExpressionInfo (SqlTable sqlTable, Ordering[] extractedOrderings, Expression itemSelector, Expression whereCondition)
    {
      SqlTable = sqlTable;
      ExtractedOrderings = extractedOrderings;
      ItemSelector = itemSelector;
      WhereCondition = whereCondition;
    }

    public SqlTable SqlTable { get; }
    public Ordering[] ExtractedOrderings { get; }
    public Expression ItemSelector { get; }
    public Expression WhereCondition { get; }
  }

  public interface ISqlPreparationContext
  {
    void AddExpressionMapping (Expression original, Expression replacement);
    Expression GetExpressionMapping (Expression original);
    void AddSqlTable (SqlTable sqlTable);
  }

  /// <summary>What query sources and items stand for in the statement being built; a nested query sees its parents' mappings.</summary>
  public class SqlPreparationContext : ISqlPreparationContext
  {
    readonly ISqlPreparationContext parentContext;
    readonly SqlStatementBuilder sqlStatementBuilder;
    readonly Dictionary<object, Expression> mapping = new Dictionary<object, Expression>();

    public SqlPreparationContext (SqlStatementBuilder sqlStatementBuilder) : this (null, sqlStatementBuilder) { }

    public SqlPreparationContext (ISqlPreparationContext parentContext, SqlStatementBuilder sqlStatementBuilder)
    {
      this.parentContext = parentContext;
      this.sqlStatementBuilder = sqlStatementBuilder;
    }

    static object Key (Expression e) => e is QuerySourceReferenceExpression q ? q.ReferencedQuerySource : (object) e;

    public void AddExpressionMapping (Expression original, Expression replacement) => mapping[Key (original)] = replacement;

    public Expression GetExpressionMapping (Expression original)
      => mapping.TryGetValue (Key (original), out var e) ? e : parentContext?.GetExpressionMapping (original);

    public void AddSqlTable (SqlTable sqlTable) => sqlStatementBuilder.SqlTables.Add (sqlTable);
  }

  public interface ISqlPreparationStage
  {
    Expression PrepareSelectExpression (Expression expression, ISqlPreparationContext context);
    Expression PrepareWhereExpression (Expression expression, ISqlPreparationContext context);
    Expression PrepareTopExpression (Expression expression, ISqlPreparationContext context);
    Expression PrepareOrderByExpression (Expression expression, ISqlPreparationContext context);
    Expression PrepareItemExpression (Expression expression, ISqlPreparationContext context);
    Expression PrepareResultOperatorItemExpression (Expression expression, ISqlPreparationContext context);
    FromExpressionInfo PrepareFromExpression (Expression fromExpression, ISqlPreparationContext context, Func<ITableInfo, SqlTable> tableGenerator, OrderingExtractionPolicy orderingExtractionPolicy);
    SqlStatement PrepareSqlStatement (QueryModel queryModel, ISqlPreparationContext parentContext);
  }

  /// <summary>The preparation stage: expressions go through the method-call transformers, query models through the query model visitor.</summary>
  public class DefaultSqlPreparationStage : ISqlPreparationStage
  {
    public DefaultSqlPreparationStage (IMethodCallTransformerProvider methodCallTransformerProvider, ResultOperatorHandlerRegistry resultOperatorHandlerRegistry, UniqueIdentifierGenerator uniqueIdentifierGenerator)
    {
      MethodCallTransformerProvider = methodCallTransformerProvider ?? throw new ArgumentNullException (nameof (methodCallTransformerProvider));
      ResultOperatorHandlerRegistry = resultOperatorHandlerRegistry ?? throw new ArgumentNullException (nameof (resultOperatorHandlerRegistry));
      UniqueIdentifierGenerator = uniqueIdentifierGenerator ?? throw new ArgumentNullException (nameof (uniqueIdentifierGenerator));
    }

    public IMethodCallTransformerProvider MethodCallTransformerProvider { get; }
    public ResultOperatorHandlerRegistry ResultOperatorHandlerRegistry { get; }
    public UniqueIdentifierGenerator UniqueIdentifierGenerator { get; }

    protected virtual Expression PrepareExpression (Expression expression, ISqlPreparationContext context)
      => SqlPreparationExpressionVisitor.TranslateExpression (expression, context, this, MethodCallTransformerProvider);

    public virtual Expression PrepareSelectExpression (Expression expression, ISqlPreparationContext context) => PrepareExpression (expression, context);
    public virtual Expression PrepareWhereExpression (Expression expression, ISqlPreparationContext context) => PrepareExpression (expression, context);
    public virtual Expression PrepareTopExpression (Expression expression, ISqlPreparationContext context) => PrepareExpression (expression, context);
    public virtual Expression PrepareOrderByExpression (Expression expression, ISqlPreparationContext context) => PrepareExpression (expression, context);
    public virtual Expression PrepareItemExpression (Expression expression, ISqlPreparationContext context) => PrepareExpression (expression, context);
    public virtual Expression PrepareResultOperatorItemExpression (Expression expression, ISqlPreparationContext context) => PrepareExpression (expression, context);

    public virtual FromExpressionInfo PrepareFromExpression (Expression fromExpression, ISqlPreparationContext context, Func<ITableInfo, SqlTable> tableGenerator, OrderingExtractionPolicy orderingExtractionPolicy)
    {
      // The query root (a queryable constant) is a table of its item type.
      if (fromExpression is ConstantExpression c && c.Value is IQueryable queryable)
      {
        var table = tableGenerator (new UnresolvedTableInfo (queryable.ElementType));
        return new FromExpressionInfo (table, new Ordering[0], new SqlTableReferenceExpression (table), null);
      }

      var prepared = PrepareExpression (fromExpression, context);
      switch (prepared)
      {
        case SqlSubStatementExpression sub:
          return SubStatementTableFactory.CreateSqlTableForStatement (sub.SqlStatement, tableGenerator, UniqueIdentifierGenerator, orderingExtractionPolicy);
        // For a collection member (o.Lines), this stub adds an unresolved table and gives no where
        // condition. The library's preparation stage instead builds an inner joined table for the
        // member and returns a join condition for that table as the where condition.
        case MemberExpression member when SqlBackendUtility.GetItemType (member.Type) != null:
          // A collection member of an entity (o.Lines): a table joined by the reference's keys.
          var table = tableGenerator (new UnresolvedCollectionTableInfo (member.Expression, member.Member, SqlBackendUtility.GetItemType (member.Type)));
          return new FromExpressionInfo (table, new Ordering[0], new SqlTableReferenceExpression (table), null);
        // Here a table reference becomes the item as it is, with no table of its own. The library
        // instead wraps the referenced table in an UnresolvedGroupReferenceTableInfo, adds a new
        // inner table for it, and uses a reference to that new table as the item.
        case SqlTableReferenceExpression tableReference:
          return new FromExpressionInfo (null, new Ordering[0], tableReference, null);
        default:
          throw new NotSupportedException ($"Expressions of type '{prepared.GetType().Name}' cannot be used as the source of a from clause: {fromExpression}.");
      }
    }

    public virtual SqlStatement PrepareSqlStatement (QueryModel queryModel, ISqlPreparationContext parentContext)
      => SqlPreparationQueryModelVisitor.TransformQueryModel (queryModel, parentContext, this, UniqueIdentifierGenerator, ResultOperatorHandlerRegistry);
  }

  /// <summary>A table reached through a collection member of an entity (o.Lines), resolved into a join condition.</summary>
  public class UnresolvedCollectionTableInfo : ITableInfo
  {
    public UnresolvedCollectionTableInfo (Expression sourceExpression, MemberInfo memberInfo, Type itemType)
    {
      SourceExpression = sourceExpression;
      MemberInfo = memberInfo;
      ItemType = itemType;
    }

    public Expression SourceExpression { get; }
    public MemberInfo MemberInfo { get; }
    public Type ItemType { get; }
    public IResolvedTableInfo GetResolvedTableInfo () => throw new InvalidOperationException ("This table has not yet been resolved; call the resolution step first.");
    public ITableInfo Accept (ITableInfoVisitor visitor) => throw new InvalidOperationException ("This table has not yet been resolved; call the resolution step first.");
    public override string ToString () => $"{SourceExpression}.{MemberInfo.Name}";
  }

  /// <summary>Makes a statement into a table of another statement; orderings move into the outer statement.</summary>
  public static class SubStatementTableFactory
  {
    static readonly MethodInfo keyGetter = typeof (KeyValuePair<,>).GetProperty ("Key").GetGetMethod();

    /// <summary>new KeyValuePair(first, new KeyValuePair(second, ...)), each value named so that it can be read back by member.</summary>
    public static Expression CreateTuple (IList<Expression> expressions, int start = 0)
    {
      if (start == expressions.Count - 1) return expressions[start];
      var rest = CreateTuple (expressions, start + 1);
      var type = typeof (KeyValuePair<,>).MakeGenericType (expressions[start].Type, rest.Type);
      return Expression.New (type.GetConstructors()[0], new[] { new NamedExpression ("Key", expressions[start]), new NamedExpression ("Value", rest) }, type.GetProperty ("Key"), type.GetProperty ("Value"));
    }

    public static Expression GetTupleItem (Expression tuple, int index, int count)
    {
      for (var i = 0; i < index; i++) tuple = Expression.Property (tuple, "Value");
      return index == count - 1 ? tuple : Expression.Property (tuple, "Key");
    }

    public static FromExpressionInfo CreateSqlTableForStatement (SqlStatement statement, Func<ITableInfo, SqlTable> tableGenerator, UniqueIdentifierGenerator generator, OrderingExtractionPolicy policy)
    {
      if (statement.Orderings.Count == 0 || policy == OrderingExtractionPolicy.DoNotExtractOrderings)
      {
        var plainTable = tableGenerator (new ResolvedSubStatementTableInfo (generator.GetUniqueIdentifier ("q"), StripOrderings (statement)));
        return new FromExpressionInfo (plainTable, new Ordering[0], new SqlTableReferenceExpression (plainTable), null);
      }

      var values = new List<Expression> { statement.SelectProjection };
      values.AddRange (statement.Orderings.Select (o => o.Expression));
      var tuple = CreateTuple (values);
      var builder = new SqlStatementBuilder (statement)
      {
        SelectProjection = tuple,
        DataInfo = new StreamedSequenceInfo (typeof (IQueryable<>).MakeGenericType (tuple.Type), tuple)
      };
      if (statement.TopExpression == null) builder.Orderings.Clear();
      var table = tableGenerator (new ResolvedSubStatementTableInfo (generator.GetUniqueIdentifier ("q"), builder.GetSqlStatement()));
      var reference = new SqlTableReferenceExpression (table);
      var orderings = statement.Orderings.Select ((o, i) => new Ordering (GetTupleItem (reference, i + 1, values.Count), o.OrderingDirection)).ToArray();
      return new FromExpressionInfo (table, orderings, GetTupleItem (reference, 0, values.Count), null);
    }

    /// <summary>Orderings of a statement without TOP have no effect where the statement is only read from.</summary>
    public static SqlStatement StripOrderings (SqlStatement statement)
    {
      if (statement.Orderings.Count == 0 || statement.TopExpression != null) return statement;
      var builder = new SqlStatementBuilder (statement);
      builder.Orderings.Clear();
      return builder.GetSqlStatement();
    }
  }

  /// <summary>Prepares expressions: query sources become table references, sub-queries statements, method calls SQL through the transformers.</summary>
  public class SqlPreparationExpressionVisitor : RelinqExpressionVisitor
  {
    public static Expression TranslateExpression (Expression expression, ISqlPreparationContext context, ISqlPreparationStage stage, IMethodCallTransformerProvider provider)
      => new SqlPreparationExpressionVisitor (context, stage, provider).Visit (expression);

    protected SqlPreparationExpressionVisitor (ISqlPreparationContext context, ISqlPreparationStage stage, IMethodCallTransformerProvider provider)
    {
      Context = context;
      Stage = stage;
      Provider = provider;
    }

    protected ISqlPreparationContext Context { get; }
    protected ISqlPreparationStage Stage { get; }
    protected IMethodCallTransformerProvider Provider { get; }

    protected override Expression VisitQuerySourceReference (QuerySourceReferenceExpression expression)
      => Context.GetExpressionMapping (expression)
         ?? throw new InvalidOperationException ($"The query source '{expression.ReferencedQuerySource.ItemName}' is not known in this statement.");

    protected override Expression VisitSubQuery (SubQueryExpression expression)
    {
      var statement = Stage.PrepareSqlStatement (expression.QueryModel, Context);
      // A statement without tables (IN, EXISTS, a constant list) stands inline.
      if (statement.IsSelectOnly && !(statement.SelectProjection is ConstantExpression))
        return statement.SelectProjection;
      return new SqlSubStatementExpression (statement);
    }

    protected override Expression VisitMember (MemberExpression expression)
    {
      var inner = Visit (expression.Expression);
      if (expression.Member is PropertyInfo property && property.GetGetMethod (true) is MethodInfo getter)
      {
        if (inner != null && Nullable.GetUnderlyingType (inner.Type) != null)
        {
          if (property.Name == "Value") return inner;
          if (property.Name == "HasValue") return new SqlIsNotNullExpression (inner);
        }
        var call = getter.IsStatic ? Expression.Call (getter) : Expression.Call (inner, getter);
        var transformer = Provider.GetTransformer (call);
        if (transformer != null) return Visit (transformer.Transform (call));
      }
      return inner == expression.Expression ? expression : Expression.MakeMemberAccess (inner, expression.Member);
    }

    protected override Expression VisitMethodCall (MethodCallExpression expression)
    {
      var call = expression.Update (Visit (expression.Object), Visit (expression.Arguments));
      var transformer = Provider.GetTransformer (call)
          ?? throw new NotSupportedException ($"The method '{expression.Method.DeclaringType?.Name}.{expression.Method.Name}' is not supported by this code generator, and no custom transformer has been registered. Expression: '{expression}'");
      return Visit (transformer.Transform (call));
    }

    protected override Expression VisitNew (NewExpression expression)
      => NamedExpression.CreateNewExpressionWithNamedArguments (expression, expression.Arguments.Select (Visit));

    protected override Expression VisitLambda<T> (Expression<T> expression)
      => throw new NotSupportedException ($"Lambda expressions are not supported inside a query: {expression}.");

    protected override Expression VisitInvocation (InvocationExpression expression)
      => throw new NotSupportedException ($"Invocations are not supported inside a query: {expression}.");
  }

  /// <summary>Walks a query model clause by clause into a statement builder; result operators go to their handlers.</summary>
  public class SqlPreparationQueryModelVisitor : QueryModelVisitorBase
  {
    public static SqlStatement TransformQueryModel (QueryModel queryModel, ISqlPreparationContext parentContext, ISqlPreparationStage stage, UniqueIdentifierGenerator generator, ResultOperatorHandlerRegistry resultOperatorHandlerRegistry)
    {
      var visitor = new SqlPreparationQueryModelVisitor (parentContext, stage, generator, resultOperatorHandlerRegistry);
      queryModel.Accept (visitor);
      return visitor.GetSqlStatement();
    }

    protected SqlPreparationQueryModelVisitor (ISqlPreparationContext parentContext, ISqlPreparationStage stage, UniqueIdentifierGenerator generator, ResultOperatorHandlerRegistry resultOperatorHandlerRegistry)
    {
      Stage = stage ?? throw new ArgumentNullException (nameof (stage));
      UniqueIdentifierGenerator = generator ?? throw new ArgumentNullException (nameof (generator));
      ResultOperatorHandlerRegistry = resultOperatorHandlerRegistry ?? throw new ArgumentNullException (nameof (resultOperatorHandlerRegistry));
      SqlStatementBuilder = new SqlStatementBuilder();
      Context = new SqlPreparationContext (parentContext, SqlStatementBuilder);
    }

    protected ISqlPreparationContext Context { get; }
    protected ISqlPreparationStage Stage { get; }
    protected UniqueIdentifierGenerator UniqueIdentifierGenerator { get; }
    protected ResultOperatorHandlerRegistry ResultOperatorHandlerRegistry { get; }
    public SqlStatementBuilder SqlStatementBuilder { get; }

    public SqlStatement GetSqlStatement () => SqlStatementBuilder.GetSqlStatement();

    /// <summary>A constant collection (values for Contains) is taken as it is, not as a table.</summary>
    protected virtual bool TryGetConstantCollection (ConstantExpression expression, out ICollection collection)
    {
      collection = expression.Value is ICollection c && !(expression.Value is IQueryable) ? c : null;
      return collection != null;
    }

    public override void VisitQueryModel (QueryModel queryModel)
    {
      if (queryModel.MainFromClause.FromExpression is ConstantExpression constant && queryModel.BodyClauses.Count == 0
          && queryModel.SelectClause.Selector is QuerySourceReferenceExpression selected && selected.ReferencedQuerySource == queryModel.MainFromClause
          && TryGetConstantCollection (constant, out var collection))
      {
        SqlStatementBuilder.SelectProjection = Expression.Constant (collection);
        SqlStatementBuilder.DataInfo = queryModel.SelectClause.GetOutputDataInfo();
        for (var i = 0; i < queryModel.ResultOperators.Count; i++)
          VisitResultOperator (queryModel.ResultOperators[i], queryModel, i);
        return;
      }
      base.VisitQueryModel (queryModel);
    }

    protected void AddPreparedFromExpression (FromExpressionInfo info, IQuerySource querySource)
    {
      if (info.SqlTable != null) SqlStatementBuilder.SqlTables.Add (info.SqlTable);
      SqlStatementBuilder.Orderings.AddRange (info.ExtractedOrderings);
      if (info.WhereCondition != null) SqlStatementBuilder.AddWhereCondition (info.WhereCondition);
      Context.AddExpressionMapping (new QuerySourceReferenceExpression (querySource), info.ItemSelector);
    }

    public override void VisitMainFromClause (MainFromClause fromClause, QueryModel queryModel)
      => AddPreparedFromExpression (Stage.PrepareFromExpression (fromClause.FromExpression, Context, t => new SqlTable (t, JoinSemantics.Inner), OrderingExtractionPolicy.ExtractOrderingsIntoProjection), fromClause);

    public override void VisitAdditionalFromClause (AdditionalFromClause fromClause, QueryModel queryModel, int index)
      => AddPreparedFromExpression (Stage.PrepareFromExpression (fromClause.FromExpression, Context, t => new SqlTable (t, JoinSemantics.Inner), OrderingExtractionPolicy.ExtractOrderingsIntoProjection), fromClause);

    public override void VisitJoinClause (JoinClause joinClause, QueryModel queryModel, int index)
    {
      var info = Stage.PrepareFromExpression (joinClause.InnerSequence, Context, t => new SqlTable (t, JoinSemantics.Inner), OrderingExtractionPolicy.ExtractOrderingsIntoProjection);
      AddPreparedFromExpression (info, joinClause);
      SqlStatementBuilder.AddWhereCondition (Stage.PrepareWhereExpression (Expression.Equal (joinClause.OuterKeySelector, joinClause.InnerKeySelector), Context));
    }

    public override void VisitGroupJoinClause (GroupJoinClause groupJoinClause, QueryModel queryModel, int index)
      => throw new NotSupportedException ("Group joins (join ... into) are not supported.");

    public override void VisitWhereClause (WhereClause whereClause, QueryModel queryModel, int index)
      => SqlStatementBuilder.AddWhereCondition (Stage.PrepareWhereExpression (whereClause.Predicate, Context));

    public override void VisitOrderByClause (OrderByClause orderByClause, QueryModel queryModel, int index)
    {
      // A later OrderBy takes precedence over the orderings before it.
      var orderings = orderByClause.Orderings.Select (o => new Ordering (Stage.PrepareOrderByExpression (o.Expression, Context), o.OrderingDirection));
      SqlStatementBuilder.Orderings.InsertRange (0, orderings.ToList());
    }

    public override void VisitSelectClause (SelectClause selectClause, QueryModel queryModel)
    {
      SqlStatementBuilder.SelectProjection = Stage.PrepareSelectExpression (selectClause.Selector, Context);
      SqlStatementBuilder.DataInfo = selectClause.GetOutputDataInfo();
    }

    public override void VisitResultOperator (ResultOperatorBase resultOperator, QueryModel queryModel, int index)
    {
      var handler = ResultOperatorHandlerRegistry.GetItem (resultOperator.GetType())
          ?? throw new NotSupportedException ($"The result operator '{resultOperator.GetType().Name}' is not supported.");
      handler.HandleResultOperator (resultOperator, SqlStatementBuilder, UniqueIdentifierGenerator, Stage, Context);
    }
  }

  /// <summary>Result operator handlers by result operator type.</summary>
  public class ResultOperatorHandlerRegistry : RegistryBase<ResultOperatorHandlerRegistry, Type, IResultOperatorHandler>
  {
    protected override void RegisterDefaults ()
    {
      // This list lacks handlers that the library registers by default, such as those for
      // DefaultIfEmpty and GroupBy. Queries using those result operators therefore reach the
      // NotSupportedException in VisitResultOperator here.
      foreach (var handler in new IResultOperatorHandler[]
          {
            new CountResultOperatorHandler(), new LongCountResultOperatorHandler(), new AnyResultOperatorHandler(), new AllResultOperatorHandler(),
            new ContainsResultOperatorHandler(), new FirstResultOperatorHandler(), new SingleResultOperatorHandler(), new TakeResultOperatorHandler(),
            new SkipResultOperatorHandler(), new DistinctResultOperatorHandler(), new MinResultOperatorHandler(), new MaxResultOperatorHandler(),
            new SumResultOperatorHandler(), new AverageResultOperatorHandler(), new CastResultOperatorHandler(), new OfTypeResultOperatorHandler()
          })
        Register (handler.SupportedResultOperatorType, handler);
    }

    public override IResultOperatorHandler GetItem (Type key)
    {
      for (var type = key; type != null; type = type.BaseType)
      {
        var item = GetItemExact (type);
        if (item != null) return item;
      }
      return null;
    }
  }

  /// <summary>Transformers by the method they translate (a generic method by its definition, an override by its base method).</summary>
  public class MethodInfoBasedMethodCallTransformerRegistry : RegistryBase<MethodInfoBasedMethodCallTransformerRegistry, MethodInfo, IMethodCallTransformer>, IMethodCallTransformerProvider
  {
    protected override void RegisterDefaults () => MethodCallTransformers.DefaultMethodCallTransformers.Register (this);

    public override IMethodCallTransformer GetItem (MethodInfo key)
    {
      var item = GetItemExact (key);
      if (item == null && key.IsGenericMethod && !key.IsGenericMethodDefinition) item = GetItemExact (key.GetGenericMethodDefinition());
      if (item == null && key.DeclaringType != null && key.DeclaringType.IsGenericType && !key.DeclaringType.IsGenericTypeDefinition)
        item = GetItemExact (key.DeclaringType.GetGenericTypeDefinition().GetMethods (BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).FirstOrDefault (m => m.MetadataToken == key.MetadataToken));
      if (item == null && key.GetBaseDefinition() != key) item = GetItem (key.GetBaseDefinition());
      return item;
    }

    public IMethodCallTransformer GetTransformer (MethodCallExpression methodCallExpression) => GetItem (methodCallExpression.Method);
  }

  /// <summary>Transformers by method name, for methods such as Equals that every type declares.</summary>
  public class NameBasedMethodCallTransformerRegistry : RegistryBase<NameBasedMethodCallTransformerRegistry, string, IMethodCallTransformer>, IMethodCallTransformerProvider
  {
    protected override void RegisterDefaults () => Register ("Equals", new MethodCallTransformers.EqualsMethodCallTransformer());
    public override IMethodCallTransformer GetItem (string key) => GetItemExact (key);
    public IMethodCallTransformer GetTransformer (MethodCallExpression methodCallExpression) => GetItem (methodCallExpression.Method.Name);
  }

  /// <summary>Asks its providers in order; the first transformer found wins.</summary>
  public class CompoundMethodCallTransformerProvider : IMethodCallTransformerProvider
  {
    readonly IMethodCallTransformerProvider[] providers;
    public CompoundMethodCallTransformerProvider (params IMethodCallTransformerProvider[] providers) { this.providers = providers; }
    public IMethodCallTransformerProvider[] Providers => providers;
    public IMethodCallTransformer GetTransformer (MethodCallExpression methodCallExpression)
      => providers.Select (p => p.GetTransformer (methodCallExpression)).FirstOrDefault (t => t != null);
  }
}
