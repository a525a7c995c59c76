/*
 * xUnit tests that pin how the proxy treats each hash version. New passwords must come out as v2,
 * with a salt string of the form version$keyLength$iterations$base64Salt. v2 hashes made with
 * other settings, plain v1 SHA1 hashes and v3 PBKDF2-over-SHA1 hashes must verify but ask for a
 * rehash. Malformed salts and nulls must be refused. Each test builds a fresh proxy through
 * CreateProxy and shares only the static default options.
 */
using JalneTec.PasswordManager;
using JalneTec.PasswordManager.HasherAlgorithms;
using JalneTec.PasswordManager.Interfaces;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace JalneTec.PasswordManager.Tests
{
    public class PasswordHasherProxyTests
    {
        private const string Password = "correct horse";
        private const string WrongPassword = "battery staple";

        /// <summary>
        /// The tests expect these defaults to give a 32-byte key and 10000 iterations, as the
        /// "v2$32$10000$" prefix checks show.
        /// </summary>
        private static readonly Pbkdf2HasherOptions Options = new Pbkdf2HasherOptions();

        // Wired as a caller wires it: v2 preferred, v1 and v3 kept for stored hashes.
        private static PasswordHasherProxy CreateProxy(IPasswordHasher preferredHasher = null)
        {
            var pbkdf2Hasher = new Pbkdf2Hasher(Options);
            var hashers = new Dictionary<string, IPasswordHasher>
            {
                ["v1"] = new SHA1Hasher(),
                ["v2"] = pbkdf2Hasher,
                ["v3"] = new Pbkdf2OfSHA1Hasher(Options),
            };
            // If a caller passes its own preferred hasher, "v2" still maps to pbkdf2Hasher, so the
            // two can be different instances.
            return new PasswordHasherProxy(new PasswordHasherOptions(hashers, preferredHasher ?? pbkdf2Hasher));
        }

        [Fact]
        public void NewPasswordIsHashedAsV2AndVerifies()
        {
            var proxy = CreateProxy();

            var (salt, hashedPassword) = proxy.HashPassword(Password);

            // The prefix is followed by the base64 of 16 salt bytes, so removing the prefix and
            // decoding the rest must yield exactly 16 bytes.
            Assert.StartsWith("v2$32$10000$", salt);
            Assert.Equal(16, Convert.FromBase64String(salt.Substring("v2$32$10000$".Length)).Length);
            // The hash length, 32 bytes, matches the key length field in the salt.
            Assert.Equal(32, Convert.FromBase64String(hashedPassword).Length);
            Assert.Equal(PasswordVerificationResult.Success, proxy.VerifyHashedPassword(Password, salt, hashedPassword));
            Assert.Equal(PasswordVerificationResult.Failed, proxy.VerifyHashedPassword(WrongPassword, salt, hashedPassword));
        }

        [Fact]
        public void V2HashMadeWithOtherSettingsNeedsRehash()
        {
            var proxy = CreateProxy();
            // Both hashes are made outside the proxy with non-default settings; they must still
            // verify, but because they differ from the preferred options the proxy must ask for a
            // rehash.
            var fewerIterations = new Pbkdf2Hasher(new Pbkdf2HasherOptions { IterationCount = 5000 }).HashPassword(Password);
            var shorterKey = new Pbkdf2Hasher(new Pbkdf2HasherOptions { KeyLength = 16 }).HashPassword(Password);

            Assert.Equal(PasswordVerificationResult.SuccessRehashNeeded, proxy.VerifyHashedPassword(Password, fewerIterations.salt, fewerIterations.hashedPassword));
            Assert.Equal(PasswordVerificationResult.SuccessRehashNeeded, proxy.VerifyHashedPassword(Password, shorterKey.salt, shorterKey.hashedPassword));
        }

        [Fact]
        public void LegacyV1HashVerifiesAndNeedsRehash()
        {
            var proxy = CreateProxy();
            // A v1 record as stored: the salt is a 32-character hex GUID with no "$" version
            // prefix, and the hash is the base64 SHA1 of the UTF-8 password followed by that salt.
            var salt = Guid.NewGuid().ToString("N");
            var hashedPassword = Convert.ToBase64String(SHA1.HashData(Encoding.UTF8.GetBytes(Password + salt)));

            Assert.Equal(PasswordVerificationResult.SuccessRehashNeeded, proxy.VerifyHashedPassword(Password, salt, hashedPassword));
            Assert.Equal(PasswordVerificationResult.Failed, proxy.VerifyHashedPassword(WrongPassword, salt, hashedPassword));
        }

        [Fact]
        public void V1HashMigratedToV3VerifiesAndNeedsRehash()
        {
            var proxy = CreateProxy();
            var guid = Guid.NewGuid();
            // Migration needs no plaintext: the stored SHA1 hash is wrapped in PBKDF2 using the
            // same GUID's 16 raw bytes as salt, so verifying must recompute both layers from the
            // password.
            var sha1Hash = new SHA1Hasher().UnsafeHashPassword(Password, guid.ToString("N"));

            var (salt, hashedPassword) = new Pbkdf2OfSHA1Hasher(Options).HashOfHash(sha1Hash, guid.ToByteArray());

            Assert.StartsWith("v3$32$10000$", salt);
            Assert.Equal(PasswordVerificationResult.SuccessRehashNeeded, proxy.VerifyHashedPassword(Password, salt, hashedPassword));
            Assert.Equal(PasswordVerificationResult.Failed, proxy.VerifyHashedPassword(WrongPassword, salt, hashedPassword));
        }

        [Fact]
        public void V2HashIsPbkdf2WithHmacSha256()
        {
            var (salt, hashedPassword) = CreateProxy().HashPassword(Password);
            // Index 3 is the base64 salt after version, key length and iterations, e.g.
            // "v2$32$10000$abc=" gives "abc=".
            var saltBytes = Convert.FromBase64String(salt.Split('$')[3]);

            // An independent framework call pins v2 to PBKDF2 with HMAC-SHA256, 10000 iterations
            // and a 32-byte output.
            var expected = Rfc2898DeriveBytes.Pbkdf2(Password, saltBytes, 10000, HashAlgorithmName.SHA256, 32);

            Assert.Equal(Convert.ToBase64String(expected), hashedPassword);
        }

        [Fact]
        public void EqualPreferredHasherInstanceGivesSuccess()
        {
            // The preferred hasher is a separate but equally configured instance, and Success is
            // still expected.
            var proxy = CreateProxy(new Pbkdf2Hasher(new Pbkdf2HasherOptions()));

            var (salt, hashedPassword) = proxy.HashPassword(Password);

            Assert.Equal(PasswordVerificationResult.Success, proxy.VerifyHashedPassword(Password, salt, hashedPassword));
        }

        [Fact]
        public void InvalidInputIsRefused()
        {
            var proxy = CreateProxy();
            var (_, hashedPassword) = proxy.HashPassword(Password);

            // These cases are refused in turn: an unknown version, a missing fourth part, a
            // non-numeric iteration count and a non-numeric key length.
            Assert.Throws<ArgumentException>(() => proxy.VerifyHashedPassword(Password, "v9$32$10000$AAAA", hashedPassword));
            Assert.Throws<ArgumentException>(() => proxy.VerifyHashedPassword(Password, "v2$32$10000", hashedPassword));
            Assert.Throws<ArgumentException>(() => proxy.VerifyHashedPassword(Password, "v2$32$many$AAAA", hashedPassword));
            Assert.Throws<ArgumentException>(() => proxy.VerifyHashedPassword(Password, "v2$long$10000$AAAA", hashedPassword));
            Assert.Throws<ArgumentNullException>(() => proxy.HashPassword(null));
            Assert.Throws<ArgumentNullException>(() => proxy.VerifyHashedPassword(Password, null, hashedPassword));
            // The legacy hashers only verify; asking either of them to hash a new password throws.
            Assert.Throws<NotImplementedException>(() => new SHA1Hasher().HashPassword(Password));
            Assert.Throws<NotImplementedException>(() => new Pbkdf2OfSHA1Hasher(Options).HashPassword(Password));
        }
    }
}
