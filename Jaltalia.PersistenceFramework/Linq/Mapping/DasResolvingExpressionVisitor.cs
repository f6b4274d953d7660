/*
 * Extends re-linq's resolving visitor for the framework's mapping stage. ResolveExpression visits
 * an expression twice, first with resolveEntityRefMemberExpressions false and then with it true.
 * Both passes share one set of helper instances and resolve the second pass over the output of the
 * first. After the base class has visited a unary node, a conversion or TypeAs applied to an
 * entity is turned into a type-checked entity with the target type. Any other unary result is
 * handed to SimplifyingUnaryExpressionTransformer.
 */
using System;
using System.Linq.Expressions;
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.PersistenceFramework.Linq.Transformers;
using Remotion.Linq;
using Remotion.Linq.SqlBackend.MappingResolution;
using Remotion.Linq.SqlBackend.SqlStatementModel.Resolved;

namespace Jaltalia.PersistenceFramework.Linq.Mapping
{
	/// <summary>
	/// The extended framework expression visitor used for mapping resolution stage
	/// </summary>
	internal class DasResolvingExpressionVisitor : ResolvingExpressionVisitor
	{
		#region overrides

		protected override Expression VisitUnary(UnaryExpression expression)
		{
			// The base visit may replace the node with a non-unary expression, which is then
			// returned unchanged.
			var result = base.VisitUnary(expression);
			var op = result as UnaryExpression;
			if (op == null)
				return result;

			switch (op.NodeType)
			{
				case ExpressionType.Convert:
				case ExpressionType.ConvertChecked:
				case ExpressionType.TypeAs:
					// A cast of a resolved entity, for example from a base entity type to a
					// derived one, is not kept as a SQL conversion.
					if (op.Operand is SqlEntityExpression entityExpression)
					{
						// The resolver checks the type conversion first, then the context
						// re-registers the entity under the target type with the same table alias
						// and name.
						this.Resolver.ResolveTypeCheck(entityExpression, op.Type);
						return this.Context.UpdateEntityAndAddMapping(entityExpression, op.Type, entityExpression.TableAlias, entityExpression.Name);
					}
					break;
			}

			return SimplifyingUnaryExpressionTransformer.TransformExpression(op);
		}

		#endregion

		internal static Expression ResolveExpression(
			Expression expression,
			IMappingResolver resolver,
			DasMappingResolutionStage stage,
			IMappingResolutionContext context,
			UniqueIdentifierGenerator generator)
		{
			// These helpers are created once per call and passed to both visitors, so both passes
			// work with the same instances.
			var entityIdentityResolver		= new EntityIdentityResolver(stage, resolver, context);
			var compoundComparisonSplitter	= new CompoundExpressionComparisonSplitter();
			var namedExpressionCombiner		= new NamedExpressionCombiner(context);
			var groupAggregateSimplifier	= new GroupAggregateSimplifier(stage, context);

			// The first pass leaves entity-ref member expressions unresolved.
			var firstPass = new DasResolvingExpressionVisitor(resolver, stage, context, generator, entityIdentityResolver, compoundComparisonSplitter, namedExpressionCombiner, groupAggregateSimplifier, false)
				.Visit(expression);
			// The second pass resolves entity-ref member expressions over the output of the first
			// pass.
			return new DasResolvingExpressionVisitor(resolver, stage, context, generator, entityIdentityResolver, compoundComparisonSplitter, namedExpressionCombiner, groupAggregateSimplifier, true)
				.Visit(firstPass);
		}


		internal DasResolvingExpressionVisitor(
			IMappingResolver resolver,
			DasMappingResolutionStage stage,
			IMappingResolutionContext context,
			UniqueIdentifierGenerator generator,
			IEntityIdentityResolver entityIdentityResolver,
			ICompoundExpressionComparisonSplitter compoundComparisonSplitter,
			INamedExpressionCombiner namedExpressionCombiner,
			IGroupAggregateSimplifier groupAggregateSimplifier,
			bool resolveEntityRefMemberExpressions)

			: base(resolver, stage, context, generator, entityIdentityResolver, compoundComparisonSplitter, namedExpressionCombiner, groupAggregateSimplifier, resolveEntityRefMemberExpressions)
		{
			// These values are copied from the stage so later visiting code can reach them without
			// going through the stage.
			this.DatabaseType = stage.DatabaseType;
			this.DataContext = stage.DataContext;
		}


		internal DataContextBase DataContext { get; }


		internal Data.Interfaces.DatabaseType DatabaseType { get; }
	}
}
