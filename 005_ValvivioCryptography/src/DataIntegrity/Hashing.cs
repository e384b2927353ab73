/*
 * Produces random Base64 salts and Base64 SHA-512 hashes of UTF-8 text; HashPassword prepends the
 * salt string before hashing.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Valvivio.Cryptography.DataIntegrity
{
    public static class Hashing
    {
        public static string GenerateSalt(int saltSize)
        {
            RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
            byte[] saltBytes = new byte[saltSize];
            rng.GetBytes(saltBytes);
            // n random bytes become 4·ceil(n/3) Base64 characters; for example, 16 bytes give 24.
            return Convert.ToBase64String(saltBytes);
        }

        public static string HashString(string clearData)
        {
            using (SHA512Cng algorithm = new SHA512Cng())
            {
                byte[] clearBytes = Encoding.UTF8.GetBytes(clearData);
                byte[] hashedBytes = algorithm.ComputeHash(clearBytes);
                // SHA-512 yields 64 bytes, which always encode to 88 Base64 characters.
                return Convert.ToBase64String(hashedBytes);
            }
        }

        public static string HashPassword(string clearData, string salt)
        {
            // The salt's Base64 text is hashed, not its raw bytes, so verifying needs the same
            // stored salt string.
            string unhashedData = salt + clearData;
            return HashString(unhashedData);
        }
    }
}
