// Stands in for Remotion.Linq.SqlBackend's result operator handlers (SqlPreparation.ResultOperatorHandlers namespace): Count, Any, All, Contains, First, Single, Take, Skip, Distinct, aggregates, Cast and OfType.
using System.Linq.Expressions;
using Remotion.Linq.Clauses;
using Remotion.Linq.Clauses.ResultOperators;
using Remotion.Linq.Clauses.StreamedData;
using Remotion.Linq.SqlBackend.SqlGeneration;
using Remotion.Linq.SqlBackend.SqlStatementModel;
using Remotion.Linq.SqlBackend.SqlStatementModel.Resolved;
using Remotion.Linq.SqlBackend.SqlStatementModel.SqlSpecificExpressions;
using Remotion.Linq.SqlBackend.SqlStatementModel.Unresolved;

namespace Remotion.Linq.SqlBackend.SqlPreparation.ResultOperatorHandlers
{
  /// <summary>Base of the handlers: typed entry point and the helpers that move a statement into a sub-select.</summary>
  public abstract class ResultOperatorHandler<T> : IResultOperatorHandler where T : ResultOperatorBase
  {
    public Type SupportedResultOperatorType => typeof (T);

    public abstract void HandleResultOperator (T resultOperator, SqlStatementBuilder sqlStatementBuilder, UniqueIdentifierGenerator generator, ISqlPreparationStage stage, ISqlPreparationContext context);

    void IResultOperatorHandler.HandleResultOperator (ResultOperatorBase resultOperator, SqlStatementBuilder sqlStatementBuilder, UniqueIdentifierGenerator generator, ISqlPreparationStage stage, ISqlPreparationContext context)
      => HandleResultOperator ((T) resultOperator, sqlStatementBuilder, generator, stage, context);

    protected void EnsureNoTopExpression (SqlStatementBuilder sqlStatementBuilder, UniqueIdentifierGenerator generator, ISqlPreparationStage stage, ISqlPreparationContext context)
    {
      if (sqlStatementBuilder.TopExpression != null) MoveCurrentStatementToSqlTable (sqlStatementBuilder, generator, context);
    }

    protected void EnsureNoGroupExpression (SqlStatementBuilder sqlStatementBuilder, UniqueIdentifierGenerator generator, ISqlPreparationStage stage, ISqlPreparationContext context)
    {
      if (sqlStatementBuilder.GroupByExpression != null) MoveCurrentStatementToSqlTable (sqlStatementBuilder, generator, context);
    }

    protected void EnsureNoDistinctQuery (SqlStatementBuilder sqlStatementBuilder, UniqueIdentifierGenerator generator, ISqlPreparationStage stage, ISqlPreparationContext context)
    {
      if (sqlStatementBuilder.IsDistinctQuery) MoveCurrentStatementToSqlTable (sqlStatementBuilder, generator, context);
    }

    protected void EnsureNoSetOperations (SqlStatementBuilder sqlStatementBuilder, UniqueIdentifierGenerator generator, ISqlPreparationStage stage, ISqlPreparationContext context) { }

    /// <summary>SELECT ... becomes SELECT q.item FROM (SELECT ...) q, so that the operator applies to the result of what came before.</summary>
    protected void MoveCurrentStatementToSqlTable (SqlStatementBuilder sqlStatementBuilder, UniqueIdentifierGenerator generator, ISqlPreparationContext context)
    {
      var statement = sqlStatementBuilder.GetStatementAndResetBuilder();
      var info = SubStatementTableFactory.CreateSqlTableForStatement (statement, t => new SqlTable (t, JoinSemantics.Inner), generator, OrderingExtractionPolicy.ExtractOrderingsIntoProjection);
      sqlStatementBuilder.SqlTables.Add (info.SqlTable);
      sqlStatementBuilder.Orderings.AddRange (info.ExtractedOrderings);
      sqlStatementBuilder.SelectProjection = info.ItemSelector;
      sqlStatementBuilder.DataInfo = statement.DataInfo;
      AddMappingForItemExpression (context, statement.DataInfo, info.ItemSelector);
    }

    protected void UpdateDataInfo (ResultOperatorBase resultOperator, SqlStatementBuilder sqlStatementBuilder, IStreamedDataInfo dataInfo)
      => sqlStatementBuilder.DataInfo = resultOperator.GetOutputDataInfo (dataInfo);

    protected void AddMappingForItemExpression (ISqlPreparationContext context, IStreamedDataInfo dataInfo, Expression replacement)
    {
      if (dataInfo is StreamedSequenceInfo sequence) context.AddExpressionMapping (sequence.ItemExpression, replacement);
    }

    internal static SqlStatement WithoutOrderings (SqlStatementBuilder sqlStatementBuilder)
      => SubStatementTableFactory.StripOrderings (sqlStatementBuilder.GetStatementAndResetBuilder());
  }

  /// <summary>COUNT, SUM, MIN, MAX, AVG over the selected value.</summary>
  public abstract class AggregationResultOperatorHandler<T> : ResultOperatorHandler<T> where T : ResultOperatorBase
  {
    public abstract AggregationModifier AggregationModifier { get; }

    protected virtual Expression PrepareAggregatedExpression (Expression selectProjection) => selectProjection;

    public override void HandleResultOperator (T resultOperator, SqlStatementBuilder sqlStatementBuilder, UniqueIdentifierGenerator generator, ISqlPreparationStage stage, ISqlPreparationContext context)
    {
      EnsureNoTopExpression (sqlStatementBuilder, generator, stage, context);
      EnsureNoGroupExpression (sqlStatementBuilder, generator, stage, context);
      EnsureNoDistinctQuery (sqlStatementBuilder, generator, stage, context);
      UpdateDataInfo (resultOperator, sqlStatementBuilder, sqlStatementBuilder.DataInfo);
      sqlStatementBuilder.Orderings.Clear();
      sqlStatementBuilder.SelectProjection = new AggregationExpression (sqlStatementBuilder.DataInfo.DataType, PrepareAggregatedExpression (sqlStatementBuilder.SelectProjection), AggregationModifier);
    }
  }

  public class CountResultOperatorHandler : AggregationResultOperatorHandler<CountResultOperator> { public override AggregationModifier AggregationModifier => AggregationModifier.Count; }
  public class LongCountResultOperatorHandler : AggregationResultOperatorHandler<LongCountResultOperator> { public override AggregationModifier AggregationModifier => AggregationModifier.Count; }
  public class SumResultOperatorHandler : AggregationResultOperatorHandler<SumResultOperator> { public override AggregationModifier AggregationModifier => AggregationModifier.Sum; }
  public class MinResultOperatorHandler : AggregationResultOperatorHandler<MinResultOperator> { public override AggregationModifier AggregationModifier => AggregationModifier.Min; }
  public class MaxResultOperatorHandler : AggregationResultOperatorHandler<MaxResultOperator> { public override AggregationModifier AggregationModifier => AggregationModifier.Max; }

  /// <summary>AVG; whole numbers are averaged as FLOAT, because AVG of an integer column is an integer in T-SQL.</summary>
  public class AverageResultOperatorHandler : AggregationResultOperatorHandler<AverageResultOperator>
  {
    public override AggregationModifier AggregationModifier => AggregationModifier.Average;

    protected override Expression PrepareAggregatedExpression (Expression selectProjection)
    {
      var type = Nullable.GetUnderlyingType (selectProjection.Type) ?? selectProjection.Type;
      return type == typeof (int) || type == typeof (long) || type == typeof (short) || type == typeof (byte)
          ? new SqlFunctionExpression (typeof (double), "CAST", new SqlBinaryOperatorExpression (typeof (double), "AS", selectProjection, new SqlCustomTextExpression ("FLOAT", typeof (double))))
          : selectProjection;
    }
  }

  /// <summary>EXISTS (SELECT ...).</summary>
  public class AnyResultOperatorHandler : ResultOperatorHandler<AnyResultOperator>
  {
    public override void HandleResultOperator (AnyResultOperator resultOperator, SqlStatementBuilder sqlStatementBuilder, UniqueIdentifierGenerator generator, ISqlPreparationStage stage, ISqlPreparationContext context)
    {
      var dataInfo = sqlStatementBuilder.DataInfo;
      var statement = WithoutOrderings (sqlStatementBuilder);
      sqlStatementBuilder.SelectProjection = new SqlExistsExpression (new SqlSubStatementExpression (statement));
      UpdateDataInfo (resultOperator, sqlStatementBuilder, dataInfo);
    }
  }

  /// <summary>NOT EXISTS (SELECT ... WHERE NOT predicate).</summary>
  public class AllResultOperatorHandler : ResultOperatorHandler<AllResultOperator>
  {
    public override void HandleResultOperator (AllResultOperator resultOperator, SqlStatementBuilder sqlStatementBuilder, UniqueIdentifierGenerator generator, ISqlPreparationStage stage, ISqlPreparationContext context)
    {
      EnsureNoTopExpression (sqlStatementBuilder, generator, stage, context);
      EnsureNoDistinctQuery (sqlStatementBuilder, generator, stage, context);
      sqlStatementBuilder.AddWhereCondition (Expression.Not (stage.PrepareWhereExpression (resultOperator.Predicate, context)));
      var dataInfo = sqlStatementBuilder.DataInfo;
      var statement = WithoutOrderings (sqlStatementBuilder);
      sqlStatementBuilder.SelectProjection = Expression.Not (new SqlExistsExpression (new SqlSubStatementExpression (statement)));
      UpdateDataInfo (resultOperator, sqlStatementBuilder, dataInfo);
    }
  }

  /// <summary>item IN (values) or item IN (SELECT ...).</summary>
  public class ContainsResultOperatorHandler : ResultOperatorHandler<ContainsResultOperator>
  {
    public override void HandleResultOperator (ContainsResultOperator resultOperator, SqlStatementBuilder sqlStatementBuilder, UniqueIdentifierGenerator generator, ISqlPreparationStage stage, ISqlPreparationContext context)
    {
      var item = stage.PrepareResultOperatorItemExpression (resultOperator.Item, context);
      var dataInfo = sqlStatementBuilder.DataInfo;
      var statement = WithoutOrderings (sqlStatementBuilder);
      var values = statement.IsSelectOnly && statement.SelectProjection is ConstantExpression constant ? constant : (Expression) new SqlSubStatementExpression (statement);
      sqlStatementBuilder.SelectProjection = new SqlInExpression (item, values);
      UpdateDataInfo (resultOperator, sqlStatementBuilder, dataInfo);
    }
  }

  /// <summary>TOP (n), or a row number bound after a Skip.</summary>
  public class TakeResultOperatorHandler : ResultOperatorHandler<TakeResultOperator>
  {
    public override void HandleResultOperator (TakeResultOperator resultOperator, SqlStatementBuilder sqlStatementBuilder, UniqueIdentifierGenerator generator, ISqlPreparationStage stage, ISqlPreparationContext context)
    {
      var count = stage.PrepareTopExpression (resultOperator.Count, context);
      if (sqlStatementBuilder.RowNumberSelector != null)
      {
        var bound = sqlStatementBuilder.CurrentRowNumberOffset != null ? Expression.Add (sqlStatementBuilder.CurrentRowNumberOffset, count) : count;
        sqlStatementBuilder.AddWhereCondition (Expression.LessThanOrEqual (sqlStatementBuilder.RowNumberSelector, bound));
      }
      else
      {
        EnsureNoTopExpression (sqlStatementBuilder, generator, stage, context);
        sqlStatementBuilder.TopExpression = count;
      }
      UpdateDataInfo (resultOperator, sqlStatementBuilder, sqlStatementBuilder.DataInfo);
    }
  }

  /// <summary>Numbers the rows in a sub-select (ROW_NUMBER() OVER the orderings) and keeps those after the offset, in that order.</summary>
  public class SkipResultOperatorHandler : ResultOperatorHandler<SkipResultOperator>
  {
    public override void HandleResultOperator (SkipResultOperator resultOperator, SqlStatementBuilder sqlStatementBuilder, UniqueIdentifierGenerator generator, ISqlPreparationStage stage, ISqlPreparationContext context)
    {
      EnsureNoTopExpression (sqlStatementBuilder, generator, stage, context);
      EnsureNoDistinctQuery (sqlStatementBuilder, generator, stage, context);
      EnsureNoGroupExpression (sqlStatementBuilder, generator, stage, context);

      var dataInfo = sqlStatementBuilder.DataInfo;
      var orderings = sqlStatementBuilder.Orderings.Count > 0
          ? sqlStatementBuilder.Orderings.ToList()
          : new List<Ordering> { new Ordering (new SqlSubStatementExpression (NullStatement()), OrderingDirection.Asc) };
      var tuple = SubStatementTableFactory.CreateTuple (new[] { sqlStatementBuilder.SelectProjection, new SqlRowNumberExpression (orderings) });
      sqlStatementBuilder.SelectProjection = tuple;
      sqlStatementBuilder.Orderings.Clear();
      sqlStatementBuilder.DataInfo = new StreamedSequenceInfo (typeof (IQueryable<>).MakeGenericType (tuple.Type), tuple);
      var inner = sqlStatementBuilder.GetStatementAndResetBuilder();

      var table = new SqlTable (new ResolvedSubStatementTableInfo (generator.GetUniqueIdentifier ("q"), inner), JoinSemantics.Inner);
      var reference = new SqlTableReferenceExpression (table);
      sqlStatementBuilder.SqlTables.Add (table);
      sqlStatementBuilder.SelectProjection = Expression.Property (reference, "Key");
      sqlStatementBuilder.RowNumberSelector = Expression.Property (reference, "Value");
      sqlStatementBuilder.CurrentRowNumberOffset = stage.PrepareTopExpression (resultOperator.Count, context);
      sqlStatementBuilder.AddWhereCondition (Expression.GreaterThan (sqlStatementBuilder.RowNumberSelector, sqlStatementBuilder.CurrentRowNumberOffset));
      sqlStatementBuilder.Orderings.Add (new Ordering (sqlStatementBuilder.RowNumberSelector, OrderingDirection.Asc));
      UpdateDataInfo (resultOperator, sqlStatementBuilder, dataInfo);
      AddMappingForItemExpression (context, dataInfo, sqlStatementBuilder.SelectProjection);
    }

    /// <summary>(SELECT NULL): an ordering that keeps the rows as they come.</summary>
    static SqlStatement NullStatement ()
      => new SqlStatement (new StreamedScalarValueInfo (typeof (object)), new SqlCustomTextExpression ("NULL", typeof (object)), new SqlTable[0], null, null, new Ordering[0], null, false, null, null);
  }

  /// <summary>First: TOP (1).</summary>
  public class FirstResultOperatorHandler : ResultOperatorHandler<FirstResultOperator>
  {
    public override void HandleResultOperator (FirstResultOperator resultOperator, SqlStatementBuilder sqlStatementBuilder, UniqueIdentifierGenerator generator, ISqlPreparationStage stage, ISqlPreparationContext context)
    {
      new TakeResultOperatorHandler().HandleResultOperator (new TakeResultOperator (Expression.Constant (1)), sqlStatementBuilder, generator, stage, context);
      UpdateDataInfo (resultOperator, sqlStatementBuilder, sqlStatementBuilder.DataInfo);
    }
  }

  /// <summary>Single: TOP (2), so that a second row can be detected.</summary>
  public class SingleResultOperatorHandler : ResultOperatorHandler<SingleResultOperator>
  {
    public override void HandleResultOperator (SingleResultOperator resultOperator, SqlStatementBuilder sqlStatementBuilder, UniqueIdentifierGenerator generator, ISqlPreparationStage stage, ISqlPreparationContext context)
    {
      new TakeResultOperatorHandler().HandleResultOperator (new TakeResultOperator (Expression.Constant (2)), sqlStatementBuilder, generator, stage, context);
      UpdateDataInfo (resultOperator, sqlStatementBuilder, sqlStatementBuilder.DataInfo);
    }
  }

  public class DistinctResultOperatorHandler : ResultOperatorHandler<DistinctResultOperator>
  {
    public override void HandleResultOperator (DistinctResultOperator resultOperator, SqlStatementBuilder sqlStatementBuilder, UniqueIdentifierGenerator generator, ISqlPreparationStage stage, ISqlPreparationContext context)
    {
      EnsureNoTopExpression (sqlStatementBuilder, generator, stage, context);
      sqlStatementBuilder.IsDistinctQuery = true;
      UpdateDataInfo (resultOperator, sqlStatementBuilder, sqlStatementBuilder.DataInfo);
    }
  }

  public class CastResultOperatorHandler : ResultOperatorHandler<CastResultOperator>
  {
    public override void HandleResultOperator (CastResultOperator resultOperator, SqlStatementBuilder sqlStatementBuilder, UniqueIdentifierGenerator generator, ISqlPreparationStage stage, ISqlPreparationContext context)
    {
      sqlStatementBuilder.SelectProjection = Expression.Convert (sqlStatementBuilder.SelectProjection, resultOperator.CastItemType);
      UpdateDataInfo (resultOperator, sqlStatementBuilder, sqlStatementBuilder.DataInfo);
      AddMappingForItemExpression (context, sqlStatementBuilder.DataInfo, sqlStatementBuilder.SelectProjection);
    }
  }

  /// <summary>OfType: a type check in the WHERE clause and a cast of the selected item.</summary>
  public class OfTypeResultOperatorHandler : ResultOperatorHandler<OfTypeResultOperator>
  {
    public override void HandleResultOperator (OfTypeResultOperator resultOperator, SqlStatementBuilder sqlStatementBuilder, UniqueIdentifierGenerator generator, ISqlPreparationStage stage, ISqlPreparationContext context)
    {
      EnsureNoTopExpression (sqlStatementBuilder, generator, stage, context);
      EnsureNoDistinctQuery (sqlStatementBuilder, generator, stage, context);
      sqlStatementBuilder.AddWhereCondition (Expression.TypeIs (sqlStatementBuilder.SelectProjection, resultOperator.SearchedItemType));
      sqlStatementBuilder.SelectProjection = Expression.Convert (sqlStatementBuilder.SelectProjection, resultOperator.SearchedItemType);
      UpdateDataInfo (resultOperator, sqlStatementBuilder, sqlStatementBuilder.DataInfo);
      AddMappingForItemExpression (context, sqlStatementBuilder.DataInfo, sqlStatementBuilder.SelectProjection);
    }
  }
}
