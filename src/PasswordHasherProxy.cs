/*
 * Routes hashing and verification across several hashers. New hashes always come from the
 * preferred hasher, while verification picks a hasher by the stored salt's first '$' segment, such
 * as "v2" or "v3". A successful check by a hasher that is not Equal to the preferred one becomes
 * SuccessRehashNeeded, which signals that the stored hash can be moved to the preferred scheme.
 */
using JalneTec.PasswordManager.Interfaces;
using System;

namespace JalneTec.PasswordManager
{
    public class PasswordHasherProxy : IPasswordHasher
    {
        private readonly IPasswordHasherOptions passwordHasherOptions;

        public PasswordHasherProxy(IPasswordHasherOptions options)
        {
            passwordHasherOptions = options ?? throw new ArgumentNullException(nameof(options));
        }

        public (string salt, string hashedPassword) HashPassword(string password)
        {
            if (password is null)
            {
                throw new ArgumentNullException(nameof(password));
            }
            return passwordHasherOptions.PreferredHasher.HashPassword(password);

        }

        public PasswordVerificationResult VerifyHashedPassword(string password, string persistedSalt, string hashedPassword)
        {
            if (password is null)
            {
                throw new ArgumentNullException(nameof(password));
            }

            if (persistedSalt is null)
            {
                throw new ArgumentNullException(nameof(persistedSalt));
            }

            if (hashedPassword is null)
            {
                throw new ArgumentNullException(nameof(hashedPassword));
            }

            var passwordHasher = GetPasswordHasher(persistedSalt);
            if (passwordHasher is null)
            {
                throw new ArgumentException("Unable to extract `IPasswordHasher` from the given salt.");
            }

            var verificationResult = passwordHasher.VerifyHashedPassword(password, persistedSalt, hashedPassword);
            // Failed and rehash results are returned as they are; only a plain Success is checked
            // against the preferred hasher.
            if (verificationResult == PasswordVerificationResult.Failed || verificationResult == PasswordVerificationResult.SuccessRehashNeeded)
            {
                return verificationResult;
            }

            // Uses the looked-up hasher's Equals; e.g. a Pbkdf2Hasher with 5000 iterations
            // compared with a preferred one using 10000 gives a rehash even though the password
            // verified.
            if (!passwordHasher.Equals(passwordHasherOptions.PreferredHasher))
            {
                return PasswordVerificationResult.SuccessRehashNeeded;
            }

            return verificationResult;
        }
        public bool Equals(IPasswordHasher other)
        {
            return other is PasswordHasherProxy;
        }

        private IPasswordHasher GetPasswordHasher(string persistedSalt)
        {
            var saltAndHashParts = persistedSalt.Split('$');

            // A salt with no '$', including an empty one, is routed to the "v1" entry; the indexer
            // throws KeyNotFoundException if that key is absent.
            if (saltAndHashParts.Length == 1)//its v1 Hash
            {
                return passwordHasherOptions.PasswordHasherCollection["v1"];
            }

            // An unknown prefix returns null, which VerifyHashedPassword turns into an
            // ArgumentException.
            if(!passwordHasherOptions.PasswordHasherCollection.ContainsKey(saltAndHashParts[0]))
            {
                return null;
            }

            return passwordHasherOptions.PasswordHasherCollection[saltAndHashParts[0]];
        }
    }

    public enum PasswordVerificationResult
    {
        Failed,
        Success,
        SuccessRehashNeeded
    }
}
