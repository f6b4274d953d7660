using System.Security.Cryptography;
using Jaltalia.Security.Cryptography.Internal;

namespace Jaltalia.Security.Cryptography
{
    /// <summary>
    /// Represents SHA-1 hashing operation.
    /// </summary>
    public sealed class Sha1Hash : HashBase<SHA1>
    {
        /// <summary>
        /// Only code inside this class can create instances, unlike Md5Hash.
        /// </summary>
        private Sha1Hash() { }
    }
}
