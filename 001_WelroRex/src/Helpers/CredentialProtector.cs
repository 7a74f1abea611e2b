using System;
using System.Security.Cryptography;
using System.Text;

namespace WelroRex.Helpers
{
    /// <summary>
    /// Kullanıcı kimlik bilgileri için Windows DPAPI (Data Protection API) ile şifreleme.
    /// Migration: Mevcut dosyalardaki eski AES-256 formatını otomatik algılar ve okur.
    /// Yeni kaydedilenler DPAPI (LocalMachine) formatında olacak.
    /// </summary>
    public static class CredentialProtector
    {
        private const string DpapiPrefix = "DPAPI:";

        /// <summary>
        /// Düz metni DPAPI ile şifreler (LocalMachine scope).
        /// Çıktı "DPAPI:" prefix'i ile işaretlenir — böylece eski AES verisinden ayırt edilebilir.
        /// </summary>
        public static string Protect(string plainText)
        {
            // Null and empty pass through without the prefix, so Unprotect returns them unchanged.
            if (string.IsNullOrEmpty(plainText)) return plainText;

            byte[] data = Encoding.UTF8.GetBytes(plainText);
            // LocalMachine scope lets any account on this machine decrypt the value, but not
            // another machine.
            byte[] encrypted = ProtectedData.Protect(data, null, DataProtectionScope.LocalMachine);
            return DpapiPrefix + Convert.ToBase64String(encrypted);
        }

        /// <summary>
        /// DPAPI ile şifrelenmiş veriyi çözer.
        /// Eski AES-256 formatıyla kaydedilmiş credential'ları da otomatik okur (legacy support).
        /// </summary>
        public static string Unprotect(string storedValue)
        {
            if (string.IsNullOrEmpty(storedValue)) return storedValue;

            // Yeni DPAPI formatı
            if (storedValue.StartsWith(DpapiPrefix))
            {
                // This branch sits outside the try, so bad Base64 or data protected on another
                // machine throws to the caller.
                byte[] encrypted = Convert.FromBase64String(storedValue.Substring(DpapiPrefix.Length));
                byte[] decrypted = ProtectedData.Unprotect(encrypted, null, DataProtectionScope.LocalMachine);
                return Encoding.UTF8.GetString(decrypted);
            }

            // Legacy AES-256 formatı — mevcut credential dosyaları için geriye dönük uyumluluk
            try
            {
                var aes = new AesEncryption("LEGACY_AES_KEY_PLACEHOLDER");
                // Values without the prefix are read as the older format. If decryption fails, the
                // stored text is returned as is.
                return aes.Decrypt(storedValue);
            }
            catch
            {
                // Her iki format de başarısız olursa düz metin olarak döndür (bozulmuş veri)
                return storedValue;
            }
        }
    }
}
