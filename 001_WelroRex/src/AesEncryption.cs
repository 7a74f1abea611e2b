/*
 * Turns a text key into a fixed AES key and IV, then uses them to convert strings to Base64
 * ciphertext and back. Encrypt and Decrypt only round-trip when both instances were built from the
 * same key string.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace WelroRex
{
    public class AesEncryption
    {
        private readonly byte[] key;
        private readonly byte[] iv;

        /// <summary>
        /// A null keyString throws. A short one is padded with spaces, so "abc" becomes 32 bytes
        /// ending in 29 spaces. Multi-byte characters can push the UTF-8 length past 32, and the
        /// extra bytes are cut off.
        /// </summary>
        public AesEncryption(string keyString)
        {
            // Anahtarı 32 byte olarak ayarla
            key = Encoding.UTF8.GetBytes(keyString.PadRight(32).Substring(0, 32)).Take(32).ToArray();

            // IV olarak anahtarın ilk 16 byte’ını kullan
            iv = new byte[16];
            Array.Copy(key, iv, 16);
        }

        public string Encrypt(string plainText)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = iv;

                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        using (StreamWriter writer = new StreamWriter(cs))
                        {
                            writer.Write(plainText);
                        }
                        // Read only after the writer's using block ends, because disposing the
                        // writer flushes the CryptoStream's final padded block. An empty or null
                        // plainText still yields one 16-byte block, which is 24 Base64 characters.
                        return Convert.ToBase64String(ms.ToArray());
                    }
                }
            }
        }

        public string Decrypt(string cipherText)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = iv;

                using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(cipherText)))
                {
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Read))
                    {
                        using (StreamReader reader = new StreamReader(cs))
                        {
                            return reader.ReadToEnd();
                        }
                    }
                }
            }
        }
    }
}
