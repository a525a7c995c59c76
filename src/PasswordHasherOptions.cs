/*
 * Holds a fixed preferred hasher and the caller's dictionary of hashers, and rejects null for
 * either. The dictionary reference is stored as given, so later changes to it are seen by readers.
 * The preferred hasher need not be one of the dictionary's entries.
 */
using JalneTec.PasswordManager.Interfaces;
using System;
using System.Collections.Generic;

namespace JalneTec.PasswordManager
{
    public class PasswordHasherOptions : IPasswordHasherOptions
    {
        /// <summary>
        /// For evolving from hashing algorithms to other algorithms.      
        /// </summary>
        public PasswordHasherOptions(IDictionary<string, IPasswordHasher> hasherCollection, IPasswordHasher preferredHasher)
        {
            PasswordHasherCollection = hasherCollection ?? throw new ArgumentNullException(nameof(hasherCollection));
            PreferredHasher = preferredHasher ?? throw new ArgumentNullException(nameof(preferredHasher));
        }
        public IPasswordHasher PreferredHasher { get; }

        public IDictionary<string, IPasswordHasher> PasswordHasherCollection { get; }
    }
}
