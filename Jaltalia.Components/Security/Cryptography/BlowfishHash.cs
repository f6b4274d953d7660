using System;
using System.ComponentModel;
using System.Text;
using Jaltalia.Security.Cryptography.Codeplex;

namespace Jaltalia.Security.Cryptography
{
    /// <summary>
    /// Provides BCrypt algorithm implementation.
    /// </summary>
    public static class BlowfishHash
    {
        /// <summary>
        /// Generates password hash.
        /// </summary>
        /// <param name="value">
        /// A value to compute hash for.
        /// </param>
        /// <param name="encoding">
        /// A <see cref="System.Text.Encoding"/> object, typically, <see cref="System.Text.UTF8Encoding"/> object.
        /// </param>
        /// <param name="workFactor">The log2 number of Blowfish rounds. Each increment of this integer doubles the work 
        /// factor. This parameter should be betwenn 4 and 31.</param>
        /// <returns>
        /// <see cref="String"/> object that contains Bcrpyt hash of the specified value.
        /// </returns>
        public static String Get(String value, Encoding encoding, Int32 workFactor = 8)
            => BlowfishCrypt.HashPassword(value, workFactor, encoding);
        /// <summary>
        /// Generates password hash.
        /// </summary>
        /// <param name="value">
        /// A value to compute hash for.
        /// </param>
        /// <param name="salt">
        /// Provided salt string.
        /// </param>
        /// <param name="encoding">
        /// A <see cref="Encoding"/> object, typically, <see cref="UTF8Encoding"/> object.
        /// </param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static String Get(String value, String salt, Encoding encoding) => BlowfishCrypt.HashPassword(value, salt, encoding);
        /// <summary>
        /// Gets a Boolean value indicating whether or not a value given matches a hash value.
        /// </summary>
        /// <param name="plaintext">Input value to check.</param>
        /// <param name="hash">Hashed value to check.</param>
        /// <returns><see langword="true"/> if match is found, otherwise, <see langword="false"/>.</returns>
        public static Boolean IsValid(String plaintext, String hash, Encoding encoding)
        {
            // Only a null plaintext is rejected and an empty one is hashed normally, whereas the
            // hash must be non-empty.
            if (plaintext == null) { throw new ArgumentNullException(nameof(plaintext)); }
            if (hash.IsNullOrEmpty()) { throw new ArgumentNullException(nameof(hash)); }
            if (encoding == null) { throw new ArgumentNullException(nameof(encoding)); }
            // Pass the same encoding that was given to Get for this hash; both calls hand it to
            // BlowfishCrypt together with the text.
            return BlowfishCrypt.Verify(plaintext, hash, encoding);
        }
        /// <summary>
        /// Generates a salt.
        /// </summary>
        /// <returns>
        /// <see langword="string"/> containing the generated salt.
        /// </returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static String GenerateSalt() => BlowfishCrypt.GenerateSalt();
    }
}
