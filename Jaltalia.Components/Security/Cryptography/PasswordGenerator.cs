using System;
using System.Security.Cryptography;

namespace Jaltalia.Security.Cryptography
{
    /// <summary>
    /// Generates random Base64 passwords.
    /// </summary>
    public static class PasswordGenerator
    {
        /// <summary>
        /// Generates a Base64 password.
        /// </summary>
        /// <param name="passwordLength">The length of password string to genearte.</param>
        /// <param name="urlCompatible">Value indicating whether or not the encoded string should be compatible with URL.</param>
        /// <returns>Base64 string generated.</returns>
        public static String Create(Int32 passwordLength, Boolean urlCompatible)
        {
            // A buffer of n random bytes encodes to at least n Base64 characters, none of them '='
            // padding among the first n. For example, 10 bytes give 16 characters, and the first
            // 10 are kept. A length of 0 gives an empty string.
            var bytes = new Byte[passwordLength];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            var encoded = Convert.ToBase64String(bytes).Left(passwordLength);
            if (!urlCompatible) { return encoded; }
            // This swaps the two Base64 characters that have special meaning in URLs.
            return encoded.Replace('/', '_').Replace('+', '-');
        }
    }
}
