using JalneTec.PasswordManager.Interfaces;
using System;
using System.Security.Cryptography;
using System.Text;

namespace JalneTec.PasswordManager.HasherAlgorithms
{
    /// <summary>
    /// This implementation is not recommended.
    /// </summary>
    public class SHA1Hasher : IPasswordHasher
    {
        public (string salt, string hashedPassword) HashPassword(string password)
        {
            throw new NotImplementedException("This version of `SHA1` hashing is deprecated and treated as Weak Cryptographic Algorithms.");
        }

        /// <summary>
        /// Hashes password followed by salt as UTF-8 and compares Base64 SHA-1 output. Null
        /// arguments are not checked: a null password or salt concatenates as empty, and a null
        /// hashedPassword returns Failed.
        /// </summary>
        public PasswordVerificationResult VerifyHashedPassword(string password, string salt, string hashedPassword)
        {
            // Order matters: password comes before salt, the same as UnsafeHashPassword.
            var combined = password + salt;
            using var sha1 = new SHA1CryptoServiceProvider();
            var combinedBytes = Encoding.UTF8.GetBytes(combined);
            return FixedTimeEquals(Convert.ToBase64String(sha1.ComputeHash(combinedBytes)), hashedPassword) ? PasswordVerificationResult.Success : PasswordVerificationResult.Failed;
        }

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


        /// <summary>
        /// All instances hold no state, so any two are equal.
        /// </summary>
        public bool Equals(IPasswordHasher other)
        {
            return other is SHA1Hasher;
        }


        /// <summary>
        /// Unsafely hashes a user's password from the given salt, password, and hashing algorithm. Doesn't tote any potentional
        /// hashing methods supported by the library itself.
        /// This helper method was introduced to ease the executions of password related operations anytime we need to convert 
        /// into SHA1 password and the hashes it into other algorithms, such as PBKDF2 password hashing.
        /// </summary>
        /// <param name="password"></param>
        /// <param name="salt"></param>
        /// <returns></returns>
        public string UnsafeHashPassword(string password, string salt)
        {
            if (password is null)
            {
                throw new ArgumentNullException(nameof(password));
            }

            if (salt is null)
            {
                throw new ArgumentNullException(nameof(salt));
            }

            using var sha1 = new SHA1CryptoServiceProvider();
            var combined = password + salt;
            var combinedBytes = Encoding.UTF8.GetBytes(combined);
            return Convert.ToBase64String(sha1.ComputeHash(combinedBytes));
        }
    }
}
