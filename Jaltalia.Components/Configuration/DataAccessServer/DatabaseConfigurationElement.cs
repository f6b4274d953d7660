/*
 * Describes one database entry: a required server object type name, connection string and
 * case-sensitivity flag; an optional initialization command, lock database name, pseudo-delete
 * column name and command timeout; and the applications that use it. ServerObjectType resolves the
 * stored type name on first read and caches it in an instance field, and setting it updates both
 * that cache and the stored name so the two stay in step.
 */
namespace Jaltalia.Configuration.DataAccessServer
{
    using System;
    using System.Configuration;

    using Jaltalia.Reflection;

    public sealed class DatabaseConfigurationElement : JaltaliaConfigurationElementBase
    {
        private const string sApplications = "applications";

        private const string sServerObjectName = "serverObjectName";

        private const string sConnectionString = "connectionString";

        private const string sCaseSensitive = "caseSensitive";

        private const string sInitializationCommand = "initializationCommand";

        private const string sDbLockDatabaseName = "dbLockDatabaseName";

        private const string sPseudoDeleteColumnName = "pseudoDeleteColumnName";

        private const string sCommandTimeout = "commandTimeout";

        /// <summary>
        /// Set only through ServerObjectType; assigning ServerObjectName directly after the first
        /// read leaves this cached type unchanged.
        /// </summary>
        private Type serverObjectType;

        [ConfigurationProperty(sApplications)]
        public ApplicationConfigurationElementCollection Applications => (ApplicationConfigurationElementCollection)this[sApplications];

        [ConfigurationProperty(sServerObjectName, IsRequired = true)]
        public string ServerObjectName
        {
            get { return (string)this[sServerObjectName]; }
            set { this[sServerObjectName] = value; }
        }

        [ConfigurationProperty(sConnectionString, IsRequired = true)]
        public string ConnectionString
        {
            get { return (string)this[sConnectionString]; }
            set { this[sConnectionString] = value; }
        }

        [ConfigurationProperty(sInitializationCommand, IsRequired = false)]
        public string InitializationCommand
        {
            get { return (string)this[sInitializationCommand]; }
            set { this[sInitializationCommand] = value; }
        }

        [ConfigurationProperty(sDbLockDatabaseName, IsRequired = false)]
        public string DbLockDatabaseName
        {
            get { return (string)this[sDbLockDatabaseName]; }
            set { this[sDbLockDatabaseName] = value; }
        }

        /// <summary>
        /// Required, so loading the section fails if the attribute is missing, even though the
        /// value is a plain flag.
        /// </summary>
        [ConfigurationProperty(sCaseSensitive, IsRequired = true)]
        public bool CaseSensitive
        {
            get { return (bool)this[sCaseSensitive]; }
            set { this[sCaseSensitive] = value; }
        }

        public Type ServerObjectType
        {
            get
            {
                if (serverObjectType == null)
                {
                    // A name that cannot be resolved throws instead of yielding null; unlike the
                    // Cdc provider element, there is no interlocked publish here.
                    serverObjectType = Type.GetType(ServerObjectName, true);
                }

                return serverObjectType;
            }

            set
            {
                serverObjectType = value;
                // Null clears both the cache and the name; otherwise the stored name is
                // GetAssemblyQualifiedNameLight's form of the type, which Type.GetType parses when
                // the element is loaded again.
                ServerObjectName = value == null ? null : value.GetAssemblyQualifiedNameLight();
            }
        }

        [ConfigurationProperty(sPseudoDeleteColumnName, IsRequired = false)]
        public string PseudoDeleteColumnName
        {
            get { return (string)this[sPseudoDeleteColumnName]; }
            set { this[sPseudoDeleteColumnName] = value; }
        }

        [ConfigurationProperty(sCommandTimeout, IsRequired = false)]
        public int? CommandTimeout
        {
            get { return (int?)this[sCommandTimeout]; }
            set { this[sCommandTimeout] = value; }
        }
    }
}
