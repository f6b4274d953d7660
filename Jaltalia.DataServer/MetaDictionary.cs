/*
 * Process-wide cache that maps each database name to its metadata object, created on first request
 * and then reused.
 */
using Jaltalia.Collections.Concurrent;

namespace Jaltalia.Data.Server
{
	internal static class MetaDictionary
	{
		private static readonly ICacheDictionary<string, MetaDatabase> databases = new CacheDictionary<string, MetaDatabase>();

		#region Internals Only
		internal static MetaDatabase GetMetaDatabase(string databaseName) => databases.GetValue(databaseName, name => new MetaDatabase(name));
		#endregion
	}
}
