/*
 * Supplies debugger views for a LINQ queryable. QueryableDebugView exposes the expression and
 * element type, plus a QueryInformation object. QueryInformation parses the expression and
 * generates the SQL command only when one of its members is read, and it keeps the results in
 * fields. Any exception from that work is stored as text instead of being thrown, so inspecting
 * the query in a debugger cannot fail.
 */
namespace Jaltalia.PersistenceFramework.Diagnostics
{
    using Jaltalia.Diagnostics;
    using Remotion.Linq.SqlBackend.SqlGeneration;
    using Remotion.Linq;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq.Expressions;
    using System.Linq;
    using Jaltalia.PersistenceFramework.Linq;
    using Jaltalia.PersistenceFramework.Linq.QueryExecution;

    internal sealed class QueryableDebugView<TResult>
    {
        private readonly Queryable<TResult> queryable;

        public QueryableDebugView(Queryable<TResult> queryable)
        {
            this.queryable = queryable;
            // Creating QueryInformation is cheap; no parsing happens until one of its properties
            // is read.
            this.Information = new QueryInformation<TResult>(queryable);
        }

        public Expression Expression => ((IQueryable)this.queryable).Expression;

        public Type ElementType => ((IQueryable)queryable).ElementType;

        public QueryInformation<TResult> Information { get; }
    }

    /// <summary>
    /// The display text warns that expanding this node runs query parsing and SQL generation.
    /// </summary>
    [DebuggerDisplay("This will evaluate the Query")]
    internal sealed class QueryInformation<TResult>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Queryable<TResult> queryable;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SqlCommandData commandData;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private QueryModel queryModel;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string exception;

        internal QueryInformation(Queryable<TResult> queryable)
        {
            this.queryable = queryable;
        }

        private void GenerateCommand()
        {
            // A non-null model marks the work as done. If Parse throws, the model stays null, so
            // every later access tries again. A failure after parsing keeps both the model and the
            // recorded message.
            if (this.queryModel != null)
                return;

            try
            {
                var assistant = new QueryExecutor(((ILinqQueryContextProvider)queryable).QueryContext);
                this.queryModel = assistant.Parse(((IQueryable)queryable).Expression);
                this.commandData = assistant.GenerateSqlCommand(this.queryModel);
            }
            catch (Exception ex)
            {
                // The message starts with the short type name, followed by the full exception
                // text.
                this.exception = $"{ex.GetType().GetShortTypeName()}: {ex}";
            }
        }

        internal string Command
        {
            get
            {
                this.GenerateCommand();
                // When generation failed, the error text is shown in place of the command.
                return this.exception ?? this.commandData.CommandText;
            }
        }

        internal QueryModel Model
        {
            get
            {
                this.GenerateCommand();
                return this.queryModel;
            }
        }

        internal Expression Projection
        {
            get
            {
                this.GenerateCommand();

                // Without this check, commandData would be unset after a failure. Null is returned
                // in that case.
                return this.exception == null ? this.commandData.GetInMemoryProjection<TResult>() : null;
            }
        }

        internal IEnumerable<string> Parameters
        {
            get
            {
                this.GenerateCommand();

                // Each parameter becomes "name = value". The list is materialised so the debugger
                // shows a fixed snapshot.
                return this.exception == null ? this.commandData.Parameters
                                                   .Select(param => param.Name + " = " + param.Value)
                                                   .ToList() 
                                              : Enumerable.Empty<string>();
            }
        }
    }
}
