using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using Jaltalia.Security.Cryptography.Internal;

namespace Jaltalia.Security.Cryptography
{
    /// <summary>
    /// Implements AES encryption using composite of password and secret (i.e. salt).
    /// </summary>
    public static class AesEncryption
    {        
        /// <summary>
        /// The encryptor and decryptor factories are cached as delegates so that Crypt runs one
        /// stream pipeline for both directions; only the transform taken from the Aes instance
        /// differs.
        /// </summary>
        private static readonly Func<Aes, ICryptoTransform> createEncryptor = cryptor => cryptor.CreateEncryptor();
        private static readonly Func<Aes, ICryptoTransform> createDecryptor = cryptor => cryptor.CreateDecryptor();

        /// <summary>
        /// Used whenever a caller gives no salt or an empty one. Ciphertext made with it decrypts
        /// only through an overload that falls back to the same value, so changing it makes all
        /// such existing ciphertext unreadable. Guid.ToByteArray always yields 16 bytes.
        /// </summary>
        private static readonly byte[] defaultSalt = new Guid("{C324BCC4-DD82-4CD0-8139-3FC08B83D509}").ToByteArray();
        /// <summary>
        /// UTF-16 little-endian. The two-argument overloads encode and decode text with it, so text
        /// encrypted with another encoding must be decrypted with that encoding instead.
        /// </summary>
        private static readonly Encoding defaultEncoding = Encoding.Unicode;

        /// <summary>
        /// Encrypts the specified plain text, using the specified password and secret.
        /// </summary>
        /// <param name="clearText">
        /// The text to encrypt.
        /// </param>
        /// <param name="password">
        /// The password string for encryption.
        /// </param>
        /// <returns>
        /// A new string that contains the encrypted specified plain text.
        /// </returns>
        public static String Encrypt(String clearText, String password)
            => AesEncryption.Encrypt(clearText, defaultEncoding, password, defaultSalt);
        /// <summary>
        /// Encrypts the specified plain text, using the specified encoding, password and secret.
        /// </summary>
        /// <param name="clearText">
        /// The text to encrypt.
        /// </param>
        /// <param name="encoding">
        /// The text encoding to use for encrypting the specified text and the specified salt.
        /// </param>
        /// <param name="password">
        /// The password string for encryption.
        /// </param>
        /// <param name="salt">
        /// The additional secret. This parameter can be <see langword="null"/>
        /// or empty to use some default constant as salt.
        /// </param>
        /// <returns>
        /// A new string that contains the encrypted specified plain text.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="encoding"/> is <see langword="null"/>.
        /// </exception>
        public static String Encrypt(String clearText, Encoding encoding, String password, String salt)
        {
            // The encoding is checked before the salt fallback because the salt string is turned
            // into bytes with it.
            if (encoding == null) { throw new ArgumentNullException(nameof(encoding)); }
            // A null or empty salt string goes to the default salt. This matches the fallback the
            // byte overload applies to a null or empty array.
            if (salt.IsNullOrEmpty()) { return AesEncryption.Encrypt(clearText, encoding, password, AesEncryption.defaultSalt); }
            // The salt is encoded with the same encoding as the plain text, so decryption needs
            // that encoding for both.
            var saltBytes = encoding.GetBytes(salt);
            // The salt bytes are zeroed when the call returns, whether or not encryption succeeds.
            using (var saltClearer = new ArrayClearer<Byte>(saltBytes))
            {
                return AesEncryption.Encrypt(clearText, encoding, password, saltBytes);
            }
        }
        /// <summary>
        /// Encrypts the specified plain text, using the specified encoding, password and secret.
        /// </summary>
        /// <param name="clearText">
        /// The text to encrypt.
        /// </param>
        /// <param name="encoding">
        /// The text encoding to use for encrypting the specified text.
        /// </param>
        /// <param name="password">
        /// The password string for encryption.
        /// </param>
        /// <param name="salt">
        /// The additional secret.
        /// </param>
        /// <returns>
        /// A new string that contains the encrypted specified plain text.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="clearText"/> is <see langword="null"/>.
        /// 
        /// Or
        /// 
        /// <paramref name="encoding"/> is <see langword="null"/>.
        /// </exception>
        public static String Encrypt(String clearText, Encoding encoding, String password, Byte[] salt)
        {
            // Empty text also throws ArgumentNullException, not ArgumentException. The password is
            // checked further down, in the byte overload.
            if (clearText.IsNullOrEmpty()) { throw new ArgumentNullException(nameof(clearText)); }
            if (encoding == null) { throw new ArgumentNullException(nameof(encoding)); }
            var clearBytes = encoding.GetBytes(clearText);
            // The intermediate plain bytes are zeroed on exit, including when encryption throws.
            using (var clearClearer = new ArrayClearer<Byte>(clearBytes))
            {
                var cipherBytes = AesEncryption.Encrypt(clearBytes, password, salt);
                using (var cipherClearer = new ArrayClearer<Byte>(cipherBytes))
                {
                    // The Base64 string is immutable and stays as it is; only the cipher byte
                    // array is zeroed after the conversion.
                    return Convert.ToBase64String(cipherBytes);
                }
            }
        }
        /// <summary>
        /// Encrypts the specified plain text, using the specified password and secret.
        /// </summary>
        /// <param name="clearText">
        /// String containing the text to encrypt.
        /// </param>
        /// <param name="password">
        /// The password string for encryption.
        /// </param>
        /// <returns>
        /// A new string that contains the encrypted specified plain text.
        /// </returns>
        public static String Encrypt(SecureString clearText, String password)
            => AesEncryption.Encrypt(clearText, defaultEncoding, password, defaultSalt);
        /// <summary>
        /// Encrypts the specified plain text, using the specified encoding, password and secret.
        /// </summary>
        /// <param name="clearText">
        /// String containing the text to encrypt.
        /// </param>
        /// <param name="encoding">
        /// The text encoding to use for encrypting the specified text and the specified salt.
        /// </param>
        /// <param name="password">
        /// The password string for encryption.
        /// </param>
        /// <param name="salt">
        /// The additional secret. This parameter can be <see langword="null"/>
        /// or empty to use some default constant as salt.
        /// </param>
        /// <returns>
        /// A new string that contains the encrypted specified plain text.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="encoding"/> is <see langword="null"/>.
        /// </exception>
        public static String Encrypt(SecureString clearText, Encoding encoding, String password, String salt)
        {
            if (encoding == null) { throw new ArgumentNullException(nameof(encoding)); }
            // Same salt fallback as the string overload for plain text.
            if (salt.IsNullOrEmpty()) { return AesEncryption.Encrypt(clearText, encoding, password, AesEncryption.defaultSalt); }
            var saltBytes = encoding.GetBytes(salt);
            using (var saltClearer = new ArrayClearer<Byte>(saltBytes))
            {
                return AesEncryption.Encrypt(clearText, encoding, password, saltBytes);
            }
        }
        /// <summary>
        /// Encrypts the specified plain text, using the specified encoding, password and secret.
        /// </summary>
        /// <param name="clearText">
        /// String containing the text to encrypt.
        /// </param>
        /// <param name="encoding">
        /// The text encoding to use for encrypting the specified text.
        /// </param>
        /// <param name="password">
        /// The password string for encryption.
        /// </param>
        /// <param name="salt">
        /// The additional secret.
        /// </param>
        /// <returns>
        /// A new string that contains the encrypted specified plain text.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="clearText"/> is <see langword="null"/> or empty.
        /// 
        /// Or
        /// 
        /// <paramref name="encoding"/> is <see langword="null"/>.
        /// 
        /// Or
        /// 
        /// <paramref name="password"/> is <see langword="null"/> or empty.
        /// </exception>
        public static String Encrypt(SecureString clearText, Encoding encoding, String password, Byte[] salt)
        {
            // Null and empty both throw ArgumentNullException. The password is checked here,
            // before any unmanaged copy of the secret exists.
            if (clearText == null || clearText.Length == 0) { throw new ArgumentNullException(nameof(clearText)); }
            if (encoding == null) { throw new ArgumentNullException(nameof(encoding)); }
            if (password.IsNullOrEmpty()) { throw new ArgumentNullException(nameof(password)); }
            // This copies the secret into unmanaged UTF-16 memory. The finally block zeroes and
            // frees it on every path.
            var ptr = Marshal.SecureStringToGlobalAllocUnicode(clearText);
            try
            {
                // SecureString.Length counts UTF-16 chars, which matches the unmanaged buffer: 5
                // chars means 10 bytes copied.
                var chars = new Char[clearText.Length];
                using (var charsClearer = new ArrayClearer<Char>(chars))
                {
                    Marshal.Copy(ptr, chars, 0, charsClearer.Length);
                    // The chars are encoded with the caller's encoding, the same way the string
                    // overload encodes its text. The key and IV come only from password and salt,
                    // so equal text gives equal ciphertext through either overload.
                    var clearBytes = encoding.GetBytes(chars);
                    using (var clearClearer = new ArrayClearer<Byte>(clearBytes))
                    {
                        var cipherBytes = AesEncryption.Encrypt(clearBytes, password, salt);
                        using (var cipherClearer = new ArrayClearer<Byte>(cipherBytes))
                        {
                            var cipherText = Convert.ToBase64String(cipherBytes);
                            return cipherText;
                        }
                    }
                }
            }
            finally
            {
                // This runs even when encoding or encryption throws.
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }
        /// <summary>
        /// Encrypts the specified plain text, using the specified password and secret.
        /// </summary>
        /// <param name="clearText">
        /// Byte array containing the text to encrypt.
        /// </param>
        /// <param name="password">
        /// The password string for encryption.
        /// </param>
        /// <returns>
        /// A new byte array that contains the encrypted specified plain text.
        /// </returns>
        public static Byte[] Encrypt(Byte[] clearText, String password)
            => AesEncryption.Encrypt(clearText, password, defaultSalt);
        /// <summary>
        /// Encrypts the specified plain text, using the specified password and secret.
        /// </summary>
        /// <param name="clearText">
        /// Byte array containing the text to encrypt.
        /// </param>
        /// <param name="password">
        /// The password string for encryption.
        /// </param>
        /// <param name="salt">
        /// The additional secret.
        /// </param>
        /// <returns>
        /// A new byte array that contains the encrypted specified plain text.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="clearText"/> is <see langword="null"/> or empty.
        /// Or
        /// <paramref name="password"/> is <see langword="null"/> or empty.
        /// </exception>
        public static Byte[] Encrypt(Byte[] clearText, String password, Byte[] salt)
        {
            // Empty input is rejected, so every ciphertext this class produces holds at least one
            // AES block.
            if (clearText.IsNullOrEmpty()) { throw new ArgumentNullException(nameof(clearText)); }
            if (password.IsNullOrEmpty()) { throw new ArgumentNullException(nameof(password)); }
            // Null and empty both map to the default salt, so Encrypt(x, p, null) and Encrypt(x,
            // p) return the same bytes.
            if (salt.IsNullOrEmpty()) { salt = AesEncryption.defaultSalt; }
            // Key and IV both come from one derivation stream: the first 32 bytes become the
            // 256-bit key and the next 16 the IV. The Decrypt overload repeats this exactly, so
            // the sizes and the order of the two GetBytes calls must stay identical in both
            // places.
            using (var rfc = new PasswordDeriveBytes(password, salt))
            using (var keyBytesClearer = new ArrayClearer<Byte>(rfc.GetBytes(32)))
            using (var ivClearer = new ArrayClearer<Byte>(rfc.GetBytes(16)))
            {
                // The derived key and IV arrays are zeroed when the using blocks end, after Crypt
                // has returned.
                return AesEncryption.EncryptByteArray(clearText, keyBytesClearer.Content, ivClearer.Content);
            }
        }
        /// <summary>
        /// Decrypts the specified plain text, using the specified password and secret.
        /// </summary>
        /// <param name="cipherText">
        /// The text to decrypt.
        /// </param>
        /// <param name="password">
        /// The password string for encryption.
        /// </param>
        /// <returns>
        /// A new string that contains the decrypted specified cipher text.
        /// </returns>
        public static String Decrypt(String cipherText, String password)
            => AesEncryption.Decrypt(cipherText, password, defaultSalt, defaultEncoding);
        /// <summary>
        /// Decrypts the specified plain text, using the specified password, secret and encoding.
        /// </summary>
        /// <param name="cipherText">
        /// The cipher text to decrypt.
        /// </param>
        /// <param name="password">
        /// The password string for encryption.
        /// </param>
        /// <param name="salt">
        /// The additional secret. This parameter can be <see langword="null"/>
        /// or empty to use some default constant as salt.
        /// </param>
        /// <param name="encoding">
        /// The text encoding to use for result of the decryption.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="cipherText"/> is <see langword="null"/> or empty.
        /// 
        /// Or
        /// 
        /// <paramref name="encoding"/> is <see langword="null"/>.
        /// 
        /// Or
        /// 
        /// <paramref name="password"/> is <see langword="null"/> or empty.
        /// </exception>
        public static String Decrypt(String cipherText, String password, String salt, Encoding encoding)
        {
            if (encoding == null) { throw new ArgumentNullException(nameof(encoding)); }
            // A null or empty salt goes to the default salt, as in the Encrypt overloads. Note
            // that the parameter order here is password, salt, encoding.
            if (salt.IsNullOrEmpty()) { return AesEncryption.Decrypt(cipherText, password, defaultSalt, encoding); }
            var saltBytes = encoding.GetBytes(salt);
            using (var saltClearer = new ArrayClearer<Byte>(saltBytes))
            {
                return AesEncryption.Decrypt(cipherText, password, saltBytes, encoding);
            }
        }
        /// <summary>
        /// Decrypts the specified cipher text, using the specified encoding, password and secret.
        /// </summary>
        /// <param name="cipherText">
        /// The text to decrypt.
        /// </param>
        /// <param name="encoding">
        /// The text encoding to use for the decrypted text.
        /// </param>
        /// <param name="password">
        /// The password string for encryption.
        /// </param>
        /// <param name="salt">
        /// The additional secret.
        /// </param>
        /// <returns>
        /// A new string that contains the decrypted specified cipher text.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="encoding"/> is <see langword="null"/>.
        /// </exception>
        public static String Decrypt(String cipherText, String password, Byte[] salt, Encoding encoding)
        {
            if (encoding == null) { throw new ArgumentNullException(nameof(encoding)); }
            // Invalid Base64 throws FormatException. An empty string decodes to an empty array,
            // which the byte overload rejects with ArgumentNullException.
            var cipherBytes = Convert.FromBase64String(cipherText);
            using (var cipherClearer = new ArrayClearer<Byte>(cipherBytes))
            {
                // A wrong password, salt or ciphertext usually surfaces as a
                // CryptographicException from the padding check rather than as garbled text.
                var clearBytes = AesEncryption.Decrypt(cipherBytes, password, salt);
                using (var clearClearer = new ArrayClearer<Byte>(clearBytes))
                {
                    // This must be the encoding used at encryption, or the text comes out wrong
                    // without any error.
                    var clearText = encoding.GetString(clearBytes);
                    return clearText;
                }
            }
        }
        /// <summary>
        /// Decrypts the specified plain text, using the specified password and secret.
        /// </summary>
        /// <param name="cipherText">
        /// The text to decrypt.
        /// </param>
        /// <param name="password">
        /// The password string for encryption.
        /// </param>
        /// <param name="clearText">
        /// SecureString to receive decrypted text.
        /// </param>
        public static void Decrypt(String cipherText, String password, SecureString clearText)
            => AesEncryption.Decrypt(cipherText, password, defaultSalt, defaultEncoding, clearText);
        /// <summary>
        /// Decrypts the specified plain text, using the specified password, secret and encoding.
        /// </summary>
        /// <param name="cipherText">
        /// The text to decrypt.
        /// </param>
        /// <param name="password">
        /// The password string for encryption.
        /// </param>
        /// <param name="salt">
        /// The additional secret. This parameter can be <see langword="null"/>
        /// or empty to use some default constant as salt.
        /// </param>
        /// <param name="encoding">
        /// The text encoding to use for encrypting the specified text and the specified salt.
        /// </param>
        /// <param name="clearText">
        /// SecureString to receive decrypted text.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="encoding"/> is <see langword="null"/>.
        /// </exception>
        public static void Decrypt(String cipherText, String password, String salt, Encoding encoding, SecureString clearText)
        {
            if (encoding == null) { throw new ArgumentNullException(nameof(encoding)); }
            // Same salt fallback as the other string-salt overloads.
            if (salt.IsNullOrEmpty()) { AesEncryption.Decrypt(cipherText, password, defaultSalt, encoding, clearText); return; }
            var saltBytes = encoding.GetBytes(salt);
            using (var saltClearer = new ArrayClearer<Byte>(saltBytes))
            {
                AesEncryption.Decrypt(cipherText, password, saltBytes, encoding, clearText);
            }
        }
        /// <summary>
        /// Decrypts the specified cipher text, using the specified encoding, password and secret.
        /// </summary>
        /// <param name="cipherText">
        /// The text to decrypt.
        /// </param>
        /// <param name="encoding">
        /// The text encoding to use for the decrypted text.
        /// </param>
        /// <param name="password">
        /// The password string for encryption.
        /// </param>
        /// <param name="salt">
        /// The additional secret.
        /// </param>
        /// <param name="clearText">
        /// SecureString to receive decrypted text.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="cipherText"/> is <see langword="null"/> or empty.
        /// 
        /// Or
        /// 
        /// <paramref name="encoding"/> is <see langword="null"/>.
        /// 
        /// Or
        /// 
        /// <paramref name="clearText"/> is <see langword="null"/>.
        /// </exception>
        public static void Decrypt(String cipherText, String password, Byte[] salt, Encoding encoding, SecureString clearText)
        {
            // Arguments are validated before anything is decoded or decrypted.
            if (cipherText.IsNullOrEmpty()) { throw new ArgumentNullException(nameof(cipherText)); }
            if (encoding == null) { throw new ArgumentNullException(nameof(encoding)); }
            if (clearText == null) { throw new ArgumentNullException(nameof(clearText)); }
            var cipherBytes = Convert.FromBase64String(cipherText);
            using (var cipherClearer = new ArrayClearer<Byte>(cipherBytes))
            {
                var clearBytes = AesEncryption.Decrypt(cipherBytes, password, salt);
                using (var clearClearer = new ArrayClearer<Byte>(clearBytes))
                {
                    try
                    {
                        // GetChars is used rather than GetString so the plain text exists only in
                        // a char array that can be zeroed, never as a string.
                        var chars = encoding.GetChars(clearBytes);
                        using (var charsClearer = new ArrayClearer<Char>(chars))
                        {
                            foreach (var @char in charsClearer)
                            {
                                clearText.AppendChar(@char);
                            }
                        }
                    }
                    finally
                    {
                        // This seals the caller's SecureString even when decoding or appending
                        // fails. The instance cannot be appended to afterwards, and passing an
                        // already read-only one makes AppendChar throw.
                        clearText.MakeReadOnly();
                    }
                }
            }
        }
        /// <summary>
        /// Decrypts the specified plain text, using the specified password and secret.
        /// </summary>
        /// <param name="cipherText">
        /// Byte array containing the text to decrypt.
        /// </param>
        /// <param name="password">
        /// The password string for encryption.
        /// </param>
        /// <returns>
        /// A new byte array that contains the decrypted specified cipher text.
        /// </returns>
        public static Byte[] Decrypt(Byte[] cipherText, String password)
            => AesEncryption.Decrypt(cipherText, password, defaultSalt);
        /// <summary>
        /// Decrypts the specified plain text, using the specified password and secret.
        /// </summary>
        /// <param name="cipherText">
        /// Byte array containing the text to decrypt.
        /// </param>
        /// <param name="password">
        /// The password string for encryption.
        /// </param>
        /// <param name="salt">
        /// The additional secret.
        /// </param>
        /// <returns>
        /// A new byte array that contains the decrypted specified cipher text.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="cipherText"/> is <see langword="null"/> or empty.
        /// Or
        /// <paramref name="password"/> is <see langword="null"/> or empty.
        /// </exception>
        public static Byte[] Decrypt(Byte[] cipherText, String password, Byte[] salt)
        {
            if (cipherText.IsNullOrEmpty()) { throw new ArgumentNullException(nameof(cipherText)); }
            if (password.IsNullOrEmpty()) { throw new ArgumentNullException(nameof(password)); }
            // Same default-salt fallback as Encrypt, which the round trip depends on.
            if (salt.IsNullOrEmpty()) { salt = AesEncryption.defaultSalt; }
            // The key and IV derivation must match Encrypt byte for byte: 32 bytes of key, then 16
            // bytes of IV, from the same stream.
            using (var rfc = new PasswordDeriveBytes(password, salt))
            using (var keyBytesClearer = new ArrayClearer<Byte>(rfc.GetBytes(32)))
            using (var ivClearer = new ArrayClearer<Byte>(rfc.GetBytes(16)))
            {
                return AesEncryption.DecryptByteArray(cipherText, keyBytesClearer.Content, ivClearer.Content);
            }
        }
        private static Byte[] EncryptByteArray(Byte[] plainData, Byte[] key, Byte[] iv)
            => AesEncryption.Crypt(plainData, key, iv, AesEncryption.createEncryptor);
        private static Byte[] DecryptByteArray(Byte[] cipherData, Byte[] key, Byte[] iv)
            => AesEncryption.Crypt(cipherData, key, iv, AesEncryption.createDecryptor);
        /// <summary>
        /// Pushes all the data through a CryptoStream into memory and returns a copy of the written
        /// bytes.
        /// </summary>
        private static Byte[] Crypt(Byte[] data, Byte[] key, Byte[] iv, Func<Aes, ICryptoTransform> createCryptor)
        {
            using (var streamClearer = new MemoryStream())
            {
                try
                {
                    using (var cryptor = Aes.Create())
                    {
                        cryptor.Key = key;
                        cryptor.IV = iv;
                        // The CryptoStream must be disposed before ToArray. Disposing flushes the
                        // final block, which adds padding on encrypt and strips it on decrypt;
                        // reading earlier would miss the last block. ToArray still works after the
                        // MemoryStream is closed by this dispose.
                        using (var cryptoStream = new CryptoStream(streamClearer, createCryptor(cryptor), CryptoStreamMode.Write))
                        {
                            cryptoStream.Write(data, 0, data.Length);
                        }
                        // ToArray copies only the written length, so the result is independent of
                        // the buffer cleared below.
                        return streamClearer.ToArray();
                    }
                }
                finally
                {
                    // GetBuffer returns the whole internal buffer, unused capacity included, so
                    // every byte that held output is zeroed. The returned copy is not affected.
                    ArrayClearer<Byte>.Execute(streamClearer.GetBuffer());
                }
            }
        }
    }
}
