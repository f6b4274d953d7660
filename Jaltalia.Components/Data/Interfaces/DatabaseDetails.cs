using System.ComponentModel;
using System.Runtime.Serialization;
using System.Text;

namespace Jaltalia.Data.Interfaces
{
    /// <summary>
    /// Encapsulates custom database information.
    /// </summary>
    [DataContract(Namespace = DataAccessContract.Namespace)]
    public sealed class DatabaseDetails
    {
        /// <summary>
        /// Gets the given name of the database.
        /// The given name is used in the client API.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; private set; } = default!;

        /// <summary>
        /// Gets a value indicating whether the database is case sensitive.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool IsCaseSensitive { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the database is read only.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool IsReadOnly { get; private set; }

        /// <summary>
        /// Gets a value indicating the type of the database.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DataMember(EmitDefaultValue = false)]
        public DatabaseType DatabaseType { get; private set; }

        /// <summary>
        /// Gets the physical server name.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DataMember(EmitDefaultValue = false)]
        public string PhysicalServerName { get; private set; } = default!;

        /// <summary>
        /// Gets the physical database name.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DataMember(EmitDefaultValue = false)]
        public string PhysicalDatabaseName { get; private set; } = default!;

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseDetails"/> class.
        /// </summary>
        /// <param name="name">The given name of the database.</param>
        /// <param name="isCaseSensitive">Indicates if the database is case sensitive.</param>
        /// <param name="isReadOnly">Indicates if the database is read only.</param>
        /// <param name="databaseType">The database type.</param>
        /// <param name="physicalServerName">The physical server name.</param>
        /// <param name="physicalDatabaseName">The physical database name.</param>
        public DatabaseDetails(string name, bool isCaseSensitive, bool isReadOnly, DatabaseType databaseType,
            string physicalServerName, string physicalDatabaseName)
        {
            // The values are stored as given, with no null checks.
            Name = name;
            IsCaseSensitive = isCaseSensitive;
            IsReadOnly = isReadOnly;
            DatabaseType = databaseType;
            PhysicalServerName = physicalServerName;
            PhysicalDatabaseName = physicalDatabaseName;
        }

        /// <summary>
        /// Returns a string that represents the current <see cref="DatabaseDetails"/> object.
        /// </summary>
        /// <returns>A string that represents the current <see cref="DatabaseDetails"/> object.</returns>
        public override string ToString() => new StringBuilder(Name, 255)
            .Append(" - IsCaseSensitive = ").Append(IsCaseSensitive)
            .Append(" - IsReadOnly = ").Append(IsReadOnly)
            .Append(" - DatabaseType = ").Append(DatabaseType)
            .Append(" - PhysicalServerName = ").Append(PhysicalServerName)
            .Append(" - PhysicalDatabaseName = ").Append(PhysicalDatabaseName).ToString();
    }
}
