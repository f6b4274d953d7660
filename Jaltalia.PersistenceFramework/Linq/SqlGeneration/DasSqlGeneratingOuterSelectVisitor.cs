/*
 * Writes the SQL column list of the outermost select and, alongside it, builds an in-memory
 * expression that rebuilds each result value from a database result row. Each visit leaves its
 * piece of that expression in the command builder's in-memory projection body. Parent nodes read
 * that body, clear it and compose it into constructors, member initializers or conversions. Scalar
 * and entity columns get sequential ids from a counter on the visitor and are registered with the
 * mapper, so the row reader can resolve ids to values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.PersistenceFramework.Linq.Mapping;
using Jaltalia.PersistenceFramework.Linq.StatementModel;
using Remotion.Linq.SqlBackend.SqlGeneration;
using Remotion.Linq.SqlBackend.SqlStatementModel;
using Remotion.Linq.SqlBackend.SqlStatementModel.Resolved;

namespace Jaltalia.PersistenceFramework.Linq.SqlGeneration
{
    internal sealed class DasSqlGeneratingOuterSelectVisitor :
        DasSqlGeneratingSelectVisitor, ISqlConvertedBooleanExpressionVisitor
    {
        /// <summary>
        /// Open generic methods, closed per projected type with MakeGenericMethod before being
        /// called on the row parameter.
        /// </summary>
        private static readonly MethodInfo resultRowGetValueMethod = typeof(IDatabaseResultRow).GetMethod("GetValue");
        private static readonly MethodInfo resultRowGetEntityMethod = typeof(IDatabaseResultRow).GetMethod("GetEntity");
        private static readonly MethodInfo convertToBooleanMethod = typeof(Convert).GetMethod("ToBoolean", new Type[] { typeof(int) });
        private readonly IPersistenceFrameworkMapper mapper;
        private readonly INameAndEnumMangler mangler;
        /// <summary>
        /// Next column id. GenerateSql makes a fresh visitor per expression, so the ids of one
        /// outer select start at 0 and rise by one in visiting order; the third column created gets
        /// id 2.
        /// </summary>
        private int columnPosition;

        public static void GenerateSql(Expression expression, ISqlCommandBuilder commandBuilder,
            DasSqlGenerationStage stage, IPersistenceFrameworkMapper mapper)
        {
            EnsureNoCollectionExpression(expression);
            new DasSqlGeneratingOuterSelectVisitor(commandBuilder, stage, mapper).Visit(expression);
        }

        internal DasSqlGeneratingOuterSelectVisitor(ISqlCommandBuilder commandBuilder, DasSqlGenerationStage stage, IPersistenceFrameworkMapper mapper)
            : base(commandBuilder, stage)
        {
            this.mapper = mapper;
            this.mangler = stage;
        }

        /// <summary>
        /// Prefers the alias chosen for the column within its entity and falls back to the raw
        /// column name; field info exists only when the column carries mapping data.
        /// </summary>
        private ProjectionColumn CreateEntityColumn(SqlColumnExpression column, SqlEntityExpression entity)
        {
            string columnName = GetAliasForColumnOfEntity(column, entity) ?? column.ColumnName;
            var fieldInfo = (column as IMappedField)?.FieldInfo;
            return CreateProjectionColumn(columnName, fieldInfo);
        }

        private ProjectionColumn CreateProjectionColumn(string columnName, IFieldInfo fieldInfo)
        {
            // A name equal to its mapped database field name is kept verbatim; any other name, or
            // one without field info, goes through the stage, which shortens it if it exceeds the
            // identifier limit.
            string identifier = (fieldInfo == null || fieldInfo.DbFieldName != columnName) ? this.mangler.MangleIdentifier(columnName) : columnName;
            return new ProjectionColumn(identifier, columnPosition++, fieldInfo);
        }

        /// <summary>
        /// Returns the body produced by one argument and clears it, so the next argument or the
        /// enclosing node starts without a leftover body; yields null if the visit set none.
        /// </summary>
        private Expression VisitArgumentExpression(Expression argumentExpression)
        {
            Visit(argumentExpression);
            var argument = CommandBuilder.GetInMemoryProjectionBody();
            CommandBuilder.SetInMemoryProjectionBody(null);
            return argument;
        }

        /// <summary>
        /// Writes each binding as a comma-separated named column and builds a matching MemberInit
        /// that assigns each member from its column's in-memory value.
        /// </summary>
        internal sealed override void GenerateBindings(MemberInitExpression memberInit, string name)
        {
            // The base class rejects initializers with constructor arguments, so this visit yields
            // an argument-free NewExpression for the MemberInit.
            Visit(memberInit.NewExpression);
            NewExpression newExpression = (NewExpression)CommandBuilder.GetInMemoryProjectionBody();
            CommandBuilder.SetInMemoryProjectionBody(null);
            var bindings = new List<MemberAssignment>(memberInit.Bindings.Count);
            CommandBuilder.AppendSeparated(",", memberInit.Bindings.Cast<MemberAssignment>(),
                (cb, binding) =>
                {
                    // Column names are the prefix plus the member name, e.g. prefix "o_" and
                    // member Total give "o_Total".
                    bindings.Add(Expression.Bind(binding.Member,
                        VisitArgumentExpression(new NamedExpression($"{name}{binding.Member.Name}", binding.Expression))
                    ));
                });
            CommandBuilder.SetInMemoryProjectionBody(Expression.MemberInit(newExpression, bindings));
        }

        /// <summary>
        /// When the wrapped value reads as int or nullable int, wraps it in Convert.ToBoolean, so
        /// nonzero becomes true and zero false; other types are left unchanged.
        /// </summary>
        public Expression VisitSqlConvertedBoolean(SqlConvertedBooleanExpression expression)
        {
            Check.Argument(expression, nameof(expression));

            Visit(expression.Expression);
            var projectionBody = CommandBuilder.GetInMemoryProjectionBody();
            if (projectionBody != null &&
                LinqQueryHelper.GetNonNullableValueType(projectionBody.Type) == typeof(int))
            {
                CommandBuilder.SetInMemoryProjectionBody(
                    Expression.Convert(projectionBody, expression.Type, convertToBooleanMethod)
                );
            }

            return expression;
        }

        /// <summary>
        /// After the base writes the SQL, registers one column for the named value, named "value"
        /// when unnamed, and sets the body to row.GetValue&lt;T&gt;(id).
        /// </summary>
        public sealed override Expression VisitNamed(NamedExpression expression)
        {
            Check.Argument(expression, nameof(expression));

            var expression2 = base.VisitNamed(expression);
            // A named member initializer already built its columns and body in GenerateBindings;
            // registering another column here would duplicate them.
            if (expression.Expression.NodeType == ExpressionType.MemberInit)
                return expression2;

            var projectionColumn = CreateProjectionColumn(
                expression.Name ?? "value", (expression.Expression as IMappedField)?.FieldInfo);
            this.mapper.AddProjectionColumns(new[] { projectionColumn });

            // What type do we need at the precise location?
            var memberType = projectionColumn.FieldInfo != null ? projectionColumn.FieldInfo.MemberType : expression.Type;
            // Mapped fields are read as their member type, anything else as the expression's own
            // type.
            CommandBuilder.SetInMemoryProjectionBody(Expression.Call(
                CommandBuilder.InMemoryProjectionRowParameter,
                resultRowGetValueMethod.MakeGenericMethod(memberType),
                Expression.Constant(projectionColumn.ColumnId)
            ));

            return expression2;
        }

        /// <summary>
        /// Each argument becomes one comma-separated SQL item and its in-memory value is collected
        /// in order for the rebuilt constructor call.
        /// </summary>
        protected sealed override Expression VisitNew(NewExpression expression)
        {
            Check.Argument(expression, nameof(expression));

            var newExpressions = new List<Expression>(expression.Arguments.Count);
            CommandBuilder.AppendSeparated(",", expression.Arguments,
                (cb, argument) =>
                {
                    newExpressions.Add(VisitArgumentExpression(argument));
                });

            // Members are passed on when present, as for anonymous types, keeping the
            // member-to-argument association.
            CommandBuilder.SetInMemoryProjectionBody(
                expression.Members == null
                    ? Expression.New(expression.Constructor, newExpressions)
                    : Expression.New(expression.Constructor, newExpressions, expression.Members)
            );

            return expression;
        }

        /// <summary>
        /// Grouping in the outer projection is always rejected.
        /// </summary>
        public sealed override Expression VisitSqlGroupingSelect(SqlGroupingSelectExpression expression)
        {
            throw ExceptionBuilder.NotSupported(LinqErrors.NoGroupingSupported);
        }

        public sealed override Expression VisitSqlEntity(SqlEntityExpression expression)
        {
            Check.Argument(expression, nameof(expression));

            // Columns are created and registered before the base writes the entity's SQL, and
            // their ids stay in entity column order for GetEntity<T>.
            var columns = expression.Columns.Select(column => CreateEntityColumn(column, expression)).ToArray();
            this.mapper.AddProjectionColumns(columns);

            var columnIDs = columns.Select(column => column.ColumnId).ToArray();
            var expression2 = base.VisitSqlEntity(expression);
            CommandBuilder.SetInMemoryProjectionBody(Expression.Call(
                CommandBuilder.InMemoryProjectionRowParameter,
                resultRowGetEntityMethod.MakeGenericMethod(expression.Type),
                Expression.Constant(columnIDs)
            ));
            return expression2;
        }

        protected sealed override Expression VisitUnary(UnaryExpression expression)
        {
            Check.Argument(expression, nameof(expression));

            var expression2 = base.VisitUnary(expression);

            // The operand is not something that we know how to transform meaningfully, so don't bother.
            var projectionBody = CommandBuilder.GetInMemoryProjectionBody();
            // Only Convert and ConvertChecked are reapplied to the operand's body, keeping the
            // value's type in step with the conversion; other unary nodes leave the operand's body
            // as it is.
            if (projectionBody == null || expression.NodeType != ExpressionType.Convert && expression.NodeType != ExpressionType.ConvertChecked)
            {
                return expression2;
            }

            CommandBuilder.SetInMemoryProjectionBody(
                Expression.MakeUnary(expression.NodeType, projectionBody, expression.Type, expression.Method)
            );
            return expression2;
        }
    }
}
