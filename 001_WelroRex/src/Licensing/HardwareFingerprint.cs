using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace WelroRex.Licensing
{
    /// <summary>
    /// Lisansın bağlandığı makine kimliği. İşletim sisteminin sakladığı makine kimliğinden (yoksa makine adından)
    /// türetilir; aynı makinede her zaman aynı değeri verir ve hata fırlatmaz.
    /// </summary>
    public static class HardwareFingerprint
    {
        /// <summary>
        /// Cached for the life of the process. Concurrent first calls each compute the same value.
        /// </summary>
        private static string _machineId;

        public static string GetMachineId()
        {
            if (_machineId != null)
                return _machineId;

            string source = null;
            // The first file with non-empty content wins. Read errors are ignored and the next
            // path is tried.
            foreach (var path in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
            {
                try
                {
                    if (File.Exists(path))
                        source = File.ReadAllText(path).Trim();
                }
                catch { }
                if (!string.IsNullOrEmpty(source))
                    break;
            }
            if (string.IsNullOrEmpty(source))
                source = Environment.MachineName;

            using (var sha = SHA256.Create())
            {
                // Changing this prefix changes every machine ID, so stored MachineId values would
                // no longer match.
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes("WelroRex|" + source));
                // The first 16 of the 32 hash bytes become 32 uppercase hex characters.
                _machineId = BitConverter.ToString(hash, 0, 16).Replace("-", "");
            }
            return _machineId;
        }
    }
}
