/*
 * Checks the hash helpers in their static and incremental forms, a password-based AES round trip,
 * BCrypt hashing and verification, and the random password generator. Each test calls the helpers
 * directly and compares only their string results, so the tests share no state.
 */
using System.Text;
using Jaltalia.Security.Cryptography;
using Xunit;

namespace Jaltalia.Components.Tests;

/// <summary>Hashes, AES, BCrypt and generated passwords.</summary>
public class SecurityTests
{
    [Fact]
    public void Hashes_are_lowercase_hex_of_the_digest()
    {
        // The expected strings are fixed lowercase hex digests of the UTF-8 bytes of "abc".
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Md5Hash.Get("abc", Encoding.UTF8));
        Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", Sha1Hash.Get("abc", Encoding.UTF8));
        Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", Sha256Hash.Get("abc", Encoding.UTF8));
        // SHA-512 yields 64 bytes, and two hex characters per byte give 128 characters, so only
        // the length is checked.
        Assert.Equal(128, Sha512Hash.Get("abc", Encoding.UTF8).Length);
        // The instance form collects input through Add and returns the digest from Finish; the
        // text is multi-byte in UTF-8, so the encoding changes the result.
        using var md5 = new Md5Hash();
        Assert.Equal("a61c84b8e240f3ba7003dc3a4a73359f", md5.Add("東京都の天気", Encoding.UTF8).Finish());
    }

    [Fact]
    public void Aes_round_trip_needs_the_same_password()
    {
        var cipherText = AesEncryption.Encrypt("Grüße, Welt", "key-1");

        Assert.NotEqual("Grüße, Welt", cipherText);
        Assert.Equal("Grüße, Welt", AesEncryption.Decrypt(cipherText, "key-1"));
        // A wrong password must fail with a CryptographicException or a subtype rather than return
        // other text.
        Assert.ThrowsAny<System.Security.Cryptography.CryptographicException>(() => AesEncryption.Decrypt(cipherText, "key-2"));
    }

    [Fact]
    public void Bcrypt_hash_verifies_only_the_right_password()
    {
        var hash = BlowfishHash.Get("s3cret", Encoding.UTF8, 4);

        Assert.StartsWith("$2", hash);
        Assert.True(BlowfishHash.IsValid("s3cret", hash, Encoding.UTF8));
        Assert.False(BlowfishHash.IsValid("S3cret", hash, Encoding.UTF8));
        // Passing an existing hash as the second argument must reproduce that hash exactly for the
        // same password.
        Assert.Equal(hash, BlowfishHash.Get("s3cret", hash, Encoding.UTF8));
        Assert.Throws<ArgumentNullException>(() => BlowfishHash.IsValid("s3cret", "", Encoding.UTF8));
    }

    [Fact]
    public void Generated_passwords_have_the_length_and_url_safe_characters()
    {
        var password = PasswordGenerator.Create(40, urlCompatible: true);

        Assert.Equal(40, password.Length);
        Assert.DoesNotContain('/', password);
        Assert.DoesNotContain('+', password);
        Assert.NotEqual(password, PasswordGenerator.Create(40, urlCompatible: true));
    }
}
