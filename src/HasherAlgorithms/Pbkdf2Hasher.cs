/*
 * Derives password hashes with PBKDF2 over HMAC-SHA256 and checks them. The derivation settings
 * are stored inside the salt string, so a stored hash can still be verified after the configured
 * options change. HashPassword writes "v2$KeyLength$IterationCount$SaltBase64" beside a Base64
 * hash. VerifyHashedPassword parses that string, derives the hash again with the stored settings,
 * compares character by character and asks for a rehash when the stored settings differ from the
 * current options. The internal overload lets other hashers supply their own salt bytes.
 */
using JalneTec.PasswordManager.Interfaces;
using Microsoft.AspNetCore.Cryptography.KeyDerivation;
using System;

namespace JalneTec.PasswordManager.HasherAlgorithms
{
    /// <summary>
    /// This class is recommeded for the hashing password mechanism
    /// otherwise its easy to be limited from other hashing method.
    /// "Note that with version 1 the requirement for the HMACSHA1, HMACSHA256 or HMACSHA512 PRF and the
    /// requirement for salt to be exactly 128 bits was not present in the implementation. In order to be able
    /// to correctly verify v1 passwords the same properties must be preserved." - 
    /// <see cref="https://github.com/aspnet/AspNetCore/blob/master/src/Identity/Extensions.Core/src/PasswordHasher.cs#L250"/>
    /// </summary>
    public class Pbkdf2Hasher : IPasswordHasher
    {
        private readonly Pbkdf2HasherOptions hasherOptions;

        /// <summary>
        /// Initializes a new instance of the <see cref="Pbkdf2Hasher" /> class.
        /// </summary>
        public Pbkdf2Hasher(Pbkdf2HasherOptions options)
        {
            hasherOptions = options ?? throw new ArgumentNullException(nameof(options));
        }

        public (string salt, string hashedPassword) HashPassword(string password)
        {
            return HashPassword(password, saltBytes: null);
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

            // Only segments 1 to 3 are read and the version segment is ignored, so "v2" and "v3"
            // salts are both accepted; a salt with fewer than four segments, such as one without
            // any '$', is rejected.
            string[] saltAndHashParts = salt.Split('$');
            if (saltAndHashParts.Length < 4)
            {
                throw new ArgumentException("Invalid salt/hash to validate password.", nameof(salt));
            }

            if (!int.TryParse(saltAndHashParts[1], out var keyLength))
            {
                throw new ArgumentException("Invalid salt/hash to validate password.", nameof(salt));
            }

            if (!int.TryParse(saltAndHashParts[2], out var iterationCount))
            {
                throw new ArgumentException("Invalid salt/hash to validate password.", nameof(salt));
            }

            // A malformed Base64 segment makes FromBase64String throw FormatException instead of
            // returning Failed. The PRF is always HMAC-SHA256, matching what HashPassword writes.
            var saltBytes = Convert.FromBase64String(saltAndHashParts[3]);
            string computedHash = Convert.ToBase64String(KeyDerivation.Pbkdf2(
                  password: password,
                  salt: saltBytes,
                  prf: KeyDerivationPrf.HMACSHA256,
                  iterationCount: iterationCount,
                  numBytesRequested: keyLength));
            // Both sides are Base64 text, so the encoded strings are compared; a length difference
            // fails at once.
            if (!FixedTimeEquals(computedHash, hashedPassword))
            {
                return PasswordVerificationResult.Failed;
            }

            // SaltSize is not compared, so only a change in key length or iteration count triggers
            // a rehash; e.g. a stored "v2$32$5000$..." checked under the default 10000 iterations
            // yields SuccessRehashNeeded.
            if (hasherOptions.IterationCount != iterationCount || hasherOptions.KeyLength != keyLength)
            {
                return PasswordVerificationResult.SuccessRehashNeeded;

            }

            return PasswordVerificationResult.Success;
        }
        /// <summary>
        /// Two instances are equal when their iteration count and key length match, which lets the
        /// proxy tell whether a stored hash used the preferred settings.
        /// </summary>
        public bool Equals(IPasswordHasher other)
        {
            if (!(other is Pbkdf2Hasher pbkdf2Hasher))
            {
                return false;
            }

            return hasherOptions.IterationCount == pbkdf2Hasher.hasherOptions.IterationCount && hasherOptions.KeyLength == pbkdf2Hasher.hasherOptions.KeyLength;
        }

        /// <summary>
        /// A null saltBytes means generate a fresh salt of SaltSize bytes from the options'
        /// generator; a caller-supplied array is used as given, whatever its length.
        /// </summary>
        internal (string salt, string hashedPassword) HashPassword(string password, byte[] saltBytes)
        {
            if (password is null)
            {
                throw new ArgumentNullException(nameof(password));
            }

            // Produce a version 2 text salt
            // => v2$KeyLength(bytes)$IterationCount$SaltBase64
            if (saltBytes is null)
            {
                saltBytes = new byte[hasherOptions.SaltSize];
                hasherOptions.Rng.GetBytes(saltBytes);
            }

            var prf = KeyDerivationPrf.HMACSHA256; //For legacy Net Core Identity purpose
            var hashBytes = KeyDerivation.Pbkdf2(password, saltBytes, prf, hasherOptions.IterationCount, hasherOptions.KeyLength);
            // With the defaults (16-byte salt, 32-byte key, 10000 iterations) this gives
            // "v2$32$10000$" followed by 24 Base64 characters, and the hash string is 44
            // characters long.
            var salt = string.Join("$", "v2", hasherOptions.KeyLength, hasherOptions.IterationCount, Convert.ToBase64String(saltBytes));
            var hashedPassword = Convert.ToBase64String(hashBytes);
            return (salt, hashedPassword);

        }

        /// <summary>
        /// XORs each character pair and ORs the bits into one accumulator, so the loop covers the
        /// full length wherever the first mismatch is; any nonzero bit means the strings differ.
        /// </summary>
        private static bool FixedTimeEquals(string left, string right)
        {
            if (left is null || right is null || left.Length != right.Length)
            {
                return false;
            }

            int difference = 0;
            for (int i = 0; i < left.Length; i++)
            {
                difference |= left[i] ^ right[i];
            }

            return difference == 0;
        }
    }
}
