/*
 * Maps an application's configuration attributes onto typed properties and keeps the database
 * password encrypted in the stored attribute. Password reads go through Decrypt and writes through
 * Encrypt. These static helpers use one key, read from the registry on first use and cached in a
 * static field for every instance and for any other element that calls them. With an empty key,
 * values pass through unchanged. A value that fails to decrypt with a format or cryptographic
 * error is returned as stored, after a warning is logged.
 */
namespace Jaltalia.Configuration.DataAccessServer
{
    using System.ComponentModel;
    using System.Configuration;

    public sealed class ApplicationConfigurationElement : JaltaliaConfigurationElementBase
    {
        private const string sDbUserId = "dbUserId";

        private const string sDbPassword = "dbPassword";

        private const string sExtendedMetadata = "extendedMetadata";

        private const string sReadOnly = "readOnly";

        private const string sMaxPoolSize = "maxPoolSize";

        private const string sIsSerialized = "isSerialized";

        private const string RegistryKeyName = @"Software\JALTALIA\DataAccess";

        private const string RegistryValueName = "EncryptionKey";

        [ConfigurationProperty(sDbUserId, IsRequired = false)]
        public string DbUserId
        {
            get { return (string)this[sDbUserId]; }
            set { this[sDbUserId] = value; }
        }

        [ConfigurationProperty(sDbPassword, IsRequired = false)]
        public string DbPassword
        {
            // DbUserId is passed only as the context for the warning logged on a failed decrypt;
            // it plays no part in the key.
            get { return Decrypt(EncryptedDbPassword, DbUserId); }
            set { EncryptedDbPassword = Encrypt(value); }
        }

        /// <summary>
        /// Raw attribute text, which is ciphertext when a key was present at the time the password
        /// was set, and plain text otherwise.
        /// </summary>
        public string EncryptedDbPassword
        {
            get { return (string)this[sDbPassword]; }
            set { this[sDbPassword] = value; }
        }

        public bool HasDbPassword
        {
            // Checks the raw attribute, so it needs neither a decrypt nor a registry read.
            get { return !string.IsNullOrEmpty((string)this[sDbPassword]); }
        }

        [ConfigurationProperty(sExtendedMetadata, DefaultValue = false)]
        public bool ExtendedMetadata
        {
            get { return (bool)this[sExtendedMetadata]; }
            set { this[sExtendedMetadata] = value; }
        }

        [ConfigurationProperty(sReadOnly)]
        public bool ReadOnly
        {
            get { return (bool)this[sReadOnly]; }
            set { this[sReadOnly] = value; }
        }

        [ConfigurationProperty(sMaxPoolSize, DefaultValue = 10)]
        public int MaxPoolSize
        {
            get { return (int)this[sMaxPoolSize]; }
            set { this[sMaxPoolSize] = value; }
        }

        [ConfigurationProperty(sIsSerialized)]
        public bool IsSerialized
        {
            get { return (bool)this[sIsSerialized]; }
            set { this[sIsSerialized] = value; }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static string Encrypt(string value)
        {
            string encryption = EncryptionKey;
            // With no key configured, the plain value is returned, so a password set this way is
            // stored unencrypted.
            if (!EncryptionKey.IsNullOrEmpty())
            {
                return Jaltalia.Security.Cryptography.AesEncryption.Encrypt(value, encryption);
            }
            else
            {
                return value;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static byte[] Encrypt(byte[] value)
        {
            string encryption = EncryptionKey;
            if (!EncryptionKey.IsNullOrEmpty())
            {
                return Jaltalia.Security.Cryptography.AesEncryption.Encrypt(value, encryption);
            }
            else
            {
                return value;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static string Decrypt(string value, string context = null)
        {
            // A null or empty value, or a missing key, short-circuits before any decryption is
            // tried.
            if (EncryptionKey.IsNullOrEmpty() || value.IsNullOrEmpty())
            {
                return value;
            }

            try
            {
                string encryptionKey = EncryptionKey;
                return Jaltalia.Security.Cryptography.AesEncryption.Decrypt(value, encryptionKey);
            }
            catch (System.Exception e) when (e is System.FormatException || e is System.Security.Cryptography.CryptographicException)
            {
                logger.WarnFormat(e, "Fehler bei Decrypt für {0}", context);
                return value;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static byte[] Decrypt(byte[] value)
        {
            if (EncryptionKey.IsNullOrEmpty() || value.IsNullOrEmpty())
            {
                return value;
            }

            try
            {
                string encryptionKey = EncryptionKey;
                return Jaltalia.Security.Cryptography.AesEncryption.Decrypt(value, encryptionKey);
            }
            catch (System.Exception e) when (e is System.FormatException || e is System.Security.Cryptography.CryptographicException)
            {
                logger.Warn("Fehler bei Decrypt", e);
                return value;
            }
        }

        private static readonly Jaltalia.Diagnostics.JaltaliaLog logger = new Jaltalia.Diagnostics.JaltaliaLog(typeof(ApplicationConfigurationElement));

        /// <summary>
        /// Null means the registry has not been read yet; an empty string means it was read and no
        /// key was found, so the registry is never queried again.
        /// </summary>
        private static string encryptionKey = null;

        private static string EncryptionKey
        {
            get
            {
                if (encryptionKey == null)
                {
                    // A missing value becomes an empty string so the cache turns non-null and the
                    // lookup is not repeated.
                    string newEncryptionKey = RegistryAbstraction.CurrentUser.GetValue<string>(RegistryKeyName, RegistryValueName) ?? string.Empty;
                    // Racing threads may each read the registry, but only the first one to publish
                    // wins, so every caller sees the same key.
                    System.Threading.Interlocked.CompareExchange(ref encryptionKey, newEncryptionKey, null);
                }

                return encryptionKey;
            }
        }
    }
}
