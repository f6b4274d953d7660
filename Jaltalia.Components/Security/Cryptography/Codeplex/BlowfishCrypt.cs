using System;
using System.Linq;
using System.Text;

namespace Jaltalia.Security.Cryptography.Codeplex
{
    /// <summary>
    /// BCrypt password hashing, handed on to the BCrypt.Net-Next package. That package hashes the UTF-8
    /// bytes of the text, so an encoding is accepted where it gives the same bytes for the text.
    /// </summary>
    internal static class BlowfishCrypt
    {
        internal static string HashPassword(string input, int workFactor, Encoding encoding)
            => BCrypt.Net.BCrypt.HashPassword(CheckEncoding(input, encoding), workFactor);

        internal static string HashPassword(string input, string salt, Encoding encoding)
            => BCrypt.Net.BCrypt.HashPassword(CheckEncoding(input, encoding), salt);

        internal static bool Verify(string text, string hash, Encoding encoding)
            => BCrypt.Net.BCrypt.Verify(CheckEncoding(text, encoding), hash);

        internal static string GenerateSalt() => BCrypt.Net.BCrypt.GenerateSalt();

        private static string CheckEncoding(string text, Encoding encoding)
        {
            if (text != null && encoding != null && !encoding.GetBytes(text).SequenceEqual(Encoding.UTF8.GetBytes(text)))
                throw new NotSupportedException($"BCrypt hashes UTF-8 bytes only; {encoding.WebName} gives other bytes for this text.");

            return text;
        }
    }
}
