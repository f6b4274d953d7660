/*
 * Configures one Cdc provider: an optional connection string, user id and password, with the
 * element's own name read as the provider's type name. The password is stored encrypted through
 * the static Encrypt and Decrypt helpers of the application element, so it shares that registry
 * key and its pass-through behaviour when no key exists or decryption fails. ProviderType resolves
 * the type name lazily and caches the result in an instance field.
 */
namespace Jaltalia.Configuration.DataAccessServer
{
    using System;
    using System.Configuration;
    using System.Threading;

    public sealed class CdcProviderConfigurationElement : JaltaliaConfigurationElementBase
    {
        private const string sConnectionString = "connectionString";

        private const string sDbUserId = "dbUserId";

        private const string sDbPassword = "dbPassword";

        /// <summary>
        /// Resolved provider type, filled on first access of ProviderType.
        /// </summary>
        private Type providerType;

        [ConfigurationProperty(sConnectionString, IsRequired = false)]
        public string ConnectionString
        {
            get { return (string)this[sConnectionString]; }
            set { this[sConnectionString] = value; }
        }

        [ConfigurationProperty(sDbUserId, IsRequired = false)]
        public string DbUserId
        {
            get { return (string)this[sDbUserId]; }
            set { this[sDbUserId] = value; }
        }

        [ConfigurationProperty(sDbPassword, IsRequired = false)]
        public string DbPassword
        {
            get { return ApplicationConfigurationElement.Decrypt(EncryptedDbPassword, DbUserId); }
            set { EncryptedDbPassword = ApplicationConfigurationElement.Encrypt(value); }
        }

        public string EncryptedDbPassword
        {
            get { return (string)this[sDbPassword]; }
            set { this[sDbPassword] = value; }
        }

        public Type ProviderType
        {
            get
            {
                if (providerType == null)
                {
                    // Type.GetType with throwOnError set raises when Name cannot be resolved;
                    // CompareExchange keeps the first type published when threads race.
                    Interlocked.CompareExchange(ref providerType, Type.GetType(Name, true), null);
                }

                return providerType;
            }
        }
    }
}
