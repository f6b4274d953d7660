using System.Linq.Expressions;
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.PersistenceFramework.Linq.StatementModel;
using Remotion.Linq.SqlBackend.MappingResolution;
using Remotion.Linq.SqlBackend.SqlStatementModel.SqlSpecificExpressions;

namespace Jaltalia.PersistenceFramework.Linq.Mapping
{
	/// <summary>
	/// Puts expressions into value or predicate form like the base visitor, but a mapped boolean column
	/// tested as a predicate is compared with the true value of its field (for example 'J' or 1), and a
	/// negated one with its false value.
	/// </summary>
	internal sealed class DasSqlContextExpressionVisitor : SqlContextExpressionVisitor
	{
		internal static Expression ApplySqlExpressionContext(
			Expression expression,
			SqlExpressionContext initialSemantics,
			DasMappingResolutionStage stage,
			IMappingResolutionContext context)
		{
			return new DasSqlContextExpressionVisitor(initialSemantics, stage, context).Visit(expression);
		}


		private DasSqlContextExpressionVisitor(SqlExpressionContext currentContext, DasMappingResolutionStage stage, IMappingResolutionContext context)
			: base(currentContext, stage, context)
		{
		}


		protected override Expression VisitPredicate(Expression expression)
		{
			if (expression.NodeType == ExpressionType.Not && AsConvertedBoolean(((UnaryExpression)expression).Operand) is { } operand)
				return ConvertValueToPredicate(operand.ApplyNotOperation());

			return base.VisitPredicate(expression);
		}


		protected override Expression ConvertValueToPredicate(Expression value)
		{
			var converted = value as DasConvertedBooleanExpression ?? AsConvertedBoolean(value);
			if (converted == null)
				return base.ConvertValueToPredicate(value);

			return new SqlBinaryOperatorExpression(typeof(bool), "=", converted.Expression, Expression.Constant(converted.TrueValue));
		}


		private static DasConvertedBooleanExpression AsConvertedBoolean(Expression expression)
			=> expression is IMappedField { FieldInfo: IBooleanInfo } ? new DasConvertedBooleanExpression(expression) : null;
	}
}
