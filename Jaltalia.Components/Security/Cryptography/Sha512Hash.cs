using System.Security.Cryptography;
using Jaltalia.Security.Cryptography.Internal;

namespace Jaltalia.Security.Cryptography
{
    /// <summary>
    /// Represents SHA-512 hashing operation.
    /// </summary>
    public sealed class Sha512Hash : HashBase<SHA512>
    {
        /// <summary>
        /// Only code inside this class can create instances, unlike Md5Hash.
        /// </summary>
        private Sha512Hash() { }
    }
}
