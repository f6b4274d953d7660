/*
 * Reply carrying a user name, an API URL and an encrypted password. The password is exposed only
 * by decrypting it with AesEncryption into a SecureString the caller supplies.
 */
using Jaltalia.Security.Cryptography;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Security;

namespace Jaltalia.Messaging.Security
{
    [DataContract(Namespace = "http://services.example/Messaging/Security")]
    public sealed class GetCamundaCredentialsReply
    {
        private const string EncryptionKey = "{00000000-0000-0000-0000-000000000000}";

        [DataMember(IsRequired = true)]
        public string UserName { get; private set; }

        /// <summary>
        /// Holds ciphertext as received; only deserialization assigns it.
        /// </summary>
        [DataMember(Name = "Password", IsRequired = true)]
        [SuppressMessage("Style", "IDE0044:Add readonly modifier")]
        private string password;

        [DataMember(IsRequired = true)]
        public System.Uri ApiUrl { get; private set; }
        /// <summary>
        /// The plain text goes into the caller's SecureString rather than being returned as a
        /// string.
        /// </summary>
        public void GetPassword(SecureString securePassword) => AesEncryption.Decrypt(password, EncryptionKey, securePassword);
    }
}
