namespace Jaltalia.Data.Interfaces
{
    /// <summary>
    /// Extensions methods for <see cref="DatabaseType"/>.
    /// </summary>
    public static class DatabaseTypeExtensions
    {
        /// <summary>
        /// Determines whether the given database type is a SQL Server database.
        /// </summary>
        /// <param name="databaseType">The database type.</param>
        /// <returns><see langword="true"/> for a SQL Server or local SQL Server database; otherwise <see langword="false"/>.</returns>
        public static bool IsSqlServer(this DatabaseType databaseType) =>
            databaseType == DatabaseType.SqlServer ||
            databaseType == DatabaseType.LocalSqlServer;
    }
}
