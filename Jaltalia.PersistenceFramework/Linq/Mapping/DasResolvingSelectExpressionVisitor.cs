/*
 * Resolves a select list by running the base resolving visitor twice: the first pass without and
 * the second pass with entity-reference member resolution. The four helper objects are created
 * once and shared by both passes. After the base visitor has handled a unary node, a Convert,
 * ConvertChecked or TypeAs node whose operand is an entity is type-checked and replaced by an
 * entity of the target type on the same table alias and name. Any other unary node goes to the
 * simplifying transformer.
 */
using System.Linq.Expressions;
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.PersistenceFramework.Linq.Transformers;
using Remotion.Linq;
using Remotion.Linq.SqlBackend.MappingResolution;
using Remotion.Linq.SqlBackend.SqlStatementModel;
using Remotion.Linq.SqlBackend.SqlStatementModel.Resolved;

namespace Jaltalia.PersistenceFramework.Linq.Mapping
{
	/// <summary>
	/// The select list counterpart of <see cref="DasResolvingExpressionVisitor"/>: casts of entities are
	/// type-checked and remapped, other unary nodes are simplified.
	/// </summary>
	internal sealed class DasResolvingSelectExpressionVisitor : ResolvingSelectExpressionVisitor
	{
		/// <summary>
		/// The result is the output of the second pass, which runs over the already resolved tree
		/// of the first pass rather than over the original expression.
		/// </summary>
		internal static Expression ResolveExpression(
			Expression expression,
			IMappingResolver resolver,
			DasMappingResolutionStage stage,
			IMappingResolutionContext context,
			UniqueIdentifierGenerator generator,
			SqlStatementBuilder sqlStatementBuilder)
		{
			// Built once and passed to both visitors, so both passes work with the same instances
			// and the same resolution context.
			var entityIdentityResolver		= new EntityIdentityResolver(stage, resolver, context);
			var compoundComparisonSplitter	= new CompoundExpressionComparisonSplitter();
			var namedExpressionCombiner		= new NamedExpressionCombiner(context);
			var groupAggregateSimplifier	= new GroupAggregateSimplifier(stage, context);

			// Two passes as in DasResolvingExpressionVisitor: entity-reference members are resolved
			// in the second.
			var firstPass = new DasResolvingSelectExpressionVisitor(resolver, stage, context, generator, entityIdentityResolver, compoundComparisonSplitter, namedExpressionCombiner, groupAggregateSimplifier, false, sqlStatementBuilder)
				.Visit(expression);
			// Only this visitor gets true for resolveEntityRefMemberExpressions.
			return new DasResolvingSelectExpressionVisitor(resolver, stage, context, generator, entityIdentityResolver, compoundComparisonSplitter, namedExpressionCombiner, groupAggregateSimplifier, true, sqlStatementBuilder)
				.Visit(firstPass);
		}


		private DasResolvingSelectExpressionVisitor(
			IMappingResolver resolver,
			DasMappingResolutionStage stage,
			IMappingResolutionContext context,
			UniqueIdentifierGenerator generator,
			IEntityIdentityResolver entityIdentityResolver,
			ICompoundExpressionComparisonSplitter compoundComparisonSplitter,
			INamedExpressionCombiner namedExpressionCombiner,
			IGroupAggregateSimplifier groupAggregateSimplifier,
			bool resolveEntityRefMemberExpressions,
			SqlStatementBuilder sqlStatementBuilder)

			: base(resolver, stage, context, generator, entityIdentityResolver, compoundComparisonSplitter, namedExpressionCombiner, groupAggregateSimplifier, resolveEntityRefMemberExpressions, sqlStatementBuilder)
		{
		}


		protected override Expression VisitUnary(UnaryExpression expression)
		{
			// The base visitor runs first, so the operand is already resolved; if it returns
			// something other than a unary node, that result is passed on unchanged.
			var result = base.VisitUnary(expression);
			if (!(result is UnaryExpression op))
				return result;

			// All three node types are treated alike: both (Derived)entity and entity as Derived
			// yield an entity expression typed Derived.
			if ((op.NodeType == ExpressionType.Convert || op.NodeType == ExpressionType.ConvertChecked || op.NodeType == ExpressionType.TypeAs)
				&& op.Operand is SqlEntityExpression entityExpression)
			{
				// The check runs before the remapped entity is created and its mapping added.
				this.Resolver.ResolveTypeCheck(entityExpression, op.Type);
				// Keeping the table alias and name makes the new entity refer to the same table
				// source as the original.
				return this.Context.UpdateEntityAndAddMapping(entityExpression, op.Type, entityExpression.TableAlias, entityExpression.Name);
			}

			// Reached for all other unary nodes, and for conversions whose operand is not an
			// entity.
			return SimplifyingUnaryExpressionTransformer.TransformExpression(op);
		}
	}
}
