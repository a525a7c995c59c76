/*
 * Builds a password-hashing proxy that hashes new passwords with v2 PBKDF2 and keeps v1 and v3 to
 * verify stored hashes. "hash" prints the salt and hash on separate lines, "verify" prints the
 * verification result, and any other arguments print usage and exit with code 1.
 */
using JalneTec.PasswordManager;
using JalneTec.PasswordManager.HasherAlgorithms;
using JalneTec.PasswordManager.Interfaces;
using System;
using System.Collections.Generic;

var pbkdf2Options = new Pbkdf2HasherOptions();
var preferredHasher = new Pbkdf2Hasher(pbkdf2Options);
// v2 and v3 share one options instance, so both use the same PBKDF2 settings.
var hashers = new Dictionary<string, IPasswordHasher>
{
    ["v1"] = new SHA1Hasher(),
    ["v2"] = preferredHasher,
    ["v3"] = new Pbkdf2OfSHA1Hasher(pbkdf2Options),
};
var proxy = new PasswordHasherProxy(new PasswordHasherOptions(hashers, preferredHasher));

if (args.Length == 2 && args[0] == "hash")
{
    var (salt, hashedPassword) = proxy.HashPassword(args[1]);
    Console.WriteLine(salt);
    Console.WriteLine(hashedPassword);
    return 0;
}

if (args.Length == 4 && args[0] == "verify")
{
    Console.WriteLine(proxy.VerifyHashedPassword(args[1], args[2], args[3]));
    return 0;
}

Console.Error.WriteLine("usage: hash <password> | verify <password> <salt> <hash>");
return 1;
