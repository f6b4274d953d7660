namespace Jaltalia.Data.Server
{
    /// <summary>
    /// Represents a <see cref="JaltaliaSqlServerBase"/> for access to a Jaltalia SQL Server database.
    /// </summary>
    public sealed class JaltaliaSqlServer : JaltaliaSqlServerBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="JaltaliaSqlServer"/> class.
        /// </summary>
        public JaltaliaSqlServer() : base()
        {
        }
    }
}
