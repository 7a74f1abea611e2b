/*
 * Appends timestamped lines to one UTF-8 log file per day under the application's Logs/EDocument
 * folder, and shortens long texts before they are logged.
 */
using System;
using System.IO;
using System.Text;

namespace WelroRex.Integrations.EDoc
{
    /// <summary>
    /// E-belge entegrasyonu için tanı günlüğü (worker ve sağlayıcı istemcisi yazar).
    /// </summary>
    internal static class EDocumentDiagnostics
    {
        /// <summary>
        /// The lock keeps concurrent writers in this process from interleaving their appends.
        /// </summary>
        private static readonly object _sync = new object();

        private static string LogDirectory => Path.Combine(
            AppDomain.CurrentDomain.BaseDirectory,
            "Logs", "EDocument");

        /// <summary>
        /// The name uses the local date, so the first line written after midnight starts a new
        /// file.
        /// </summary>
        private static string LogFilePath => Path.Combine(
            LogDirectory,
            $"edocument-{DateTime.Now:yyyyMMdd}.log");

        public static void Log(string context, string message)
        {
            try
            {
                var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{context}] {message}{Environment.NewLine}";
                lock (_sync)
                {
                    Directory.CreateDirectory(LogDirectory);
                    File.AppendAllText(LogFilePath, line, Encoding.UTF8);
                }
            }
            catch
            {
                // log yazım hataları entegrasyon akışını bozmamalı
            }
        }

        public static string Trim(string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value) || value.Length <= maxLength)
            {
                return value;
            }

            // With maxLength 5, "abcdefgh" becomes "abcde...", so the result can be up to three
            // characters longer than maxLength; a negative maxLength makes Substring throw.
            return value.Substring(0, maxLength) + "...";
        }
    }
}
