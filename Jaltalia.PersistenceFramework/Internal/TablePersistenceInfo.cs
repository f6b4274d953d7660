/*
 * Resolves and caches a table's database details for TData. The constructor resolves them through
 * DataCache and registers with PersistenceInfo<TData>. The non-generic base keeps every instance
 * in a static concurrent set, so Cleanup can drop the cached details of all of them at once. The
 * DatabaseInfo getter then resolves again on next access.
 */
using System.Diagnostics;

using Jaltalia.Collections.Concurrent;
using Jaltalia.Data.Interfaces;

namespace Jaltalia.PersistenceFramework.Internal
{
    [DebuggerDisplay("Table = {Identifier}")]
    internal sealed class TablePersistenceInfo<TData> : TablePersistenceInfo
        where TData : class, new()
    {
        private DatabaseDetails databaseInfo;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal TableIdentifier Identifier { get; private set; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal DatabaseDetails DatabaseInfo
        {
            get
            {
                // After Cleanup the details are null, so they are reloaded using the current
                // Identifier.
                if (databaseInfo == null)
                    Initialize(Identifier);

                return databaseInfo;
            }
        }

        internal TablePersistenceInfo(TableIdentifier identifier)
        {
            Initialize(identifier);

            PersistenceInfo<TData>.Add(this);
        }

        private void Initialize(TableIdentifier identifier)
        {
            databaseInfo = DataCache.GetDatabaseInfo(identifier.DatabaseName);

            // If DataCache returns a database under another name, the identifier is rebuilt with
            // that name and keeps its schema and table.
            if (databaseInfo.Name == identifier.DatabaseName)
            {
                Identifier = identifier;
            }
            else
            {
                Identifier = new TableIdentifier(databaseInfo.Name, identifier.SchemaName, identifier.TableName);
            }
        }

        protected override void CleanupCore()
        {
            // Only the cached details are cleared; Identifier is kept for the next lazy reload.
            databaseInfo = null;
        }

        public sealed override string ToString()
        {
            return Identifier.ToString();
        }
    }

    internal abstract class TablePersistenceInfo
    {
        private static readonly ConcurrentHashSet<TablePersistenceInfo> allInstances = new ConcurrentHashSet<TablePersistenceInfo>();

        protected abstract void CleanupCore();

        internal TablePersistenceInfo()
        {
            allInstances.TryAdd(this);
        }

        internal static void Cleanup()
        {
            foreach (TablePersistenceInfo info in allInstances)
            {
                info.CleanupCore();
            }
        }
    }
}
