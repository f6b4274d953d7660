using System;

namespace Jaltalia.PersistenceFramework.Validation
{
    /// <summary>
    /// Specifies options for validation of DDL scripts against various database-specific rules.
    /// </summary>
    [Flags]
    public enum SqlScriptValidationDatabaseOptions
    {
        /// <summary>
        /// No extra checks.
        /// </summary>
        None = 0,

        /// <summary>
        /// Ensures that DML statements are followed by a <c>COMMIT</c> statement.
        /// </summary>
        EnsureCommitForDmlStatements = 1 << 0,

        /// <summary>
        /// Ensures that tenant field (typically <c>MANDT</c>) exists for all tables.
        /// </summary>
        EnsureTenantFieldForNewTables = 1 << 1,

        /// <summary>
        /// Ensures that all statements have explicit collation specified for character columns.
        /// </summary>
        EnforceExplicitCollation = 1 << 2,

        /// <summary>
        /// Skips the check for the length of VARCHAR columns.
        /// </summary>
        SkipVarcharCheck = 1 << 3,
    }
}
