using System.Data.SqlClient;

using Jaltalia.Data.Interfaces;

namespace Jaltalia.Data.Server
{
    /// <summary>
    /// Represents a <see cref="FiliusSqlServerBase"/> for executing Filius functions.
    /// </summary>
    public sealed class FiliusSqlServer : FiliusSqlServerBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FiliusSqlServer"/> class.
        /// </summary>
        public FiliusSqlServer() : base()
        {
        }
    }
}
