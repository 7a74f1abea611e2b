/*
 * Runs as a separate updater that replaces an application's files from a zip package, given the
 * zip path, the application folder and the application's executable path. Main drives everything
 * in order: it waits for the application's process to end, backs up the top-level exe, dll, config
 * and xml files, and copies the extracted package over the application folder. If the copy fails
 * it restores the backup; either way it then removes the backup and the zip and restarts the
 * application. Every step reports through Log, which writes to update.log once Main sets _logFile.
 * Main returns 0, 1 or 2.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;

namespace WelroRex.Updater
{
    class Program
    {
        /// <summary>
        /// Stays null until Main has read its arguments, so earlier Log calls reach only the
        /// console.
        /// </summary>
        private static string _logFile;

        static int Main(string[] args)
        {
            try
            {
                // Returns 1 before _logFile is set, so a bad call leaves no update.log. Arguments
                // after the third are ignored.
                if (args.Length < 3)
                {
                    Console.WriteLine("Kullanım: WelroRex.Updater.exe <zipPath> <appDir> <appExePath>");
                    return 1;
                }

                string zipPath = args[0];
                string appDir = args[1];
                string appExePath = args[2];
                _logFile = Path.Combine(appDir, "update.log");

                Log("=== WelroRex Updater Başlatıldı ===");
                Log($"ZIP: {zipPath}");
                Log($"Uygulama dizini: {appDir}");
                Log($"Uygulama EXE: {appExePath}");

                // Ana uygulamanın kapanmasını bekle (max 30sn)
                Log("Ana uygulamanın kapanması bekleniyor...");
                // The name is the executable name without its extension, so "C:\App\WelroRex.exe"
                // waits for processes named "WelroRex". After 30 seconds the update goes ahead
                // anyway.
                WaitForProcessExit(Path.GetFileNameWithoutExtension(appExePath), 30);

                // Yedek oluştur
                string backupDir = Path.Combine(appDir, "_update_backup");
                Log($"Yedek oluşturuluyor...");
                // The backup is made before any file is overwritten, so RestoreBackup has the
                // originals to copy back.
                CreateBackup(appDir, backupDir);

                // ZIP'i aç ve dosyaları değiştir
                Log("Dosyalar güncelleniyor...");
                bool success = ExtractAndReplace(zipPath, appDir);

                if (!success)
                {
                    Log("HATA: Güncelleme başarısız, yedekten geri yükleniyor...");
                    // Only the top-level files that were backed up are restored. Files the failed
                    // copy added, or wrote into subfolders, stay in place.
                    RestoreBackup(backupDir, appDir);
                    Log("Geri yükleme tamamlandı.");
                }
                else
                {
                    Log("Dosyalar başarıyla güncellendi.");
                }

                // Yedek klasörünü temizle
                try
                {
                    // The backup is deleted on both the success and the failure path.
                    if (Directory.Exists(backupDir))
                        Directory.Delete(backupDir, true);
                }
                catch { /* ignore */ }

                // Geçici dosyaları temizle
                try
                {
                    if (File.Exists(zipPath))
                        File.Delete(zipPath);
                    string tempExtractDir = Path.GetDirectoryName(zipPath);
                    // The zip's folder is deleted only when its path contains "WelroRexUpdate"
                    // (case-sensitive). A zip stored anywhere else loses only the zip file itself.
                    if (Directory.Exists(tempExtractDir) && tempExtractDir.Contains("WelroRexUpdate"))
                        Directory.Delete(tempExtractDir, true);
                }
                catch { /* ignore */ }

                // Uygulamayı yeniden başlat
                Log("Uygulama yeniden başlatılıyor...");
                if (File.Exists(appExePath))
                {
                    // UseShellExecute starts the executable through the shell, as a process
                    // separate from this one.
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = appExePath,
                        UseShellExecute = true
                    });
                }

                Log("=== Güncelleme tamamlandı ===");
                return 0;
            }
            catch (Exception ex)
            {
                // Any exception that reaches here blocks on a key press, then returns 2.
                Log($"KRİTİK HATA: {ex}");
                Console.WriteLine($"Güncelleme hatası: {ex.Message}");
                Console.WriteLine("Devam etmek için bir tuşa basın...");
                Console.ReadKey();
                return 2;
            }
        }

        /// <summary>
        /// Checks once per second for up to timeoutSeconds checks, so 30 means at most 30
        /// one-second sleeps. It returns as soon as no process has the name. The Process objects
        /// are disposed after each check.
        /// </summary>
        private static void WaitForProcessExit(string processName, int timeoutSeconds)
        {
            int elapsed = 0;
            while (elapsed < timeoutSeconds)
            {
                var procs = Process.GetProcessesByName(processName);
                if (procs.Length == 0)
                    return;
                foreach (var p in procs) p.Dispose();
                Thread.Sleep(1000);
                elapsed++;
            }
            Log($"UYARI: {processName} {timeoutSeconds} saniye içinde kapanmadı, devam ediliyor.");
        }

        private static void CreateBackup(string appDir, string backupDir)
        {
            // Deleting and recreating the folder drops files left over from an earlier run.
            if (Directory.Exists(backupDir))
                Directory.Delete(backupDir, true);
            Directory.CreateDirectory(backupDir);

            // Sadece exe, DLL, config ve xml dosyalarını yedekle (updater hariç)
            var extensions = new[] { "*.exe", "*.dll", "*.config", "*.xml" };
            foreach (var ext in extensions)
            {
                // Only the application folder itself is searched, not its subfolders.
                foreach (string file in Directory.GetFiles(appDir, ext, SearchOption.TopDirectoryOnly))
                {
                    string fileName = Path.GetFileName(file);
                    // Updater kendini yedeklemeye gerek yok (çalışıyor, kilitli)
                    if (fileName.Equals("WelroRex.Updater.exe", StringComparison.OrdinalIgnoreCase))
                        continue;
                    try
                    {
                        // A failed copy is logged and skipped, so the backup can be partial.
                        File.Copy(file, Path.Combine(backupDir, fileName), true);
                    }
                    catch (Exception ex)
                    {
                        Log($"Yedek uyarı: {fileName} kopyalanamadı: {ex.Message}");
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only after every file has been copied. An exception at any point returns
        /// false, and files copied before it stay overwritten. The GUID prefix gives each call its
        /// own temp folder, which the finally block removes.
        /// </summary>
        private static bool ExtractAndReplace(string zipPath, string appDir)
        {
            string tempExtract = Path.Combine(Path.GetTempPath(), "WelroRexExtract_" + Guid.NewGuid().ToString("N").Substring(0, 8));
            try
            {
                ZipFile.ExtractToDirectory(zipPath, tempExtract);

                // ZIP içindeki klasör yapısını bul
                string[] subDirs = Directory.GetDirectories(tempExtract);
                string sourceDir = tempExtract;

                // Eğer tek bir alt klasör varsa ve ZIP root'ta dosya yoksa, o alt klasörü kullan
                if (subDirs.Length == 1 && Directory.GetFiles(tempExtract).Length == 0)
                {
                    sourceDir = subDirs[0];
                }

                // Dosyaları kopyala
                foreach (string srcFile in Directory.GetFiles(sourceDir, "*", SearchOption.AllDirectories))
                {
                    // Removes the sourceDir prefix and the leading separator, so "...\sub\x.dll"
                    // becomes "sub\x.dll".
                    string relativePath = srcFile.Substring(sourceDir.Length).TrimStart(Path.DirectorySeparatorChar);
                    string destFile = Path.Combine(appDir, relativePath);

                    // Updater'ı değiştirme
                    if (relativePath.Equals("WelroRex.Updater.exe", StringComparison.OrdinalIgnoreCase))
                        continue;

                    string destDir = Path.GetDirectoryName(destFile);
                    if (!Directory.Exists(destDir))
                        Directory.CreateDirectory(destDir);

                    // Dosya kilitliyse birkaç kez dene
                    int retries = 3;
                    // Makes up to three attempts. An IOException on the first two waits 500 ms and
                    // tries again. On the third the filter is false, so the exception reaches the
                    // outer catch and the method returns false. Other exception types skip the
                    // retries.
                    while (retries > 0)
                    {
                        try
                        {
                            File.Copy(srcFile, destFile, true);
                            break;
                        }
                        catch (IOException) when (retries > 1)
                        {
                            retries--;
                            Thread.Sleep(500);
                        }
                    }
                    // Reached only after a successful copy, because a failed copy leaves through
                    // an exception.
                    Log($"  Güncellendi: {relativePath}");
                }
                return true;
            }
            catch (Exception ex)
            {
                Log($"ExtractAndReplace HATA: {ex.Message}");
                return false;
            }
            finally
            {
                try
                {
                    if (Directory.Exists(tempExtract))
                        Directory.Delete(tempExtract, true);
                }
                catch { /* ignore */ }
            }
        }

        /// <summary>
        /// Does nothing if there is no backup folder. Copies the flat file list back and logs each
        /// failure without stopping.
        /// </summary>
        private static void RestoreBackup(string backupDir, string appDir)
        {
            if (!Directory.Exists(backupDir))
                return;

            foreach (string file in Directory.GetFiles(backupDir))
            {
                string fileName = Path.GetFileName(file);
                string destFile = Path.Combine(appDir, fileName);
                try
                {
                    File.Copy(file, destFile, true);
                    Log($"  Geri yüklendi: {fileName}");
                }
                catch (Exception ex)
                {
                    Log($"  Geri yükleme hatası: {fileName}: {ex.Message}");
                }
            }
        }

        private static void Log(string message)
        {
            // Stamps each line with local time. File errors are swallowed, so logging can never
            // stop the update.
            string line = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {message}";
            Console.WriteLine(line);
            try
            {
                if (_logFile != null)
                    File.AppendAllText(_logFile, line + Environment.NewLine);
            }
            catch { /* ignore */ }
        }
    }
}
