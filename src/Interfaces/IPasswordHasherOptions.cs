/*
 * Exposes the hasher used for new hashes and the hashers keyed by salt prefix.
 */
using System.Collections.Generic;

namespace JalneTec.PasswordManager.Interfaces
{
    public interface IPasswordHasherOptions
    {
        IPasswordHasher PreferredHasher { get; }

        IDictionary<string, IPasswordHasher> PasswordHasherCollection { get; }

    }
}
