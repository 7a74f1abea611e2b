/*
 * Appends timestamped, level-tagged lines to a daily text file under the application's base
 * directory, in Logs/App. Each public method ends up in Write, which holds one shared lock while
 * it creates the folder and appends. Write swallows any failure, so logging never throws back into
 * the caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace WelroRex.Helpers
{
    public static class AppLogger
    {
        private static readonly object _sync = new object();

        private static string LogDirectory => Path.Combine(
            AppDomain.CurrentDomain.BaseDirectory,
            "Logs", "App");

        /// <summary>
        /// The yyyyMMdd stamp is evaluated on every write, so once the local date changes, writes
        /// go to a new file.
        /// </summary>
        private static string LogFilePath => Path.Combine(
            LogDirectory,
            $"app-{DateTime.Now:yyyyMMdd}.log");

        public static void Info(string context, string message) =>
            Write("INFO", context, message);

        public static void Warning(string context, string message) =>
            Write("WARN", context, message);

        public static void Error(string context, string message) =>
            Write("ERROR", context, message);

        public static void Error(string context, Exception ex)
        {
            if (ex == null) return;
            var sb = new StringBuilder();
            sb.AppendLine(ex.Message);

            var inner = ex;
            while (inner.InnerException != null)
            {
                inner = inner.InnerException;
            }
            // The Root line appears only when at least one inner exception exists. The stack trace
            // that follows is always the outer exception's.
            if (!ReferenceEquals(inner, ex))
            {
                sb.AppendLine($"Root: [{inner.GetType().Name}] {inner.Message}");
            }
            sb.Append("StackTrace: ");
            sb.AppendLine(ex.StackTrace);

            Write("ERROR", context, sb.ToString().TrimEnd());
        }

        /// <summary>
        /// Calls to this method are removed at compile time wherever DEBUG is not defined, and
        /// their arguments are then not evaluated either.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Debug(string context, string message) =>
            Write("DEBUG", context, message);

        private static void Write(string level, string context, string message)
        {
            try
            {
                // The level is padded to five characters, so "INFO " and "WARN " line up with
                // "ERROR" and "DEBUG".
                var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level,-5}] [{context}] {message}{Environment.NewLine}";
                lock (_sync)
                {
                    Directory.CreateDirectory(LogDirectory);
                    File.AppendAllText(LogFilePath, line, Encoding.UTF8);
                }
            }
            catch
            {
                // log yazım hataları ana akışı bozmamalı
            }
        }
    }
}
