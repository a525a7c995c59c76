using System;

namespace JalneTec.PasswordManager.Interfaces
{
    /// <summary>
    /// Equality tells the proxy whether the hasher that matched is the preferred one.
    /// </summary>
    public interface IPasswordHasher : IEquatable<IPasswordHasher>
    {
        /// <summary>
        /// Generates salt and hashed password
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        (string salt, string hashedPassword) HashPassword(string password);

        /// <summary>
        /// Verifies password with salt and returns whether it meets the desired number of iterations  
        /// </summary>
        /// <param name="providedPassword"></param>
        /// <param name="persistedSalt"></param>
        /// <param name="hashedPassword"></param>
        /// <returns></returns>
        PasswordVerificationResult VerifyHashedPassword(string providedPassword, string persistedSalt, string hashedPassword);

    }
}
