using System.Security.Cryptography;
using Jaltalia.Security.Cryptography.Internal;

namespace Jaltalia.Security.Cryptography
{
    /// <summary>
    /// Represents SHA-256 hashing operation.
    /// </summary>
    public sealed class Sha256Hash : HashBase<SHA256>
    {
        /// <summary>
        /// Only code inside this class can create instances, unlike Md5Hash.
        /// </summary>
        private Sha256Hash() { }
    }
}
