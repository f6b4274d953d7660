/*
 * Rewrites an expression selected inside a sub-statement so that an outer query can refer to it
 * through that sub-statement's table alias. The static entry point builds a visitor from the
 * sub-statement's table info, the outer SQL table and the mapping context, then visits the
 * expression. Named values become column definitions on the alias and entities become references
 * on it. New, member-init and grouping expressions are rebuilt from recursively resolved children.
 * Entity and grouping results are registered in the context against the outer table, and bare
 * columns and entity constants raise an internal error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.PersistenceFramework.Linq.StatementModel;
using Remotion.Linq.Parsing;
using Remotion.Linq.SqlBackend.MappingResolution;
using Remotion.Linq.SqlBackend.SqlStatementModel;
using Remotion.Linq.SqlBackend.SqlStatementModel.Resolved;

namespace Jaltalia.PersistenceFramework.Linq.Mapping
{
    public sealed class DasSubStatementReferenceResolver : RelinqExpressionVisitor, IResolvedSqlExpressionVisitor, INamedExpressionVisitor, ISqlGroupingSelectExpressionVisitor
    {
        public static Expression ResolveSubStatementReference(Expression referencedExpression, ResolvedSubStatementTableInfo containingSubStatementTableInfo, SqlTableBase containingSqlTable, IMappingResolutionContext context)
        {
            Check.Argument(referencedExpression, nameof(referencedExpression));
            Check.Argument(containingSubStatementTableInfo, nameof(containingSubStatementTableInfo));
            Check.Argument(containingSqlTable, nameof(containingSqlTable));
            // Each call builds a fresh visitor, and child expressions come back through this
            // method via ResolveChildExpression with the same three values.
            return new DasSubStatementReferenceResolver(containingSubStatementTableInfo, containingSqlTable, context).Visit(referencedExpression);
        }

        readonly ResolvedSubStatementTableInfo tableInfo;
        readonly SqlTableBase sqlTable;
        readonly IMappingResolutionContext context;

        DasSubStatementReferenceResolver(ResolvedSubStatementTableInfo tableInfo, SqlTableBase sqlTable, IMappingResolutionContext context)
        {
            this.tableInfo = tableInfo;
            this.sqlTable = sqlTable;
            this.context = context;
        }

        Expression IResolvedSqlExpressionVisitor.VisitSqlColumn(SqlColumnExpression expression)
        {
            // A column that reaches this visitor without a NamedExpression wrapper is not handled
            // and raises the internal LINQ error.
            throw ExceptionBuilder.InvalidOperation(InternalErrors.InternalLinqError);
        }

        public Expression VisitSqlEntity(SqlEntityExpression expression)
        {
            Check.Argument(expression, nameof(expression));

            // The reference is rebuilt on the sub-statement's alias and then mapped to the outer
            // table, so later lookups of this entity resolve to sqlTable.
            var newEntity = expression.CreateReference(tableInfo.TableAlias, expression.Type);
            context.AddSqlEntityMapping(newEntity, sqlTable);

            return newEntity;
        }

        public Expression VisitSqlEntityConstant(SqlEntityConstantExpression expression)
        {
            throw ExceptionBuilder.InvalidOperation(InternalErrors.InternalLinqError);
        }

        public Expression VisitNamed(NamedExpression expression)
        {
            Check.Argument(expression, nameof(expression));
            // There are three cases. A mapped field yields a DasColumnDefinitionExpression that
            // keeps its FieldInfo. A member-init is split into one column per binding. Anything
            // else becomes a plain column definition. A null name falls back to "value".
            if (!(expression.Expression is IMappedField mappedField))
            {
                if (!(expression.Expression is MemberInitExpression memberInitExpression))
                    return new SqlColumnDefinitionExpression(expression.Type, tableInfo.TableAlias, expression.Name ?? "value", false);
                return ResolveMemberInit(memberInitExpression, expression.Name);
            }
            return new DasColumnDefinitionExpression(mappedField.FieldInfo, expression.Type, tableInfo.TableAlias, expression.Name ?? "value");
        }

        protected override Expression VisitNew(NewExpression expression)
        {
            Check.Argument(expression, nameof(expression));
            // Each constructor argument is resolved through a new visitor before the new
            // expression is rebuilt with named arguments.
            IEnumerable<Expression> expressions = expression.Arguments.Select<Expression, Expression>(ResolveChildExpression);
            return NamedExpression.CreateNewExpressionWithNamedArguments(expression, expressions);
        }

        protected override Expression VisitMemberInit(MemberInitExpression node)
        {
            return ResolveMemberInit(Check.Argument(node, nameof(node)), null);
        }

        public Expression VisitSqlGroupingSelect(SqlGroupingSelectExpression expression)
        {
            Check.Argument(expression, nameof(expression));
            Expression keyExpression = ResolveChildExpression(expression.KeyExpression);
            Expression elementExpression = ResolveChildExpression(expression.ElementExpression);
            IEnumerable<Expression> expressions = expression.AggregationExpressions.Select<Expression, Expression>(ResolveChildExpression);
            // Key and element are resolved first, and the resolved aggregations are then added in
            // their original order. The result is registered against the outer table.
            SqlGroupingSelectExpression resolvedGroupingSelectExpression = SqlGroupingSelectExpression.CreateWithNames(keyExpression, elementExpression);
            foreach (Expression expression1 in expressions)
                resolvedGroupingSelectExpression.AddAggregationExpressionWithName(expression1);
            context.AddGroupReferenceMapping(resolvedGroupingSelectExpression, sqlTable);
            return resolvedGroupingSelectExpression;
        }

        Expression ResolveMemberInit(MemberInitExpression expression, string name)
        {
            // Only parameterless constructors are handled, and any constructor argument throws
            // MemberInitTooComplex.
            if (expression.NewExpression.Arguments.Count > 0)
                throw ExceptionBuilder.InvalidOperation(LinqErrors.MemberInitTooComplex, new object[]
                {
                    expression
                });
            // The name becomes a prefix. For example, "Order" with a binding Customer gives
            // "Order_Customer". If Customer is itself a member-init, its binding Id becomes
            // "Order_Customer_Id". A null or empty name gives plain member names.
            name = name.IsNullOrEmpty() ? string.Empty : name + "_";
            IEnumerable<MemberBinding> bindings = expression.Bindings.Select<MemberBinding, MemberBinding>((MemberBinding binding) =>
            {
                return ResolveBinding(binding, name);
            });
            return Expression.MemberInit(expression.NewExpression, bindings);
        }

        MemberBinding ResolveBinding(MemberBinding binding, string name)
        {
            // Only MemberAssignment bindings pass this check; list and member-member bindings do
            // not.
            Check.TypeIs<MemberAssignment>(binding.GetType());
            MemberAssignment memberAssignment = (MemberAssignment)binding;
            // Wrapping the value in a NamedExpression routes it through VisitNamed, which turns it
            // into a column on the alias named after the prefixed member.
            return Expression.Bind(memberAssignment.Member, this.Visit(new NamedExpression(name + memberAssignment.Member.Name, memberAssignment.Expression)));
        }

        Expression ResolveChildExpression(Expression childExpression)
        {
            return ResolveSubStatementReference(childExpression, tableInfo, sqlTable, context);
        }
    }
}
