using System.Runtime.Serialization;

using Jaltalia.Security.Cryptography;

namespace Jaltalia.Data.Interfaces
{
    /// <summary>
    /// Encapsulates the logon information which is passed into <see cref="IJaltaliaServerManager.IsLogonValid"/>.
    /// </summary>
    [DataContract(Namespace = DataAccessContract.Namespace)]
    public sealed class IsLogonValidRequest
    {
        /// <summary>
        /// The password encryption key.
        /// </summary>
        private const string EncryptionKey = "{ENCRYPTION-KEY-PLACEHOLDER}";

        /// <summary>
        /// The encrypted password.
        /// </summary>
        [DataMember]
        private string password = string.Empty;

        /// <summary>
        /// Gets or sets the user identifier.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string UserIdentifier { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the application name.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string ApplicationName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the domain.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Domain { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the user name.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string UserName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the password. The backend field is encrypted.
        /// </summary>
        public string Password
        {
            get
            {
                // Only the encrypted text is a data member, so the password travels encrypted and
                // is decrypted on each read.
                return AesEncryption.Decrypt(password, EncryptionKey);
            }

            set
            {
                // The value is encrypted with the constant key on every assignment; the plain text
                // is never stored in the object.
                this.password = AesEncryption.Encrypt(value, EncryptionKey);
            }
        }

        /// <summary>
        /// Returns the user identifier.
        /// </summary>
        /// <returns>The user identifier.</returns>
        public override string ToString() => UserIdentifier;
    }
}
