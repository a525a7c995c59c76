using System.Security.Cryptography;

namespace JalneTec.PasswordManager.HasherAlgorithms
{
    /// <summary>
    /// Defaults: a 16-byte salt, a 32-byte key and 10000 iterations, giving the salt text
    /// "v2$32$10000$" followed by the Base64 salt.
    /// </summary>
    public class Pbkdf2HasherOptions
    {

        public Pbkdf2HasherOptions()
        {
            Rng = RandomNumberGenerator.Create();
            SaltSize = 16;
            // Written into each stored salt, so changing it only makes existing hashes report
            // SuccessRehashNeeded rather than fail.
            KeyLength = 32;
            IterationCount = 10000;
        }

        /// <summary>
        /// Random number generator to generate hashing salt.
        /// </summary>
        public RandomNumberGenerator Rng { get; set; }
        /// <summary>
        /// Length of salt used in generating hashing password.
        /// </summary>
        public int SaltSize { get; set; }

        /// <summary>
        /// Length of key to be derived from pbkdf2
        /// </summary>
        public int KeyLength { get; set; }

        /// <summary>
        /// Represents the number of iterations used when generating the
        /// hash using PBKDF2. Defaults to 10000.
        /// </summary>
        public int IterationCount { get; set; }
    }
}
