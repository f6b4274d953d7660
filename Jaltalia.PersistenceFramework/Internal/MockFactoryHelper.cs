namespace Jaltalia.PersistenceFramework.Internal
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Xml;
    using Jaltalia.Data.Interfaces;
    using Jaltalia.Internal;
    using Jaltalia.Io;

    /// <summary>Is a helper class to the .NET tool "Mock Factory" (MockFactory.exe).</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class MockFactoryHelper
    {
        /// <summary>
        /// Fragment conformance with no XML declaration, so each metadata table can be written as a
        /// standalone fragment.
        /// </summary>
        private static readonly XmlWriterSettings settings = new XmlWriterSettings {ConformanceLevel = ConformanceLevel.Fragment, Indent = true, NewLineHandling = NewLineHandling.Entitize, NewLineOnAttributes = true, OmitXmlDeclaration = true};

        private Tuple<string, string, string> InfoToTuple(MockInfo info)
        {
            var sb = new StringBuilder();
            using (var writer = XmlWriter.Create(sb, settings)) {
                info.MetaTable.WriteXml(writer);
            }
            return Tuple.Create(sb.ToString(), info.EntityKey, info.Xml);
        }

        /// <summary>Retrieves the data mock for the given entity and keys directly from the database. Returns as tuple of (metadata, setup entity key, setup entity data). Returns an empty string if no entity is configured.</summary>
        /// <exception cref="ArgumentNullException"><paramref name="entityType"/> is <see langword="null"/>.</exception>
        /// <exception cref="InvalidOperationException"><paramref name="entityType"/> is not an aggregate root entity type.</exception>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public IEnumerable<Tuple<string, string, string>> QueryEntityData(Type entityType, params string[] keyParts)
        {
            return this.QueryEntityData(entityType, keyParts, false);
        }

        /// <summary>Retrieves the data mock for the given entity and keys directly from the database. Returns as tuple of (metadata, setup entity key, setup entity data). Returns an empty string if no entity is configured.</summary>
        /// <exception cref="ArgumentNullException"><paramref name="entityType"/> is <see langword="null"/>.</exception>
        /// <exception cref="InvalidOperationException"><paramref name="entityType"/> is not an aggregate root entity type.</exception>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public IEnumerable<Tuple<string, string, string>> QueryEntityData(Type entityType, string[] keyParts, bool isOnlySingleSetupEntityWanted = false)
        {
            if (entityType == null) throw new ArgumentNullException(nameof(entityType));
            Check.TypeIs<IAggregateRoot>(entityType);

            // Initializes the framework with lightweight data access only when no one else did,
            // and resets it in finally. An already configured host is left untouched.
            bool preInitialized = DataCache.IsInitialized;
            if (!preInitialized) FrameworkConfig.Initialize(new Jaltalia.Data.LightweightDataAccess(), new Jaltalia.Locking.ZeroClientLockManager(), TimeSpan.Zero, false);
            ResolveEventHandler assemblyResolver = (sender, args) => AssemblyResolver(entityType, args);
            // The handler is scoped to this call and removed in finally, so it cannot outlive the
            // query.
            AppDomain.CurrentDomain.AssemblyResolve += assemblyResolver;
            try {
                var helper = DataContextHelper.GetHelper(entityType);

                var key = ((IQueryHelper)helper).CreateEntityKey(keyParts);
                IEnumerable<MockInfo> results = new MockQuery(helper.CreateMockQuery(helper.PrimaryKeyFields, key));
                // Runs the query on the MockQuery itself. The Where below stays lazy and filters
                // the results of this single execution.
                DataCache.ExecuteQuery(results as MockQuery);

                if (isOnlySingleSetupEntityWanted && helper.IsSetup) {
                    // Setup entities are matched by their key parts joined with '.'. The filter
                    // only applies when the helper reports a setup entity.
                    string stringKey = key.ToString(".");
                    results = results.Where(mock => mock.EntityKey == stringKey);
                }

                // Materialized before the finally block resets the framework, because lazy
                // enumeration afterwards would run without configuration.
                return results.Select(InfoToTuple).ToList();
            }
            finally {
                AppDomain.CurrentDomain.AssemblyResolve -= assemblyResolver;
                if (!preInitialized) FrameworkConfig.Initialize(null, null, TimeSpan.Zero, false);
            }
        }

        private static Assembly AssemblyResolver(Type entityType, ResolveEventArgs args)
        {
            if (args.Name == null) return null;

            // Find assembly below the parent directory of the entity type's assembly
            var directory = new FileInfo(entityType.Assembly.Location).Directory.Parent;
            var assemblyName = new AssemblyName(args.Name);
            // Searches the whole tree under the parent of the entity assembly's folder. Sorted
            // by time, Files.Last() picks the newest match.
            var finder = new FileFinder {FileMask = assemblyName.Name + ".dll", Options = FileFindOptions.AddDirectory | FileFindOptions.SearchSubdirectories, SearchDirectory = directory.FullName, SortOrder = FileSortOrder.Time};
            if (!finder.Find()) return null;

            // Loads from bytes so the file is not locked. The assembly then has no load context,
            // so repeated resolves can load separate copies.
            return Assembly.Load(File.ReadAllBytes(finder.Files.Last()));
        }
    }
}
