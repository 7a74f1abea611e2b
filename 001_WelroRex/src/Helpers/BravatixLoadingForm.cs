using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraSplashScreen;
using DevExpress.XtraWaitForm;

namespace WelroRex.Helpers
{
    /// <summary>
    /// Uygulama genelinde global progress/loading göstergesi.
    /// DevExpress SplashScreenManager kullanır.
    /// </summary>
    public static class BravatixLoadingForm
    {
        /// <summary>
        /// Yükleme ekranını açar
        /// </summary>
        /// <param name="owner">Sahip form/control</param>
        /// <param name="message">Gösterilecek mesaj (opsiyonel)</param>
        public static void BeginLoading(Control owner, string message = null)
        {
            // Without an owner there is nothing to show the wait form over, so the call does
            // nothing.
            if (owner == null) return;

            try
            {
                // A nested control is resolved to its parent form. A control not yet placed on a
                // form gives null and no loading screen.
                Form form = owner as Form ?? owner.FindForm();
                if (form == null) return;

                // The final false keeps ShowForm from throwing when a wait form is already open.
                SplashScreenManager.ShowForm(form, typeof(BravatixWaitForm), true, true, false);
                // Without a message, the panel keeps its constructor default description.
                if (!string.IsNullOrEmpty(message))
                    SplashScreenManager.Default?.SetWaitFormDescription(message);
            }
            catch { /* Loading gösterilemezse devam et */ }
        }

        /// <summary>
        /// Yükleme ekranını kapatır
        /// </summary>
        public static void EndLoading()
        {
            try
            {
                // The false argument and the empty catch make closing an already closed screen
                // harmless.
                SplashScreenManager.CloseForm(false);
            }
            catch { /* Zaten kapalıysa sorun değil */ }
        }

        /// <summary>
        /// Yükleme ekranındaki mesajı günceller
        /// </summary>
        public static void SetMessage(string message)
        {
            try
            {
                SplashScreenManager.Default?.SetWaitFormDescription(message);
            }
            catch { }
        }
    }

    /// <summary>
    /// Loading overlay'de gösterilen custom wait form
    /// </summary>
    public class BravatixWaitForm : WaitForm
    {
        private ProgressPanel progressPanel;

        public BravatixWaitForm()
        {
            // ProgressPanel - spinner + başlık + açıklama
            progressPanel = new DevExpress.XtraWaitForm.ProgressPanel();
            progressPanel.Caption = "Lütfen Bekleyiniz";
            progressPanel.Description = "Yükleniyor...";
            progressPanel.Dock = DockStyle.Fill;
            this.Controls.Add(progressPanel);

            this.ClientSize = new Size(300, 100);
            this.FormBorderStyle = FormBorderStyle.None;
        }

        /// <summary>
        /// Null falls back to the constructor default, but an empty string is shown as it is.
        /// </summary>
        public override void SetCaption(string caption)
        {
            if (progressPanel != null)
                progressPanel.Caption = caption ?? "Lütfen Bekleyiniz";
        }

        public override void SetDescription(string description)
        {
            if (progressPanel != null)
                progressPanel.Description = description ?? "Yükleniyor...";
        }

        /// <summary>
        /// Commands sent to the wait form are ignored.
        /// </summary>
        public override void ProcessCommand(Enum cmd, object arg)
        {
        }
    }
}
