/*
 * Produces a Base64 SHA-256 digest of a salt prepended to a password, and compares two
 * equal-length strings by folding together the differences at every position.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Garvovex.JaldaRex.Repo.Utils
{
    public class SecurityUtils
    {
        public string ComputeHashedPassword(string salt, string clearPassword)
        {
            if (string.IsNullOrEmpty(clearPassword))
            {
                // A null or empty password yields null rather than a hash.
                return null;
            }

            var saltedPassword = salt + clearPassword;
            // Encoding.Unicode is UTF-16 little-endian, so each character adds two bytes to the
            // hash input.
            byte[] passwordBytes = Encoding.Unicode.GetBytes(saltedPassword);
            SHA256CryptoServiceProvider cryptoService = new SHA256CryptoServiceProvider();
            byte[] computedHash = cryptoService.ComputeHash(passwordBytes);

            string encodedHash = Convert.ToBase64String(computedHash);
            return encodedHash;
        }

        public static bool ConstantTimeEquals(string a, string b)
        {
            // Unequal lengths throw rather than returning false.
            if (a.Length != b.Length)
            {
                throw new ArgumentException("The length of the strings must match");
            }

            var cmp = 0;

            for (var i = 0; i < a.Length; i++)
            {
                // Each character's XOR is ORed into cmp, so any differing position leaves it
                // nonzero, and the loop never exits early.
                cmp = cmp | a[i] ^ b[i];
            }
            return cmp == 0;
        }
    }
}
