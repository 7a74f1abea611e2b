using System;
using System.Collections.Generic;

namespace WelroRex.Licensing
{
    /// <summary>
    /// Lisans dosyasının (license.lic) içeriği. Signature, LicenseManager.BuildPayload alanları üzerinden
    /// sunucuda RSA ile (trial için yerelde HMAC ile) hesaplanır.
    /// </summary>
    public class LicenseInfo
    {
        /// <summary>
        /// OnlineLicenseClient deserializes server JSON into this type by property name, so
        /// renaming a property drops that field.
        /// </summary>
        public string LicenseId { get; set; }
        public string LicenseeCompany { get; set; }
        public LicenseType LicenseType { get; set; }
        public string MachineId { get; set; }
        public DateTime IssuedDate { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public int MaxUsers { get; set; }
        public int MaxConcurrentUsers { get; set; }
        /// <summary>
        /// LicenseModuleMap.IsModuleAllowed treats a null or empty list as all modules.
        /// </summary>
        public List<string> Modules { get; set; }
        public string MaxVersion { get; set; }
        public string Signature { get; set; }
    }
}
