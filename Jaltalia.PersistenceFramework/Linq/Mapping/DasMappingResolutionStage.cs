/*
 * Adapts re-linq's default mapping resolution stage to the persistence framework. Expression
 * resolution, select-list resolution and SQL-context application are handed to the Das visitors,
 * which receive this stage as an argument. Before a select projection is resolved, each table of
 * the statement backed by a DasResolvedSimpleTableInfo adds a where clause built from the data
 * context's tenant info. Member access on a constant is evaluated at once into a new constant. The
 * database type and data context are copied from the mapper so the visitors can read them through
 * the stage.
 */
using System.Linq.Expressions;
using System.Reflection;
using Jaltalia.Data.Interfaces;
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.PersistenceFramework.Linq.StatementModel;
using Remotion.Linq;
using Remotion.Linq.SqlBackend.MappingResolution;
using Remotion.Linq.SqlBackend.SqlStatementModel;
using Remotion.Linq.SqlBackend.SqlStatementModel.Resolved;
using Remotion.Linq.SqlBackend.SqlStatementModel.Unresolved;

namespace Jaltalia.PersistenceFramework.Linq.Mapping
{
	internal sealed class DasMappingResolutionStage : DefaultMappingResolutionStage, IMappingResolutionStage
	{
		/// <summary>
		/// The resolver must be the framework mapper, because the database type and data context
		/// are read from it here.
		/// </summary>
		internal DasMappingResolutionStage(PersistenceFrameworkMapper resolver, UniqueIdentifierGenerator uniqueIdentifierGenerator)
			: base(resolver, uniqueIdentifierGenerator)
		{
			this.DatabaseType = resolver.DatabaseType;
			this.DataContext = resolver.DataContext;
		}


		internal DatabaseType DatabaseType { get; }


		internal DataContextBase DataContext { get; }


		#region IMappingResolutionStage members

		protected override sealed Expression ResolveExpression(Expression expression, IMappingResolutionContext context)
		{
			// Every expression resolved by the base stage passes through the two-pass Das visitor,
			// which is handed this stage and the shared identifier generator.
			return DasResolvingExpressionVisitor.ResolveExpression(expression, this.Resolver, this, context, this.UniqueIdentifierGenerator);
		}


		public override Expression ResolveSelectExpression(
			Expression expression,
			SqlStatementBuilder sqlStatementBuilder,
			IMappingResolutionContext context)
		{
			// Each table of the statement keeps to the context's tenant and, for reads, to the rows
			// not pseudo-deleted.
			foreach (var table in sqlStatementBuilder.SqlTables)
				if (table.TableInfo is DasResolvedSimpleTableInfo tableInfo)
					((DasEntityDefinitionExpression)((IResolvedTableInfo)tableInfo).ResolveReference(table, this.Resolver, context, this.UniqueIdentifierGenerator)).InjectWhereClause(sqlStatementBuilder, this.DataContext.TenantInfo);

			// This runs after the where clauses are injected, so resolving the projection sees the
			// builder with the filters already added.
			var selectList = DasResolvingSelectExpressionVisitor.ResolveExpression(expression, this.Resolver, this, context, this.UniqueIdentifierGenerator, sqlStatementBuilder);
			// The resolved select list is put into value context, so the projection yields values
			// rather than predicates.
			return this.ApplyContext(selectList, SqlExpressionContext.ValueRequired, context);
		}


		public override Expression ApplyContext(Expression expression, SqlExpressionContext expressionContext, IMappingResolutionContext mappingResolutionContext)
		{
			return DasSqlContextExpressionVisitor.ApplySqlExpressionContext(expression, expressionContext, this, mappingResolutionContext);
		}


		Expression IMappingResolutionStage.ResolveTableReferenceExpression(SqlTableReferenceExpression expression, IMappingResolutionContext context)
		{
			// The as-cast gives null for any table that is not a resolved sub-statement, and that
			// case falls through to the base handling.
			var subStatementTableInfo = expression.SqlTable.GetResolvedTableInfo() as ResolvedSubStatementTableInfo;

			if (subStatementTableInfo != null)
				return DasSubStatementReferenceResolver.ResolveSubStatementReference(subStatementTableInfo.SqlStatement.SelectProjection, subStatementTableInfo, expression.SqlTable, context);

			// This calls the base class's public method, while calls made through the interface
			// land in this re-implementation.
			return this.ResolveTableReferenceExpression(expression, context);
		}


		Expression IMappingResolutionStage.ResolveMemberAccess(
			Expression resolvedSourceExpression,
			MemberInfo memberInfo,
			IMappingResolver mappingResolver,
			IMappingResolutionContext context)
		{
			// For example, a captured local in a closure arrives as a field access on a constant
			// closure object. Reading the field now turns the reference into a plain constant for
			// the query.
			var constantExpression = resolvedSourceExpression as ConstantExpression;
			if (constantExpression != null)
			{
				var fieldInfo = memberInfo as FieldInfo;
				if (fieldInfo != null)
				{
					var value = fieldInfo.GetValue(constantExpression.Value);
					// The constant is typed with the field's declared type, not the runtime type
					// of the value, so the expression types stay as declared.
					return Expression.Constant(value, fieldInfo.FieldType);
				}
				var propertyInfo = memberInfo as PropertyInfo;
				if (propertyInfo != null)
				{
					var value = propertyInfo.GetValue(constantExpression.Value, null);
					return Expression.Constant(value, propertyInfo.PropertyType);
				}
			}

			// Non-constant sources, and constant sources whose member is neither a field nor a
			// property, use the default resolution.
			return this.ResolveMemberAccess(resolvedSourceExpression, memberInfo, mappingResolver, context);
		}

		#endregion
	}
}
