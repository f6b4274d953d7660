/*
 * Holds the settings a LINQ query is translated and executed with: data context, metadata helper,
 * calling method, intention, string length limit, cancellation and timeout. Every value is fixed
 * at construction, except the SQL comment that identifies the caller, which is built on its first
 * read.
 */
using System;
using Jaltalia.Data.Interfaces;
using Jaltalia.Diagnostics;
using Jaltalia.PersistenceFramework.Internal;
using System.Reflection;
using System.Threading;

namespace Jaltalia.PersistenceFramework.Linq
{
    internal sealed class LinqQueryContext
    {
        private static readonly string callerFormat = "/*# {0}.#{1} */" + Environment.NewLine;
        private string? comment;

        internal LinqQueryContext(DataContextBase dataContext, IDataContextHelper helper, MethodBase caller, LinqQueryIntention intention, int? maxStringLength, CancellationToken cancellationToken, TimeSpan? timeout)
        {
            // Stores what EnsureMetadataLoaded returns rather than the argument itself, and
            // DatabaseType later reads that object's TableCache.
            Helper = helper.EnsureMetadataLoaded();
            DataContext = dataContext;
            Caller = caller;
            Intention = intention;
            MaxStringLength = maxStringLength;
            this.CancellationToken = cancellationToken;
            this.Timeout = timeout;
        }

        internal MethodBase Caller { get; }
        internal string Comment
        {
            get
            {
                return LazyInitializer.EnsureInitialized(
                    ref this.comment
                    , () => callerFormat.FormatWith(Caller.DeclaringType.GetQualifiedTypeName(), Caller.Name));
            }
        }
        internal DataContextBase DataContext { get; }
        internal DatabaseType DatabaseType => Helper.TableCache.DatabaseInfo.DatabaseType;
        internal IDataContextHelper Helper { get; }
        internal LinqQueryIntention Intention { get; }
        internal int? MaxStringLength { get; }
        internal CancellationToken CancellationToken { get; }
        internal TimeSpan? Timeout { get; }
    }
}
