using System;
using System.IO;

namespace WelroRex
{
    // Program.cs is not compiled yet (it enters the build last, with MainForm), but DBAyarForm already calls its
    // GetIniFilePath. Until then this file holds that one method, copied unchanged from Program.cs;
    // delete this file when Program.cs is compiled.
    internal static class Program
    {
        internal static string GetIniFilePath()
        {
            string appDataFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "WelroRex");
            string appDataIni = Path.Combine(appDataFolder, "FenvivelAyar.ini");

            if (File.Exists(appDataIni))
                return appDataIni;

            string legacyIni = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FenvivelAyar.ini");
            if (File.Exists(legacyIni))
            {
                try
                {
                    Directory.CreateDirectory(appDataFolder);
                    File.Copy(legacyIni, appDataIni, true);
                    File.Delete(legacyIni);
                }
                catch { }
                if (File.Exists(appDataIni))
                    return appDataIni;
            }

            Directory.CreateDirectory(appDataFolder);
            return appDataIni;
        }
    }
}
