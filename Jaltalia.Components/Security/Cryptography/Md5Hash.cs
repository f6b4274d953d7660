using System.Security.Cryptography;
using Jaltalia.Security.Cryptography.Internal;

namespace Jaltalia.Security.Cryptography
{
    /// <summary>
    /// Represents MD5 hashing operation.
    /// </summary>
    public sealed class Md5Hash : HashBase<MD5>
    {
        /// <summary>
        /// Initializes a new instance of <see cref="Md5Hash"/> class.
        /// </summary>
        public Md5Hash()
        {
        }
    }
}
