namespace Jaltalia.Data.Server
{
    /// <summary>
    /// Represents a <see cref="SqlServerBase"/> for Jaltalia databases, which use SQL Server's own
    /// sequences only: there is no legacy sequence schema, so no schema name matches it and its
    /// schema list is empty.
    /// </summary>
    public abstract class JaltaliaSqlServerBase : SqlServerBase
    {
        private const string GetSequenceSchemaNamesSql = "select name from sys.schemas where 1 = 0";

        /// <summary>
        /// Initializes a new instance of the <see cref="JaltaliaSqlServerBase"/> class.
        /// </summary>
        protected JaltaliaSqlServerBase()
            : base(null, JaltaliaSqlServerBase.GetSequenceSchemaNamesSql, null, null)
        {
        }
    }
}
