/*
 * Answers per-application and per-database questions about the configured databases by scanning
 * every loaded server configuration section, and keeps each answer in a static cache keyed by
 * application or database name. An application name is first widened to the application plus its
 * groups, then matched against the applications listed under each database. Cleanup empties all
 * caches and the lock-database set, so the next call rebuilds from configuration.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using Jaltalia.Collections.Concurrent;
using Jaltalia.Data.Interfaces;

namespace Jaltalia.Configuration.DataAccessServer
{
	public sealed class DatabaseConfigurationElementCollection : JaltaliaConfigurationElementCollection<DatabaseConfigurationElement>
	{
		public static ICollection<string> AllLockDatabases
		{
			// Built on first access from every database that names a lock database; the set drops
			// duplicates, and Cleanup setting the field to null makes the next access rebuild it.
			get { return LazyInitializer.EnsureInitialized(ref allLockDatabases, () => new HashSet<string>(JaltaliaConfigurationSectionBase<JaltaliaServerConfigurationSection>.AllSettings.SelectMany(settings => settings.Databases, (settings, database) => new { settings, database }).Where(a => !a.database.DbLockDatabaseName.IsNullOrEmpty()).Select(a => a.database.DbLockDatabaseName))); }
		}

		public static void Cleanup()
		{
			databases.Clear();
			lockDatabases.Clear();
			database2LockDatabase.Clear();
			allLockDatabases = null;
		}

		public static IList<DatabaseDetails> GetDatabases(string applicationName)
		{
			return databases.GetValue(applicationName, GetDatabasesCore);
		}

		private static List<DatabaseDetails> GetDatabasesCore(string applicationName)
		{
			var applicationAndGroups = ApplicationGroupConfigurationElementCollection.GetApplicationAndGroupNames(applicationName);
			// A database reached through several matching applications is emitted once, and the
			// list is sorted by database name.
			return JaltaliaConfigurationSectionBase<JaltaliaServerConfigurationSection>.AllSettings.SelectMany(settings => settings.Databases.Cast<DatabaseConfigurationElement>(), (settings, database) => new { settings, database })
				.SelectMany(a => a.database.Applications.Cast<ApplicationConfigurationElement>(), (a, application) => new { a.settings, a.database, application })
				.Where(a => applicationAndGroups.Contains(a.application.Name))
				.Select(a => a.database)
				.Distinct()
				.OrderBy(database => database.Name)
				.Select(database => CreateDatabaseDetails(database, database.Applications.Where(app => applicationAndGroups.Contains(app.Name)))).ToList();
		}

		private static DatabaseDetails CreateDatabaseDetails(DatabaseConfigurationElement database, IEnumerable<ApplicationConfigurationElement> applications)
		{
			// A value without '=' is not parsed as a connection string, and the empty builder then
			// gives an empty DataSource and InitialCatalog.
			var csb = database.ConnectionString.Contains('=') ? new SqlConnectionStringBuilder(database.ConnectionString) : new SqlConnectionStringBuilder();

			// ReadOnly is true only when every matching application is read-only. That set is
			// never empty, since a database is only kept when one of its applications matched. The
			// last argument falls back to the data source when no catalog is set, so "Data
			// Source=srv" gives srv for both.
			return new DatabaseDetails(
				database.Name,
				database.CaseSensitive,
				applications.All(application => application.ReadOnly),
				DatabaseTypeAttribute.Get(database.ServerObjectType),
				csb.DataSource,
				csb.InitialCatalog.IsNullOrEmpty() ? csb.DataSource : csb.InitialCatalog);
		}

		public static ICollection<string> GetLockDatabaseNames(string applicationName)
		{
			return lockDatabases.GetValue(applicationName, GetLockDatabaseNamesCore);
		}

		private static HashSet<string> GetLockDatabaseNamesCore(string applicationName)
		{
			var applicationAndGroups = ApplicationGroupConfigurationElementCollection.GetApplicationAndGroupNames(applicationName);
			// Only writable applications count, so a database used solely by read-only
			// applications adds no lock database.
			return new HashSet<string>(JaltaliaConfigurationSectionBase<JaltaliaServerConfigurationSection>.AllSettings.SelectMany(settings => settings.Databases.Cast<DatabaseConfigurationElement>(), (settings, database) => new { settings, database })
				.SelectMany(a => a.database.Applications.Cast<ApplicationConfigurationElement>(), (a, application) => new { a.settings, a.database, application })
				.Where(a => applicationAndGroups.Contains(a.application.Name) && !a.application.ReadOnly && !a.database.DbLockDatabaseName.IsNullOrEmpty())
				.Select(a => a.database.DbLockDatabaseName));
		}

		public static string GetLockDatabaseName(string databaseName)
		{
			// Returns the lock database of the first database whose name equals this one exactly
			// (case-sensitive) across all sections, or null when none matches.
			return database2LockDatabase.GetValue(databaseName, dbName =>
				JaltaliaConfigurationSectionBase<JaltaliaServerConfigurationSection>.AllSettings.SelectMany(setting => setting.Databases, (setting, dbConfig) => new { setting, dbConfig })
					.Where(a => a.dbConfig.Name == dbName)
					.Select(a => a.dbConfig.DbLockDatabaseName)
					.FirstOrDefault());
		}

		private static ICollection<string> allLockDatabases;
		private static readonly CacheDictionary<string, IList<DatabaseDetails>> databases = new CacheDictionary<string, IList<DatabaseDetails>>();
		private static readonly CacheDictionary<string, ICollection<string>> lockDatabases = new CacheDictionary<string, ICollection<string>>();
		private static readonly CacheDictionary<string, string> database2LockDatabase = new CacheDictionary<string, string>();
	}
}
