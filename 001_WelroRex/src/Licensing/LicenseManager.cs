/*
 * Keeps one license per machine in a per-user local data folder and decides whether the
 * application may run. LoadAndVerify first moves a license file dropped next to the executable
 * into that folder. It then checks the signature, the machine id and the expiry date, and
 * publishes the outcome in the shared static Current and Status properties. LoadOrActivateTrial
 * adds a 30-day trial when no license file exists, trying the server first and a locally signed
 * HMAC trial second. CheckOnlineRevocation, CheckVersionRestriction, IsUpdateAllowed and
 * GetTrialDaysRemaining only read Current and Status, so they give meaningful answers only after a
 * load or install has run.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using WelroRex.Helpers;

namespace WelroRex.Licensing
{
    /// <summary>
    /// Lisans dogrulama, aktivasyon ve durum yonetimi (AUTH-01).
    ///
    /// Akis (v2.0 — server-side signing):
    ///  1. Uygulama acilisinda `LicenseManager.LoadAndVerify()` cagrilir
    ///  2. Uygulama dizininde `license.lic` varsa otomatik import edilir (aktivasyon EXE'si tarafindan birakilir)
    ///  3. Sunucu-imzali lisanslar RSA ile dogrulanir (gomulu veya harici public key); trial lisanslar HMAC ile dogrulanir
    ///  4. Online kontrol: trial olmayan lisanslar icin yapilir; trial lisanslar atlanir
    ///  5. Uygulama acilisinda `LoadOrActivateTrial()` kullanilarak lisans yoksa otomatik trial baslatilir
    ///  6. Aktivasyon EXE'si `InstallLicense()` ile lisans kurar (sunucu-imzali)
    ///
    /// Private key ASLA uygulama icinde tasinmaz — sadece sunucuda.
    /// </summary>
    public static class LicenseManager
    {
        /// <summary>
        /// The same name is used for the file dropped beside the executable and for the cached copy
        /// under DataDir.
        /// </summary>
        private const string LicenseFileName = "license.lic";
        /// <summary>
        /// Holds the UTC time of the last successful online check, in round-trip "o" format; only
        /// the grace-period logic in CheckOnlineRevocation reads it.
        /// </summary>
        private const string LastVerifiedFileName = "license.verified";
        /// <summary>
        /// The trial's expiry is the issue date (a UTC date) plus this many days, so a trial issued
        /// on the 10th of a 31-day month expires on the 9th of the next month.
        /// </summary>
        private const int TrialDays = 30;

        public const int TrialRecordLimit = 2000;

        // FALLBACK public key — eger disaridan public.xml yoksa kullanilir.
        // Private key SADECE sunucuda bulunur — uygulama binarisinda arama.
        private const string EmbeddedPublicKey = "<RSAKeyValue><Modulus>pirTc9UN0JQ+IfJKBlRMnO32LAajYRPyOC8qr/ewSr3AXgIW+sNV2AORz0KRSoRSRoiPV4AfcsITyRQiyqbT6AKba61XBTVREj/4HXA9c1BTrRBDtK3x1iqJTEzCf3MMYdmcYc+UUFp7CB8xaI5s8izHUu+GnGvGfnsGVdwA6eZGwPZRYr/8kVbhFFti8uvCvHgpLURzuRzO3myYgTdo5pOFiPcK32azSAEEBp/Rp6/3+WIVMvwiPCQtQafUjiJh8Jg1P7FyFQFyQCZEm6Q7SIRa909ApftcOLAZJ6EGnpVW17ZzzBviXdKx+YDkn2+YZeJjfWmubcLUDfpV9wJV0Q==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>
        /// Used both to read and to write license files. Dates are written as yyyy-MM-dd and enums
        /// as names, which are the same forms BuildPayload signs. Indented formatting only changes
        /// the file text, because the signature covers BuildPayload's compact string and not the
        /// file.
        /// </summary>
        private static readonly JsonSerializerSettings _jsonSettings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            DateFormatString = "yyyy-MM-dd",
            Converters = { new Newtonsoft.Json.Converters.StringEnumConverter() },
            NullValueHandling = NullValueHandling.Include
        };

        /// <summary>
        /// Every path here that sets Status to a value other than Valid also sets Current to null.
        /// A failed InstallLicense leaves both untouched.
        /// </summary>
        public static LicenseInfo Current { get; private set; }
        public static LicenseStatus Status { get; private set; } = LicenseStatus.NotFound;

        /// <summary>
        /// False for an expired or rejected trial, because Current is null whenever Status is not
        /// Valid.
        /// </summary>
        public static bool IsTrial => Current != null && Current.LicenseType == LicenseType.Trial
                                       && Status == LicenseStatus.Valid;

        // ---------------------------------------------------------------
        // Public API
        // ---------------------------------------------------------------

        private static string DataDir
        {
            // The folder is created on every access, so each path built from DataDir can be
            // written to without a separate existence check.
            get
            {
                string dir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "WelroRex");
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
                return dir;
            }
        }

        private static string LicenseFilePath => Path.Combine(DataDir, LicenseFileName);
        private static string LastVerifiedFilePath => Path.Combine(DataDir, LastVerifiedFileName);

        /// <summary>
        /// Public key XML icerigi — once disaridaki public.xml dosyasindan, yoksa gomulu deger.
        /// </summary>
        private static string GetPublicKeyXml()
        {
            try
            {
                // A public.xml beside the executable overrides the embedded key. This also changes
                // the trial HMAC key, because GetTrialHmacKey reads the same XML, so locally made
                // trials stop verifying when the key source changes.
                string extPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "public.xml");
                if (File.Exists(extPath))
                {
                    string ext = File.ReadAllText(extPath, Encoding.UTF8).Trim();
                    // The text is trimmed first. A file that is empty or lacks an RSAKeyValue
                    // element is ignored, and read errors fall through to the embedded key as
                    // well.
                    if (!string.IsNullOrEmpty(ext) && ext.Contains("<RSAKeyValue>"))
                        return ext;
                }
            }
            catch { /* fall through to embedded */ }
            return EmbeddedPublicKey;
        }

        /// <summary>
        /// Lisans yukler ve dogrular. Uygulama acilisinda cagrilmalidir.
        /// </summary>
        public static bool LoadAndVerify()
        {
            // 1. Aktivasyon EXE'si tarafindan birakilan lisans dosyasini otomatik import et
            ImportLicenseFromAppDir();

            // 2. Cache'den lisans yukle + bilgisayar / suresi dogrula
            return LoadFromLocalCache();
        }

        /// <summary>
        /// Uygulama dizininde license.lic varsa DataDir'e kopyalar.
        /// Aktivasyon EXE'si biraktigi lisansi uygulama otomatik import eder.
        /// </summary>
        private static void ImportLicenseFromAppDir()
        {
            try
            {
                // The lookup is in the executable's base directory, not in DataDir.
                string appDir = AppDomain.CurrentDomain.BaseDirectory;
                string activationPath = Path.Combine(appDir, LicenseFileName);

                if (File.Exists(activationPath))
                {
                    string dest = LicenseFilePath;
                    // The copy happens before any verification. A dropped file therefore replaces
                    // the cached license even if it later turns out invalid and the cached one was
                    // valid.
                    File.Copy(activationPath, dest, overwrite: true);
                    AppLogger.Info("LicenseManager", "Lisans dosyasi uygulama dizininden iceri aktarildi: " + activationPath);

                    // Kaynak dosyayi sil (guvenlik)
                    try { File.Delete(activationPath); } catch { }
                }
            }
            catch (Exception ex)
            {
                // Import failures are only logged, and LoadAndVerify goes on with whatever cached
                // file already exists.
                AppLogger.Warning("LicenseManager", "Lisans import hatasi: " + ex.Message);
            }
        }

        /// <summary>
        /// Lisans dosyasindan yukler ve dogrular.
        /// </summary>
        private static bool LoadFromLocalCache()
        {
            // This is the only place that yields NotFound. LoadOrActivateTrial starts a trial only
            // for this status.
            if (!File.Exists(LicenseFilePath))
            {
                Status = LicenseStatus.NotFound;
                Current = null;
                return false;
            }

            try
            {
                string json = File.ReadAllText(LicenseFilePath, Encoding.UTF8);
                // Deserialization can return null, for example when the file holds only "null".
                // Verify turns that into Tampered.
                var info = JsonConvert.DeserializeObject<LicenseInfo>(json, _jsonSettings);
                var status = Verify(info);
                // Expired, MachineMismatch and InvalidSignature are kept as the status. None of
                // them leads LoadOrActivateTrial to start a new trial.
                if (status != LicenseStatus.Valid)
                {
                    Status = status;
                    Current = null;
                    return false;
                }

                Current = info;
                Status = LicenseStatus.Valid;
                AppLogger.Info("LicenseManager", $"Lisans yuklendi: {info.LicenseType} | {info.LicenseeCompany}");
                return true;
            }
            catch (Exception ex)
            {
                // Unreadable files, malformed JSON and unparsable dates all become Tampered, which
                // also keeps a new trial from being started automatically.
                AppLogger.Error("LicenseManager.LoadFromLocalCache", ex);
                Status = LicenseStatus.Tampered;
                Current = null;
                return false;
            }
        }

        /// <summary>
        /// Lisans yoksa trial olusturur, varsa dogrular. DB acilisindan sonra cagrilmalidir.
        /// </summary>
        public static bool LoadOrActivateTrial()
        {
            // A valid cached or imported license wins, and no trial is created.
            if (LoadAndVerify())
                return true;

            // Lisans yok veya gecersiz — otomatik trial baslat
            if (Status == LicenseStatus.NotFound)
            {
                string err;
                // ActivateTrial overwrites the license file. It is reached only when no file
                // existed, so an expired trial is never silently renewed here.
                if (ActivateTrial(out err))
                {
                    AppLogger.Info("LicenseManager", "Lisans bulunamadi, otomatik trial modu baslatildi.");
                    return true;
                }
                AppLogger.Warning("LicenseManager", "Otomatik trial baslatilamadi: " + err);
            }

            return false;
        }

        /// <summary>
        /// Online lisans kontrolu — arka planda cagrilir, uygulama baslamasini engellemez.
        /// </summary>
        public static void CheckOnlineRevocation()
        {
            // Runs only after a successful load or install. Otherwise Current is null and there is
            // nothing to check.
            if (Current == null || Status != LicenseStatus.Valid)
                return;

            // Trial lisansta online kontrol yok; expiry kontrolu zaten Verify()'da var.
            if (Current.LicenseType == LicenseType.Trial)
                return;

            try
            {
                // Only a null versus non-null result is used; the fetched content is not compared
                // with Current.
                var result = OnlineLicenseClient.FetchLicense(Current.MachineId);
                if (result != null)
                {
                    // Online erisim var — son dogrulama tarihini guncelle
                    SaveLastVerifiedDate(DateTime.UtcNow);
                    AppLogger.Info("LicenseManager", "Online lisans dogrulamasi basarili.");
                }
                else
                {
                    // Online erisim yok — offline erisim period dolmus mu
                    var lastVerified = GetLastVerifiedDate();
                    // If no last-verified record exists, this branch falls through to revocation
                    // at once. The exception path below instead starts the grace period.
                    if (lastVerified.HasValue && OnlineLicenseClient.IsWithinGracePeriod(lastVerified.Value))
                    {
                        // The figure uses its own 7-day window, separate from
                        // IsWithinGracePeriod's rule, and the cast truncates. For example, if the
                        // last check was 2.5 days ago, 7 - 2.5 = 4.5, which becomes 4.
                        var daysLeft = (int)(7 - (DateTime.UtcNow - lastVerified.Value).TotalDays);
                        AppLogger.Warning("LicenseManager",
                            $"Online dogrulama basarisiz, grace period: {daysLeft} gun kaldi.");
                    }
                    else
                    {
                        AppLogger.Warning("LicenseManager",
                            "Lisans online dogrulanamadi ve grace period doldu. Lisans iptal ediliyor.");
                        // Revocation changes only the in-memory state. The license file stays, so
                        // the next LoadAndVerify accepts it again.
                        Status = LicenseStatus.Tampered;
                        Current = null;
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception the license is never revoked. An expired grace period with an
                // existing record leaves the state unchanged.
                AppLogger.Warning("LicenseManager", "Online kontrol basarisiz: " + ex.Message);
                // Online hata — grace period kontrol et
                var lastVerified = GetLastVerifiedDate();
                if (lastVerified.HasValue && OnlineLicenseClient.IsWithinGracePeriod(lastVerified.Value))
                {
                    // Grace period icinde — normal devam
                }
                else if (!lastVerified.HasValue)
                {
                    // Ilk calistirma, grace period baslat
                    SaveLastVerifiedDate(DateTime.UtcNow);
                    // The first failure with no record writes the current time, which starts the
                    // grace clock from now.
                    AppLogger.Info("LicenseManager", "Ilk calistirma, grace period baslatildi.");
                }
            }
        }

        /// <summary>
        /// Lisans max versiyonu kontrol eder (MOD-13).
        /// </summary>
        public static bool CheckVersionRestriction(string currentVersion)
        {
            // A version check fails closed when no valid license is loaded.
            if (Current == null || Status != LicenseStatus.Valid)
                return false;

            // Trial lisansta versiyon kisitlamasi yok
            if (Current.LicenseType == LicenseType.Trial)
                return true;

            // Licenses without MaxVersion have no version limit.
            if (string.IsNullOrEmpty(Current.MaxVersion))
                return true; // Kisitlama yok

            // Versions are compared numerically by segment. For example, the current version 2.4.1
            // against a maximum of 2.4 compares 1 with a padded 0, so the result is above the
            // maximum and the check is refused.
            if (CompareVersions(currentVersion, Current.MaxVersion) > 0)
            {
                AppLogger.Warning("LicenseManager",
                    $"Lisans versiyon kisitlamasi: mevcut={currentVersion}, maks={Current.MaxVersion}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the license file without looking at any existing one, so calling it directly
        /// replaces a paid license or restarts a trial.
        /// </summary>
        public static bool ActivateTrial(out string errorMessage)
        {
            errorMessage = null;
            try
            {
                // The trial is bound to this machine id, which Verify compares on every later
                // load.
                string machineId = HardwareFingerprint.GetMachineId();

                // 1) Sunucu-tarafı imzalı trial almayi dene
                var serverTrial = OnlineLicenseClient.RequestTrial(machineId);
                // A server trial is saved and marked Valid without calling Verify here. It is
                // checked only at the next load, through whichever branch of Verify its
                // LicenseType selects.
                if (serverTrial != null)
                {
                    var json = JsonConvert.SerializeObject(serverTrial, _jsonSettings);
                    File.WriteAllText(LicenseFilePath, json, Encoding.UTF8);
                    Current = serverTrial;
                    Status = LicenseStatus.Valid;
                    AppLogger.Info("LicenseManager", "Server-side trial aktivasyonu basarili.");
                    return true;
                }

                // 2) Fallback: Trial lisansi yerelde HMAC ile olustur
                //    Trial icin RSA private key gomulmez — HMAC kullanilir.
                //    Boylece sunucu erisilemezse de uygulama offline olarak calismaya devam eder.
                var trial = new LicenseInfo
                {
                    LicenseId = Guid.NewGuid().ToString("D"),
                    LicenseeCompany = "(Trial)",
                    LicenseType = LicenseType.Trial,
                    MachineId = machineId,
                    IssuedDate = DateTime.UtcNow.Date,
                    ExpiryDate = DateTime.UtcNow.Date.AddDays(TrialDays),
                    MaxUsers = 1,
                    MaxConcurrentUsers = 1,
                    Modules = new List<string> { "Base", "Finance", "EDocument", "POS", "Reports" },
                };

                // Signing must come after every field is set, because any later change alters
                // BuildPayload's output. MaxVersion stays null, so it is not part of this payload.
                trial.Signature = ComputeTrialHmac(trial);

                var settings = _jsonSettings;
                var localJson = JsonConvert.SerializeObject(trial, settings);
                File.WriteAllText(LicenseFilePath, localJson, Encoding.UTF8);
                // These are set directly, matching what LoadFromLocalCache would produce on the
                // next start.
                Current = trial;
                Status = LicenseStatus.Valid;
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including the server call, the machine id or the file write, is
                // reported through errorMessage and leaves Current and Status unchanged.
                AppLogger.Error("LicenseManager.ActivateTrial", ex);
                errorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Harici aktivasyon CLI / GUI uygulamasindan lisans kurmak icin.
        /// Calisma zamaninda bile yeni lisans yuklenir, Current guncellenir.
        /// </summary>
        public static bool InstallLicense(string licenseJson, out LicenseStatus resultStatus, out string errorMessage)
        {
            errorMessage = null;
            // This default stays for the exception paths, including malformed JSON.
            resultStatus = LicenseStatus.InvalidSignature;
            try
            {
                // The same settings as LoadFromLocalCache, so an installed license is parsed
                // exactly as it will be parsed on the next start.
                var info = JsonConvert.DeserializeObject<LicenseInfo>(licenseJson, _jsonSettings);
                var status = Verify(info);
                if (status != LicenseStatus.Valid)
                {
                    resultStatus = status;
                    errorMessage = DescribeStatus(status);
                    return false;
                }
                // The caller's original text is stored as-is rather than re-serialized. This works
                // because verification depends on the parsed fields, not on the file's formatting.
                File.WriteAllText(LicenseFilePath, licenseJson, Encoding.UTF8);
                Current = info;
                Status = LicenseStatus.Valid;
                resultStatus = LicenseStatus.Valid;

                // Backend'e aktivasyon kaydet, hatalar yok sayilir
                try
                {
                    // Both calls share one try block. If RecordActivation throws, the
                    // last-verified date is not written, and the install still succeeds.
                    OnlineLicenseClient.RecordActivation(info.LicenseId, info.MachineId);
                    SaveLastVerifiedDate(DateTime.UtcNow);
                }
                catch { }

                return true;
            }
            catch (JsonException)
            {
                // The message is returned to the caller without logging, and resultStatus stays
                // InvalidSignature.
                errorMessage = "Lisans dosyasi gecersiz formatta.";
                return false;
            }
            catch (Exception ex)
            {
                AppLogger.Error("LicenseManager.InstallLicense", ex);
                errorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Bir guncelleme versiyonuna izin verilmis mi (MOD-13).
        /// </summary>
        public static bool IsUpdateAllowed(string targetVersion)
        {
            // Trials and unloaded states both refuse updates, unlike CheckVersionRestriction,
            // which lets trials through.
            if (Current == null || Status != LicenseStatus.Valid)
                return false;
            // Trial lisansta guncelleme izni yok
            if (Current.LicenseType == LicenseType.Trial)
                return false;
            if (string.IsNullOrEmpty(Current.MaxVersion))
                return true;
            // The limit is inclusive. For example, a target of 3.0 against a maximum of 3.0.0
            // compares as equal, so it is allowed.
            return CompareVersions(targetVersion, Current.MaxVersion) <= 0;
        }

        /// <summary>
        /// Returns negative, zero or positive like CompareTo. Missing segments count as 0, so
        /// "1.10" is above "1.9" and "2" equals "2.0.0".
        /// </summary>
        internal static int CompareVersions(string a, string b)
        {
            var pa = ParseVersion(a);
            var pb = ParseVersion(b);
            for (int i = 0; i < Math.Max(pa.Length, pb.Length); i++)
            {
                // Padding with 0 lets versions of different lengths compare segment by segment.
                int va = i < pa.Length ? pa[i] : 0;
                int vb = i < pb.Length ? pb[i] : 0;
                if (va != vb)
                    return va.CompareTo(vb);
            }
            return 0;
        }

        private static int[] ParseVersion(string version)
        {
            // A null or empty version parses as [0], so it is treated as 0.
            if (string.IsNullOrEmpty(version))
                return new int[1];
            var parts = version.Split('.');
            var result = new int[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                // TryParse leaves 0 on failure, so "2.x.5" becomes [2,0,5] and "2.1-beta" becomes
                // [2,0].
                int.TryParse(parts[i], out result[i]);
            }
            return result;
        }

        public static int? GetTrialDaysRemaining()
        {
            if (Current == null || Current.LicenseType != LicenseType.Trial
                || !Current.ExpiryDate.HasValue)
                return null;
            // Whole days between the expiry date and today's UTC date. For example, expiry on the
            // 20th and today the 17th gives 3. On the expiry day this returns 0 while Verify still
            // accepts the license.
            var days = (int)(Current.ExpiryDate.Value - DateTime.UtcNow.Date).TotalDays;
            // Past expiry the difference is negative and is clamped to 0.
            return Math.Max(0, days);
        }

        public static string DescribeStatus(LicenseStatus status)
        {
            switch (status)
            {
                case LicenseStatus.Valid: return "Lisans gecerli.";
                case LicenseStatus.Expired: return "Lisans suresi dolmus.";
                case LicenseStatus.InvalidSignature: return "Lisans imzasi gecersiz.";
                case LicenseStatus.MachineMismatch: return "Lisans bu makine icin degil.";
                case LicenseStatus.NotFound: return "Lisans dosyasi bulunamadi.";
                case LicenseStatus.Tampered: return "Lisans dosyasi degistirilmis.";
                default: return "Bilinmeyen lisans hatasi.";
            }
        }

        // ---------------------------------------------------------------
        // Internals
        // ---------------------------------------------------------------

        private static LicenseStatus Verify(LicenseInfo info)
        {
            // Checks run in order: signature, then machine, then expiry. The first failure decides
            // the status.
            if (info == null) return LicenseStatus.Tampered;

            // Imza dogrulama: server-side imzali vs trial HMAC
            if (info.LicenseType == LicenseType.Trial)
            {
                // The branch is chosen by LicenseType as read from the file itself.
                if (!VerifyTrialHmac(info))
                    return LicenseStatus.InvalidSignature;
            }
            else
            {
                if (!VerifyRsaSignature(info))
                    return LicenseStatus.InvalidSignature;
            }

            // Machine ids are compared without regard to case.
            string currentMachine = HardwareFingerprint.GetMachineId();
            if (!string.Equals(info.MachineId, currentMachine, StringComparison.OrdinalIgnoreCase))
                return LicenseStatus.MachineMismatch;

            // Only dates are compared, so a license is valid through the whole of its expiry day
            // in UTC. A null ExpiryDate never expires.
            if (info.ExpiryDate.HasValue && info.ExpiryDate.Value.Date < DateTime.UtcNow.Date)
                return LicenseStatus.Expired;

            return LicenseStatus.Valid;
        }

        private static bool VerifyRsaSignature(LicenseInfo info)
        {
            try
            {
                // GetPublicKeyXml always returns some text, so the empty check only guards the
                // embedded constant.
                string pubXml = GetPublicKeyXml();
                if (string.IsNullOrEmpty(pubXml)) return false;

                string payload = BuildPayload(info);
                byte[] payloadBytes = Encoding.UTF8.GetBytes(payload);
                // A missing signature becomes an empty byte array, which makes VerifyData return
                // false. Malformed base64 throws and is caught below as false.
                byte[] sigBytes = Convert.FromBase64String(info.Signature ?? "");

                using (var rsa = new RSACryptoServiceProvider())
                {
                    // Keeps the imported public key out of any persistent CSP key container.
                    rsa.PersistKeyInCsp = false;
                    rsa.FromXmlString(pubXml);
                    // Verifies a SHA-256 digest of the UTF-8 payload with PKCS#1 v1.5 padding, the
                    // scheme RSACryptoServiceProvider uses.
                    return rsa.VerifyData(payloadBytes, CryptoConfig.MapNameToOID("SHA256"), sigBytes);
                }
            }
            catch
            {
                // Any exception, such as a bad key XML or bad base64, counts as a failed signature
                // instead of reaching LoadFromLocalCache's Tampered handler.
                return false;
            }
        }

        // Trial lisanslarda RSA private key gomulmez (guvenlik). Yerine HMAC kullanilir
        // — public key'den turetilen deterministik anahtar. Bu HMAC
        // sadece trial dosyasinda kullanilir — production lisansini taklit etmeye yetmez.
        private static byte[] GetTrialHmacKey()
        {
            // License public key + sabit salt = sunucu dependent olmayan deterministik secret.
            // Public key herkese acik oldugu icin zayif, ama:
            //  1) Sadece trial icin tasarlandi (sinirli 30 gun)
            //  2) Production license icin ayri RSA imzasi geliyor
            string pubXml = GetPublicKeyXml();
            // The key is a fixed literal plus at most the first 64 characters of the public key
            // XML. Shorter XML is used whole.
            string salt = "TRIAL_HMAC_SALT_PLACEHOLDER" + (pubXml.Length > 64 ? pubXml.Substring(0, 64) : pubXml);
            // Hashing gives a fixed 32-byte HMAC key however long the input string is.
            using (var sha = SHA256.Create())
                return sha.ComputeHash(Encoding.UTF8.GetBytes(salt));
        }

        private static string ComputeTrialHmac(LicenseInfo info)
        {
            // The key is derived again on each call, so a change to the key source takes effect at
            // once.
            byte[] key = GetTrialHmacKey();
            string payload = BuildPayload(info);
            using (var hmac = new HMACSHA256(key))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(payload)));
        }

        /// <summary>
        /// Verification recomputes the HMAC and compares the base64 text, so it depends on
        /// BuildPayload producing the same string as at signing time.
        /// </summary>
        private static bool VerifyTrialHmac(LicenseInfo info)
        {
            try
            {
                var expected = ComputeTrialHmac(info);
                // Ordinal comparison, so any difference in case or padding in the stored signature
                // fails.
                return string.Equals(expected, info.Signature, StringComparison.Ordinal);
            }
            catch { return false; }
        }

        private static void SaveLastVerifiedDate(DateTime date)
        {
            try
            {
                string path = Path.Combine(DataDir, LastVerifiedFileName);
                // Round-trip "o" format keeps the UTC kind. Write errors are swallowed, which only
                // leaves the grace clock where it was.
                File.WriteAllText(path, date.ToString("o"), Encoding.UTF8);
            }
            catch { }
        }

        private static DateTime? GetLastVerifiedDate()
        {
            try
            {
                string path = Path.Combine(DataDir, LastVerifiedFileName);
                if (!File.Exists(path)) return null;
                string content = File.ReadAllText(path, Encoding.UTF8).Trim();
                // RoundtripKind restores the UTC kind, so subtracting the result from
                // DateTime.UtcNow gives a correct span. Unparsable content is treated as having no
                // record.
                if (DateTime.TryParse(content, null, System.Globalization.DateTimeStyles.RoundtripKind, out DateTime d))
                    return d;
            }
            catch { }
            return null;
        }

        private static string BuildPayload(LicenseInfo info)
        {
            // This is the exact string both RSA and HMAC signatures cover. Signature is left out,
            // dates use yyyy-MM-dd, a null ExpiryDate becomes a JSON null, and Modules are joined
            // with commas, with a null list giving an empty string. A signer must produce
            // byte-identical output.
            var dict = new Dictionary<string, object>
            {
                { "LicenseId", info.LicenseId },
                { "LicenseeCompany", info.LicenseeCompany },
                { "LicenseType", info.LicenseType.ToString() },
                { "MachineId", info.MachineId },
                { "IssuedDate", info.IssuedDate.ToString("yyyy-MM-dd") },
                { "ExpiryDate", info.ExpiryDate?.ToString("yyyy-MM-dd") },
                { "MaxUsers", info.MaxUsers },
                { "MaxConcurrentUsers", info.MaxConcurrentUsers },
                { "Modules", string.Join(",", info.Modules ?? new List<string>()) }
            };

            // MaxVersion varsa payload'a dahil et (MOD-13)
            if (!string.IsNullOrEmpty(info.MaxVersion))
                dict["MaxVersion"] = info.MaxVersion;

            // Compact output with default settings, not _jsonSettings, so there is no whitespace
            // and the signed string does not depend on file formatting.
            return JsonConvert.SerializeObject(dict, Formatting.None);
        }
    }
}
