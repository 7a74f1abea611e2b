/*
 * Hashes passwords with PBKDF2-SHA256 over 100,000 iterations and a random 16-byte salt, and
 * stores the Base64 form of the salt followed by the 32-byte hash. Verification splits the stored
 * value back into salt and hash, derives the hash again from the input and compares the two.
 * Malformed input returns false rather than throwing. VerifyPasswordWithMigration also accepts
 * stored plaintext and sets needsRehash so the caller can replace it with HashPassword.
 */
using System;
using System.Security.Cryptography;

namespace WelroRex.Core.Helpers
{
    public static class PasswordHelper
    {
        private const int SaltSize = 16;
        private const int HashSize = 32;
        /// <summary>
        /// The iteration count is not stored with the hash, so changing it makes every existing
        /// hash fail verification.
        /// </summary>
        private const int Iterations = 100000;
        /// <summary>
        /// This must equal SaltSize + HashSize, because both hashing and verification rely on this
        /// byte layout.
        /// </summary>
        private const int ExpectedLength = 48; // 16 salt + 32 hash

        /// <summary>
        /// Plain text şifreyi salt + hash olarak hashler
        /// </summary>
        public static string HashPassword(string password)
        {
            using (var rng = new RNGCryptoServiceProvider())
            {
                byte[] salt = new byte[SaltSize];
                rng.GetBytes(salt);

                using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, Iterations, HashAlgorithmName.SHA256))
                {
                    byte[] hash = pbkdf2.GetBytes(HashSize);

                    // Salt + Hash = 48 byte, Base64 encode
                    byte[] hashBytes = new byte[ExpectedLength];
                    // Layout: bytes 0–15 hold the salt and bytes 16–47 hold the hash; 48 bytes
                    // encode to 64 Base64 characters.
                    Buffer.BlockCopy(salt, 0, hashBytes, 0, SaltSize);
                    Buffer.BlockCopy(hash, 0, hashBytes, SaltSize, HashSize);

                    return Convert.ToBase64String(hashBytes);
                }
            }
        }

        /// <summary>
        /// Girilen şifreyi hash ile karşılaştırır
        /// </summary>
        public static bool VerifyPassword(string password, string storedHash)
        {
            try
            {
                byte[] hashBytes = Convert.FromBase64String(storedHash);
                // Any value that does not decode to exactly 48 bytes is rejected before it is
                // sliced.
                if (hashBytes.Length != ExpectedLength)
                    return false;

                byte[] salt = new byte[SaltSize];
                Buffer.BlockCopy(hashBytes, 0, salt, 0, SaltSize);

                using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, Iterations, HashAlgorithmName.SHA256))
                {
                    byte[] testHash = pbkdf2.GetBytes(HashSize);

                    for (int i = 0; i < HashSize; i++)
                    {
                        if (hashBytes[SaltSize + i] != testHash[i])
                            return false;
                    }
                    return true;
                }
            }
            catch
            {
                // A null or non-Base64 storedHash, a null password and any other failure all end
                // here as false.
                return false;
            }
        }

        /// <summary>
        /// Alan DB'deki şifrenin hash olup olmadığını kontrol eder.
        /// </summary>
        public static bool IsHashed(string storedPassword)
        {
            if (string.IsNullOrEmpty(storedPassword))
                return false;
            try
            {
                byte[] bytes = Convert.FromBase64String(storedPassword);
                // Only the decoded length is checked, so a plaintext password made of 64 valid
                // Base64 characters that decode to 48 bytes would be treated as hashed.
                return bytes.Length == ExpectedLength;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Alan DB'deki plain text şifreyi doğrular ve gerektiğinde rehash yapar.
        /// Hem hash'li hem plain text şifreleri destekler (migration desteği).
        /// </summary>
        public static bool VerifyPasswordWithMigration(string inputPassword, string storedPassword, out bool needsRehash)
        {
            needsRehash = false;

            if (IsHashed(storedPassword))
            {
                return VerifyPassword(inputPassword, storedPassword);
            }

            // Plain text — ordinal karşılaştırma
            if (string.Equals(inputPassword, storedPassword, StringComparison.Ordinal))
            {
                // needsRehash becomes true only on a plaintext match; failed matches and hashed
                // values leave it false.
                needsRehash = true;
                return true;
            }

            return false;
        }
    }
}
