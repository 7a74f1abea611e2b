/*
 * Every message dialog in the app goes through here. Each call opens a modal KasMessageForm, or a
 * KasInputForm for text input. When the caller gives no title, a localized one comes from
 * LanguageManager.T. The typed helpers fix the message type and button set, and the confirmation
 * helpers turn the dialog result into a bool. Show maps standard MessageBoxIcon and
 * MessageBoxButtons values onto the app's own enums, so existing MessageBox.Show calls can switch
 * over. Every path except AskInput ends in ShowMessage, which disposes the form once the modal
 * call returns.
 */
using System.Windows.Forms;
using DevExpress.XtraEditors;
using WelroRex.Localization;

namespace WelroRex.Helpers
{
    /// <summary>
    /// Tüm uygulama boyunca kullanılan merkezi mesaj kutusu helper'ı.
    /// Standart MessageBox.Show yerine kullanılabilmesi için
    /// Show(string, string, MessageBoxButtons, MessageBoxIcon) da var.
    ///
    /// Kullanım (özel metotlar):
    /// <code>
    /// BravatixMessageBox.ShowInfo("Kayıt başarılı.");
    /// BravatixMessageBox.ShowWarning("Stok adedi negatif olamaz.");
    /// BravatixMessageBox.ShowError("Bağlantı hatası.", "Hata");
    /// if (BravatixMessageBox.AskQuestion("Kaydetmek istiyor musunuz?")) { ... }
    /// if (BravatixMessageBox.AskDelete("Seçili satırları silmek istiyor musunuz?")) { ... }
    /// bool confirmed = BravatixMessageBox.AskYesNoCancel("Değişiklikleri kaydetmek istiyor musunuz?") == DialogResult.Yes;
    /// if (BravatixMessageBox.Show(message, title, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes) { ... }
    /// </code>
    /// </summary>
    public static class BravatixMessageBox
    {
        /// <summary>
        /// The title falls back only when it is null; an empty string is kept as the title, whereas
        /// Show treats an empty title as missing.
        /// </summary>
        public static void ShowInfo(string message, string title = null) =>
            ShowMessage(message, title ?? LanguageManager.T("MsgTitle.Info"), MessageType.Info, MessageButtons.OK);

        public static void ShowSuccess(string message, string title = null) =>
            ShowMessage(message, title ?? LanguageManager.T("MsgTitle.Success"), MessageType.Success, MessageButtons.OK);

        public static void ShowWarning(string message, string title = null) =>
            ShowMessage(message, title ?? LanguageManager.T("MsgTitle.Warning"), MessageType.Warning, MessageButtons.OK);

        public static void ShowError(string message, string title = null) =>
            ShowMessage(message, title ?? LanguageManager.T("MsgTitle.Error"), MessageType.Error, MessageButtons.OK);

        /// <summary>
        /// Returns true only for DialogResult.Yes, so No or any other result the form returns
        /// counts as false.
        /// </summary>
        public static bool AskQuestion(string message, string title = null) =>
            ShowMessage(message, title ?? LanguageManager.T("MsgTitle.Confirm"), MessageType.Question, MessageButtons.YesNo) == DialogResult.Yes;

        /// <summary>
        /// Same Yes-only rule as AskQuestion, but with the Delete type and the DeleteConfirm title
        /// key.
        /// </summary>
        public static bool AskDelete(string message, string title = null) =>
            ShowMessage(message, title ?? LanguageManager.T("MsgTitle.DeleteConfirm"), MessageType.Delete, MessageButtons.YesNo) == DialogResult.Yes;

        /// <summary>
        /// Returns the raw DialogResult so the caller can tell No apart from Cancel.
        /// </summary>
        public static DialogResult AskYesNoCancel(string message, string title = null) =>
            ShowMessage(message, title ?? LanguageManager.T("MsgTitle.Confirm"), MessageType.Question, MessageButtons.YesNoCancel);

        /// <summary>
        /// Modal input popup - DevExpress tabanlı, VB InputBox yerine.
        /// Returns (confirmed, inputText). OK = true, Cancel/X = false.
        /// </summary>
        public static (bool confirmed, string inputText) AskInput(string prompt, string title = null, string defaultValue = "")
        {
            // InputText is read inside the using block, before the form is disposed.
            using (var frm = new KasInputForm(prompt, title ?? LanguageManager.T("MsgTitle.Confirm"), defaultValue))
            {
                if (frm.ShowDialog() == DialogResult.OK)
                    return (true, frm.InputText);
                // On any non-OK result the text is null, not defaultValue, so callers must check
                // confirmed first.
                return (false, null);
            }
        }

        private static DialogResult ShowMessage(string message, string title, MessageType type, MessageButtons buttons)
        {
            // ShowDialog is called without an owner, and the form is disposed as soon as it
            // returns.
            using (var frm = new KasMessageForm(message, title, type, buttons))
            {
                return frm.ShowDialog();
            }
        }

        /// <summary>
        /// Standart System.Windows.Forms.MessageBox.Show(string, string, MessageBoxButtons, MessageBoxIcon)
        /// imzasıyla uyumlu shim. Başlık boşsa ikon tipine göre varsayılan başlık kullanılır.
        /// </summary>
        public static DialogResult Show(string message, string title = "",
            System.Windows.Forms.MessageBoxButtons buttons = System.Windows.Forms.MessageBoxButtons.OK,
            System.Windows.Forms.MessageBoxIcon icon = System.Windows.Forms.MessageBoxIcon.None)
        {
            // Hand maps to Error, Exclamation to Warning and Question to Question, and everything
            // else becomes Info. Error and Stop share Hand's value, Warning shares Exclamation's
            // and Information shares Asterisk's, so those names map the same way. Success and
            // Delete are never produced here.
            var t = MessageType.Info;
            switch (icon)
            {
                case System.Windows.Forms.MessageBoxIcon.Hand: t = MessageType.Error; break;
                case System.Windows.Forms.MessageBoxIcon.Exclamation: t = MessageType.Warning; break;
                case System.Windows.Forms.MessageBoxIcon.Asterisk: t = MessageType.Info; break;
                case System.Windows.Forms.MessageBoxIcon.Question: t = MessageType.Question; break;
                default: t = MessageType.Info; break;
            }

            var b = MessageButtons.OK;
            // AbortRetryIgnore and RetryCancel have no counterpart, so they fall back to a single
            // OK button.
            switch (buttons)
            {
                case System.Windows.Forms.MessageBoxButtons.OK: b = MessageButtons.OK; break;
                case System.Windows.Forms.MessageBoxButtons.OKCancel: b = MessageButtons.OKCancel; break;
                case System.Windows.Forms.MessageBoxButtons.YesNo: b = MessageButtons.YesNo; break;
                case System.Windows.Forms.MessageBoxButtons.YesNoCancel: b = MessageButtons.YesNoCancel; break;
                default: b = MessageButtons.OK; break;
            }

            // Example: icon Exclamation with title "" gives type Warning and the title
            // T("MsgTitle.Warning").
            return ShowMessage(message, string.IsNullOrEmpty(title) ? GetDefaultTitle(t) : title, t, b);
        }

        /// <summary>
        /// Question shares the Confirm key with AskQuestion, and any type not listed gets the Info
        /// title.
        /// </summary>
        private static string GetDefaultTitle(MessageType t)
        {
            switch (t)
            {
                case MessageType.Error: return LanguageManager.T("MsgTitle.Error");
                case MessageType.Warning: return LanguageManager.T("MsgTitle.Warning");
                case MessageType.Success: return LanguageManager.T("MsgTitle.Success");
                case MessageType.Question: return LanguageManager.T("MsgTitle.Confirm");
                case MessageType.Delete: return LanguageManager.T("MsgTitle.DeleteConfirm");
                default: return LanguageManager.T("MsgTitle.Info");
            }
        }
    }
}
