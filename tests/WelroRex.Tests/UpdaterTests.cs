/*
 * Runs the updater end to end in a new temp folder. The install folder holds an old core library
 * and a user file. The zip holds new files under one top-level version folder. The updater's
 * non-public static Main is called by reflection with the zip, the install folder and a program
 * path. The test then reads back which files were replaced, kept, skipped or removed, and what the
 * log says.
 */
using System;
using System.IO;
using System.IO.Compression;
using Xunit;

namespace WelroRex.Tests
{
    public class UpdaterTests
    {
        [Fact]
        public void UpdaterReplacesTheProgramFilesFromTheZipAndCleansUp()
        {
            string root = Path.Combine(Path.GetTempPath(), "welrorex-upd-" + Guid.NewGuid().ToString("N"));
            string appDir = Path.Combine(root, "app");
            string zipDir = Path.Combine(root, "WelroRexUpdate");
            string content = Path.Combine(root, "content", "WelroRex-1.1.0");
            Directory.CreateDirectory(appDir);
            Directory.CreateDirectory(zipDir);
            Directory.CreateDirectory(Path.Combine(content, "Localization"));
            File.WriteAllText(Path.Combine(appDir, "WelroRex.Core.dll"), "old core");
            File.WriteAllText(Path.Combine(appDir, "user.ini"), "kept");
            File.WriteAllText(Path.Combine(content, "WelroRex.Core.dll"), "new core");
            File.WriteAllText(Path.Combine(content, "Localization", "tr.json"), "{}");
            File.WriteAllText(Path.Combine(content, "WelroRex.Updater.exe"), "must not replace the running updater");
            string zip = Path.Combine(zipDir, "update.zip");
            // Zipping the parent of content puts every entry under the single WelroRex-1.1.0
            // folder. The assertions expect the files at the install root, so the updater must
            // drop that folder level.
            ZipFile.CreateFromDirectory(Path.GetDirectoryName(content), zip);

            var main = typeof(WelroRex.Updater.Program).GetMethod("Main", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            // Main takes one string array, so the array is wrapped in an object array of one
            // element for Invoke. The third path names a program that does not exist.
            int exitCode = (int)main.Invoke(null, new object[] { new[] { zip, appDir, Path.Combine(appDir, "WelroRexNotRunning.exe") } });

            Assert.Equal(0, exitCode);
            Assert.Equal("new core", File.ReadAllText(Path.Combine(appDir, "WelroRex.Core.dll")));
            Assert.True(File.Exists(Path.Combine(appDir, "Localization", "tr.json")));
            // user.ini is not in the zip and keeps its text. The updater executable inside the zip
            // is not copied. The backup folder and the zip's own folder are both gone afterward.
            Assert.Equal("kept", File.ReadAllText(Path.Combine(appDir, "user.ini")));
            Assert.False(File.Exists(Path.Combine(appDir, "WelroRex.Updater.exe")));
            Assert.False(Directory.Exists(Path.Combine(appDir, "_update_backup")));
            Assert.False(Directory.Exists(zipDir));
            Assert.Contains("Dosyalar başarıyla güncellendi.", File.ReadAllText(Path.Combine(appDir, "update.log")));
        }
    }
}
