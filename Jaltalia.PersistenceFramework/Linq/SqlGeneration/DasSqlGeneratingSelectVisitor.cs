/*
 * Writes the SQL for select projections below the outermost level and flattens object initializers
 * into one named column per bound member. The outer select visitor derives from it and overrides
 * GenerateBindings so that it also builds the in-memory reader.
 */
using System.Linq;
using System.Linq.Expressions;
using Remotion.Linq.SqlBackend.SqlGeneration;
using Remotion.Linq.SqlBackend.SqlStatementModel;

namespace Jaltalia.PersistenceFramework.Linq.SqlGeneration
{
    internal class DasSqlGeneratingSelectVisitor : SqlGeneratingSelectExpressionVisitor
    {
        /// <summary>
        /// Hides the base GenerateSql so the stage creates this visitor instead of the base one.
        /// </summary>
        public static new void GenerateSql(Expression expression, ISqlCommandBuilder commandBuilder,
            ISqlGenerationStage stage)
        {
            EnsureNoCollectionExpression(expression);
            new DasSqlGeneratingSelectVisitor(commandBuilder, stage).Visit(expression);
        }

        internal DasSqlGeneratingSelectVisitor(ISqlCommandBuilder commandBuilder, ISqlGenerationStage stage)
            : base(commandBuilder, stage)
        { }

        internal virtual void GenerateBindings(MemberInitExpression expression, string name)
        {
            CommandBuilder.AppendSeparated(",", expression.Bindings.Cast<MemberAssignment>(),
                (cb, binding) =>
                {
                    Visit(new NamedExpression($"{name}{binding.Member.Name}", binding.Expression));
                });
        }

        public override Expression VisitNamed(NamedExpression expression)
        {
            if (expression.Expression is MemberInitExpression memberInitExpression)
            {
                // Initializers that pass constructor arguments are rejected, because only member
                // bindings are turned into columns.
                if (memberInitExpression.NewExpression.Arguments.Count > 0)
                    throw ExceptionBuilder.InvalidOperation(LinqErrors.MemberInitTooComplex, expression);

                // A blank or whitespace name adds no prefix; otherwise the name plus "_" is
                // prefixed, e.g. "c" and member Id give column "c_Id".
                GenerateBindings(memberInitExpression, (StringExtensions.IsNullOrWhiteSpace(expression.Name) ? string.Empty : expression.Name + "_"));
                return expression;
            }

            return base.VisitNamed(expression);
        }

        protected sealed override Expression VisitMemberInit(MemberInitExpression expression)
        {
            if (expression.NewExpression.Arguments.Count > 0)
                throw ExceptionBuilder.InvalidOperation(LinqErrors.MemberInitTooComplex, expression);
            // An unnamed initializer gives its columns the bare member names.
            GenerateBindings(expression, string.Empty);
            return expression;
        }
    }
}
