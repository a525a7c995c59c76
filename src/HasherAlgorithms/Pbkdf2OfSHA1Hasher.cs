/*
 * Verifies passwords whose stored hash is PBKDF2 applied to an older salted SHA-1 hash, by
 * rebuilding that SHA-1 value and passing it to an inner Pbkdf2Hasher built from the same options.
 * HashOfHash wraps an existing SHA-1 hash into a "v3"-prefixed salt and PBKDF2 hash without the
 * plain password, while HashPassword always throws. Every successful verification is reported as
 * needing a rehash.
 */
using JalneTec.PasswordManager.Interfaces;
using System;
using System.Linq;

namespace JalneTec.PasswordManager.HasherAlgorithms
{
    /// <summary>
    /// Implements an <see cref="IPasswordHasher"/> that uses PBKDF2 in a
    /// modified format to account for phones with SHA-1 hashed phone passwords.
    /// </summary>
    public class Pbkdf2OfSHA1Hasher : IPasswordHasher
    {
        private readonly Pbkdf2Hasher pbkdf2Hasher;
        private readonly SHA1Hasher sha1Hasher;

        public Pbkdf2OfSHA1Hasher(Pbkdf2HasherOptions options)
        {
            if(options is null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            pbkdf2Hasher = new Pbkdf2Hasher(options);
            sha1Hasher = new SHA1Hasher();
        }

        public bool Equals(IPasswordHasher other)
        {
            Pbkdf2OfSHA1Hasher second = other as Pbkdf2OfSHA1Hasher;
            // Equality is delegated to the inner Pbkdf2Hasher, so two instances match when their
            // iteration count and key length match.
            return second != null && pbkdf2Hasher.Equals(second.pbkdf2Hasher);
        }

        public (string salt, string hashedPassword) HashPassword(string password)
        {
            throw new NotImplementedException("This algorithm does not support hashing a password directly. Use HashOfHash to generate a v3 hash from a SHA-1 hash and salt");
        }

        public (string salt, string hashedPassword) HashOfHash(string sha1Hash, byte[] saltBytes)
        {
            if (sha1Hash is null)
            {
                throw new ArgumentNullException(nameof(sha1Hash));
            }

            if (saltBytes is null)
            {
                throw new ArgumentNullException(nameof(saltBytes));
            }

            (var salt, var hashedPassword) = pbkdf2Hasher.HashPassword(sha1Hash, saltBytes);

            // Drops the first segment, e.g. "v2$32$10000$abc=" becomes "32$10000$abc=", so only
            // the version tag changes and the inner verifier can still read the other fields.
            var modifiedSalt = string.Join("$", salt.Split('$').Skip(1));//Convert implementation of v2 to v3 -v2$32$10000$ to v3$32$10000$, it done to keep backward compatibility for infrastructure layer.
            salt = "v3$" + modifiedSalt;
            return (salt, hashedPassword);
        }

        public PasswordVerificationResult VerifyHashedPassword(string password, string salt, string hashedPassword)
        {
            if (password is null)
            {
                throw new ArgumentNullException(nameof(password));
            }

            if (salt is null)
            {
                throw new ArgumentNullException(nameof(salt));
            }

            if (hashedPassword is null)
            {
                throw new ArgumentNullException(nameof(hashedPassword));
            }


            // uses the Guid byte constructor to get the correct endianness. We need this
            // to interop with Guid.ToByteArray().
            var saltBase64 = salt.Split('$').Last();
            var saltBytes = Convert.FromBase64String(saltBase64);

            // The Guid constructor needs exactly 16 salt bytes and throws otherwise; ToString("N")
            // then gives 32 hex digits without dashes, which are appended to the password before
            // SHA-1.
            var guid = new Guid(saltBytes);
            string guidHex = guid.ToString("N");
            string sha1Hash = sha1Hasher.UnsafeHashPassword(password, guidHex);

            // The inner verifier ignores the "v3" tag and reads the key length, iteration count
            // and salt from the remaining segments.
            PasswordVerificationResult verificationResult = pbkdf2Hasher.VerifyHashedPassword(sha1Hash, salt, hashedPassword);
            // A plain Success is turned into SuccessRehashNeeded so the SHA-1-derived hash can be
            // replaced; Failed passes through unchanged.
            if (verificationResult == PasswordVerificationResult.Success)
            {
                return PasswordVerificationResult.SuccessRehashNeeded;
            }

            return verificationResult;
        }
    }
}
