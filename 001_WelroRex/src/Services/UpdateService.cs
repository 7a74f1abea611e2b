/*
 * Checks a remote JSON manifest for a newer release, downloads and verifies the update package,
 * then starts a separate updater process and closes the app. CheckForUpdateAsync fetches and
 * parses the manifest and marks whether its version is newer. CheckForUpdateWithLicenseAsync adds
 * the license limit on top and reduces the outcome to one status. A caller then passes the
 * returned UpdateInfo to DownloadUpdateAsync, and the resulting zip path to LaunchUpdaterAndExit,
 * in that order. Progress and status text flow out through two events that callers subscribe to
 * before starting.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows.Forms;
using WelroRex.Helpers;
using WelroRex.Licensing;
using Newtonsoft.Json;

namespace WelroRex.Services
{
    /// <summary>
    /// The manifest address, temp folder and updater name are static, so every instance shares the
    /// same download folder; only event subscribers belong to an instance.
    /// </summary>
    public class UpdateService
    {
        // Adres App.config'deki "UpdateInfoUrl" ayarıdır, yoksa güncelleme sunucusunun kendi adresi.
        private const string DefaultUpdateInfoUrl = "https://updates.example/api/update-info.json";
        /// <summary>
        /// Evaluated on each access; the built-in address is used only when the setting is absent,
        /// not when it is present but empty.
        /// </summary>
        private static string UpdateInfoUrl => ConfigurationManager.AppSettings["UpdateInfoUrl"] ?? DefaultUpdateInfoUrl;

        // Geçici indirme dizini
        private static readonly string TempDir = Path.Combine(Path.GetTempPath(), "WelroRexUpdate");
        // Updater EXE her zaman uygulamanın kurulu dizininden çalıştırılır
        private static readonly string UpdaterExeName = "WelroRex.Updater.exe";

        /// <summary>
        /// Relays WebClient's download percentage while DownloadUpdateAsync runs.
        /// </summary>
        public event Action<int> DownloadProgressChanged;
        /// <summary>
        /// Raised at the start of checking, downloading and hash verification.
        /// </summary>
        public event Action<string> StatusChanged;

        // ================================================================
        // GÜNCELLEME KONTROLÜ
        // ================================================================

        public async Task<UpdateInfo> CheckForUpdateAsync()
        {
            // Any exception inside, including network and JSON errors, is logged as a warning and
            // turned into null, so callers see every failure the same way.
            try
            {
                StatusChanged?.Invoke("Güncelleme kontrol ediliyor...");
                using (var client = new WebClient())
                {
                    client.Encoding = System.Text.Encoding.UTF8;
                    client.Headers.Add("User-Agent", "WelroRex/" + Application.ProductVersion);
                    string json = await client.DownloadStringTaskAsync(UpdateInfoUrl);
                    // A response body of literal null deserializes to null and is treated like a
                    // failed check.
                    var info = JsonConvert.DeserializeObject<UpdateInfo>(json);
                    if (info == null) return null;

                    string currentVersion = Application.ProductVersion;
                    // A positive result from CompareVersions sets IsNewerVersion; zero or negative
                    // leaves it false.
                    info.IsNewerVersion = LicenseManager.CompareVersions(info.LatestVersion, currentVersion) > 0;
                    return info;
                }
            }
            catch (Exception ex)
            {
                AppLogger.Warning("UpdateService.CheckForUpdate", "Güncelleme kontrolü başarısız: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Güncelleme kontrolü yapar + lisans versiyon limitini doğrular.
        /// Sonuç LicenseManager.Current.MaxVersion'a göre değerlendirilir.
        /// </summary>
        public async Task<UpdateCheckResult> CheckForUpdateWithLicenseAsync()
        {
            UpdateCheckResult result = new UpdateCheckResult();

            // The checks run in a fixed order (failed fetch, not newer, license limit), so a
            // license problem is reported only when a newer version actually exists.
            UpdateInfo info = await CheckForUpdateAsync();
            if (info == null)
            {
                result.Status = UpdateCheckStatus.CheckFailed;
                return result;
            }

            result.UpdateInfo = info;

            if (!info.IsNewerVersion)
            {
                result.Status = UpdateCheckStatus.UpToDate;
                return result;
            }

            if (!LicenseManager.IsUpdateAllowed(info.LatestVersion))
            {
                result.Status = UpdateCheckStatus.LicenseNotSufficient;
                // MaxAllowedVersion is filled only for this status and stays null when no current
                // license is loaded.
                result.MaxAllowedVersion = LicenseManager.Current?.MaxVersion;
                return result;
            }

            result.Status = UpdateCheckStatus.UpdateAvailable;
            return result;
        }

        // ================================================================
        // İNDİRME VE HAZIRLAMA
        // ================================================================

        /// <summary>
        /// Güncelleme paketini indirir ve indirilen dosyanın yolunu döndürür.
        /// </summary>
        public async Task<string> DownloadUpdateAsync(UpdateInfo info)
        {
            // A null info and an empty URL are both rejected with the same exception.
            if (string.IsNullOrEmpty(info?.DownloadUrl))
                throw new InvalidOperationException("İndirme URL'i bulunamadı.");

            StatusChanged?.Invoke("Güncelleme indiriliyor...");

            // Geçici dizini hazırla
            if (Directory.Exists(TempDir))
                Directory.Delete(TempDir, recursive: true);
            // Wiping the folder first means only the newest package sits there; if a file in it is
            // locked, the delete throws before any download starts.
            Directory.CreateDirectory(TempDir);

            // The version goes into the name unchanged, e.g. 2.1.0 gives WelroRex-2.1.0.zip.
            string zipPath = Path.Combine(TempDir, "WelroRex-" + info.LatestVersion + ".zip");

            using (var client = new WebClient())
            {
                client.Headers.Add("User-Agent", "WelroRex/" + Application.ProductVersion);
                client.DownloadProgressChanged += (s, e) =>
                {
                    DownloadProgressChanged?.Invoke(e.ProgressPercentage);
                };
                // Download failures propagate to the caller here, unlike the check, which returns
                // null.
                await client.DownloadFileTaskAsync(info.DownloadUrl, zipPath);
            }

            // Hash doğrulaması (varsa)
            if (!string.IsNullOrEmpty(info.Sha256Hash))
            {
                // When the manifest gives no hash, this block is skipped and the file is returned
                // unchecked. The comparison ignores case because ComputeFileHash yields lowercase
                // hex while the manifest may use either case.
                StatusChanged?.Invoke("Dosya doğrulanıyor...");
                string actualHash = ComputeFileHash(zipPath);
                if (!string.Equals(actualHash, info.Sha256Hash, StringComparison.OrdinalIgnoreCase))
                {
                    // The mismatched package is deleted before throwing so it is not left in the
                    // temp folder.
                    File.Delete(zipPath);
                    throw new InvalidOperationException("İndirilen dosyanın hash değeri eşleşmiyor. Dosya bozuk olabilir.");
                }
            }

            return zipPath;
        }

        /// <summary>
        /// Updater'ı başlatır ve WelroRex'i kapatır.
        /// </summary>
        public void LaunchUpdaterAndExit(string zipPath)
        {
            // Trailing separators are trimmed because the path is wrapped in quotes below; under
            // the usual Windows argument parsing, a final backslash would escape the closing quote
            // and merge it with the next argument.
            string installDir  = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string updaterPath = Path.Combine(installDir, UpdaterExeName);

            if (!File.Exists(updaterPath))
                throw new FileNotFoundException($"{UpdaterExeName} bulunamadı: {updaterPath}");

            // Updater'ı kurulu dizinden, doğru yollarla başlat
            string appExePath = Application.ExecutablePath;

            // Three quoted arguments are passed in this order: zip path, install directory,
            // running executable path.
            ProcessStartInfo psi = new ProcessStartInfo
            {
                FileName        = updaterPath,
                Arguments       = $"\"{zipPath}\" \"{installDir}\" \"{appExePath}\"",
                UseShellExecute = true
            };

            Process.Start(psi);
            // Exit is requested only after the updater has started, so if Start throws, the app
            // keeps running.
            Application.Exit();
        }

        // ================================================================
        // YARDIMCI
        // ================================================================

        private static string ComputeFileHash(string filePath)
        {
            using (var sha = SHA256.Create())
            using (var stream = File.OpenRead(filePath))
            {
                byte[] hash = sha.ComputeHash(stream);
                // BitConverter gives pairs like "AB-3F"; removing dashes and lowercasing yields a
                // 64-character lowercase hex string for SHA-256.
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }
    }

    // ================================================================
    // MODELLER
    // ================================================================

    public class UpdateInfo
    {
        public string  LatestVersion         { get; set; }
        public string  DownloadUrl           { get; set; }
        public string  ReleaseNotes          { get; set; }
        public bool    IsRequired            { get; set; }
        public string  MinRequiredVersion    { get; set; }
        public string  Sha256Hash            { get; set; }   // ZIP'in SHA256 hash değeri
        public string[] SqlMigrationsIncluded { get; set; }  // Pakete dahil SQL dosyaları (bilgi)
        /// <summary>
        /// Kept out of JSON because it is computed locally, set only by CheckForUpdateAsync.
        /// </summary>
        [JsonIgnore]
        public bool    IsNewerVersion        { get; set; }
    }

    /// <summary>
    /// UpdateInfo is null when the check failed; MaxAllowedVersion is set only for a license
    /// shortfall.
    /// </summary>
    public class UpdateCheckResult
    {
        public UpdateCheckStatus Status { get; set; }
        public UpdateInfo UpdateInfo { get; set; }
        public string MaxAllowedVersion { get; set; }
    }
}
