/*
 * Shows a borderless, always-on-top popup with a title and a message, on a background colour
 * chosen by severity, at the bottom-right of the primary screen. A timer started when the form
 * loads closes it after eight seconds. A click on the form or on either label closes it earlier:
 * it stops that timer, raises ToastClicked and closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using WelroRex.Core.Entities;

namespace WelroRex.Services
{
    /// <summary>
    /// Ekranın sağ alt köşesinde kısa süre görünen bildirim penceresi (başlık, mesaj, önem derecesi).
    /// Tıklanınca ToastClicked tetiklenir ve pencere kapanır.
    /// </summary>
    public class NotificationToastForm : XtraForm
    {
        private readonly Timer _closeTimer;

        /// <summary>Raised when the user clicks the toast.</summary>
        public event Action ToastClicked;

        public string Title { get; }
        public string Message { get; }
        public NotificationSeverity Severity { get; }

        public NotificationToastForm(string title, string message, NotificationSeverity severity)
        {
            // Null texts become empty so the labels always receive a string.
            Title = title ?? string.Empty;
            Message = message ?? string.Empty;
            Severity = severity;

            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            // Manual start position so the location computed in OnLoad is kept.
            StartPosition = FormStartPosition.Manual;
            Size = new Size(340, 96);
            BackColor = GetSeverityColor(severity);

            var lblTitle = new LabelControl
            {
                Name = "lblTitle",
                Text = Title,
                Font = new Font("Tahoma", 10f, FontStyle.Bold),
                ForeColor = Color.White,
                AutoSize = false,
                Location = new Point(12, 10),
                Size = new Size(316, 22)
            };
            var lblMessage = new LabelControl
            {
                Name = "lblMessage",
                Text = Message,
                Font = new Font("Tahoma", 9f),
                ForeColor = Color.White,
                AutoSize = false,
                Location = new Point(12, 36),
                Size = new Size(316, 50)
            };
            Controls.Add(lblTitle);
            Controls.Add(lblMessage);

            // The labels cover most of the form and take their own clicks, so each forwards to the
            // same handler as the form itself.
            Click += (s, e) => OnToastClicked();
            lblTitle.Click += (s, e) => OnToastClicked();
            lblMessage.Click += (s, e) => OnToastClicked();

            // 8 saniye sonra kendiliğinden kapanır
            _closeTimer = new Timer { Interval = 8000 };
            _closeTimer.Tick += (s, e) =>
            {
                // Stopped before closing so a later tick cannot call Close again.
                _closeTimer.Stop();
                Close();
            };
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var area = Screen.PrimaryScreen.WorkingArea;
            // Bottom-right with a 12 pixel margin inside the working area, which excludes the
            // taskbar; for the 340x96 size the left edge is Right minus 352 and the top edge is
            // Bottom minus 108.
            Location = new Point(area.Right - Width - 12, area.Bottom - Height - 12);
            // Started here rather than in the constructor, so the eight seconds count from when
            // the toast is shown.
            _closeTimer.Start();
        }

        /// <summary>Toast'a tıklanınca: ToastClicked tetiklenir, pencere kapanır.</summary>
        public void OnToastClicked()
        {
            // Public, so other code can trigger the same path; the timer is stopped first so it
            // cannot close the form a second time.
            _closeTimer.Stop();
            ToastClicked?.Invoke();
            Close();
        }

        private static Color GetSeverityColor(NotificationSeverity severity)
        {
            switch (severity)
            {
                case NotificationSeverity.Critical: return Color.FromArgb(192, 57, 43);
                case NotificationSeverity.Warning: return Color.FromArgb(211, 132, 0);
                // Any severity other than Critical or Warning gets the default colour.
                default: return Color.FromArgb(41, 128, 185);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The timer is not held in a components container, so it is disposed here
                // explicitly.
                _closeTimer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
