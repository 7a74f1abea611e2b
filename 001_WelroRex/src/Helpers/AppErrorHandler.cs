/*
 * Turns exceptions into one of two outcomes. Handle writes a logged error and shows an error
 * dialog; HandleSilent writes only a one-line warning through AppLogger. FormatUserMessage builds
 * the dialog text from at most three levels of the exception chain, while GetInnermost walks the
 * whole chain to its root.
 */
using System;
using System.Text;

namespace WelroRex.Helpers
{
    public static class AppErrorHandler
    {
        public static void Handle(Exception ex, string context = null)
        {
            if (ex == null) return;

            // A null context falls back to "AppError" here, but an empty string is passed through
            // unchanged. The title below treats null and empty the same way.
            AppLogger.Error(context ?? "AppError", ex);

            string message = FormatUserMessage(ex);
            string title = string.IsNullOrEmpty(context) ? "Hata" : context;
            BravatixMessageBox.ShowError(message, title);
        }

        public static void HandleSilent(Exception ex, string context = null)
        {
            if (ex == null) return;
            AppLogger.Warning(context ?? "AppError.Silent", $"[{ex.GetType().Name}] {ex.Message}");
        }

        /// <summary>
        /// Follows InnerException until it is null. For A wrapping B wrapping C, this returns C;
        /// for an exception with no inner one, it returns the exception itself.
        /// </summary>
        public static Exception GetInnermost(Exception ex)
        {
            if (ex == null) return null;
            var current = ex;
            while (current.InnerException != null)
            {
                current = current.InnerException;
            }
            return current;
        }

        public static string FormatUserMessage(Exception ex)
        {
            if (ex == null) return string.Empty;

            var sb = new StringBuilder();
            sb.AppendLine(ex.Message);

            if (ex.InnerException != null)
            {
                sb.AppendLine();
                sb.Append("Detay: ");
                sb.AppendLine(ex.InnerException.Message);

                if (ex.InnerException.InnerException != null)
                {
                    sb.Append("Alt Detay: ");
                    sb.AppendLine(ex.InnerException.InnerException.Message);
                }
            }

            // TrimEnd drops the newline left by the last AppendLine. Exceptions nested deeper than
            // the second inner level are not shown to the user.
            return sb.ToString().TrimEnd();
        }
    }
}
