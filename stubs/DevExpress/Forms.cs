// Stand-in for DevExpress WinForms (no registry serves it), built on System.Windows.Forms and written from
// WelroRex's callers: the form base class and the message box. No DevExpress code is used.
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraEditors
{
    /// <summary>The program's form base: a plain Form with an appearance.</summary>
    public partial class XtraForm : Form
    {
        /// <summary>
        /// Not DevExpress: raised (sender = the form) once a form opened with ShowDialog is on screen, so that a test
        /// can answer the program's dialogs by setting their controls and clicking their buttons.
        /// </summary>
        public static event EventHandler DialogShown;

        public XtraForm()
        {
            Appearance.Changed += (s, e) => Appearance.ApplyTo(this);
        }

        public AppearanceObject Appearance { get; } = new AppearanceObject();

        /// <summary>Mono raises Load before it has docked the form's controls (.NET docks them first): dock them now.</summary>
        protected override void OnLoad(EventArgs e)
        {
            PerformLayout();
            base.OnLoad(e);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (Modal)
            {
                DialogShown?.Invoke(this, e);
            }
        }
    }

    public partial class XtraUserControl : UserControl
    {
    }

    /// <summary>Modal message box: text, caption, buttons and icon; returns the button pressed.</summary>
    public static partial class XtraMessageBox
    {
        public static DialogResult Show(string text) =>
            Show(null, text, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.None);

        public static DialogResult Show(string text, string caption) =>
            Show(null, text, caption, MessageBoxButtons.OK, MessageBoxIcon.None);

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons) =>
            Show(null, text, caption, buttons, MessageBoxIcon.None);

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) =>
            Show(null, text, caption, buttons, icon);

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            using (var form = new MessageBoxForm(text, caption, buttons, icon))
            {
                return owner == null ? form.ShowDialog() : form.ShowDialog(owner);
            }
        }

        /// <summary>The dialog XtraMessageBox shows; Message and Buttons let a test read and answer it.</summary>
        public sealed class MessageBoxForm : XtraForm
        {
            public MessageBoxForm(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
            {
                Message = text ?? string.Empty;
                Text = caption ?? string.Empty;
                FormBorderStyle = FormBorderStyle.FixedDialog;
                StartPosition = FormStartPosition.CenterScreen;
                MinimizeBox = MaximizeBox = false;
                ShowInTaskbar = false;

                var image = IconFor(icon);
                var label = new Label
                {
                    Text = Message,
                    AutoSize = true,
                    MaximumSize = new Size(460, 0),
                    Location = new Point(image == null ? 16 : 64, 20)
                };
                Controls.Add(label);
                if (image != null)
                {
                    Controls.Add(new PictureBox { Image = image.ToBitmap(), Location = new Point(16, 16), Size = new Size(32, 32) });
                }

                var bar = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 44, Padding = new Padding(8) };
                foreach (var result in ResultsFor(buttons))
                {
                    var button = new SimpleButton { Text = result.ToString(), DialogResult = result, Width = 84 };
                    bar.Controls.Add(button);
                    if (AcceptButton == null) AcceptButton = button;
                    if (result == DialogResult.Cancel || result == DialogResult.No) CancelButton = button;
                }
                Controls.Add(bar);

                var size = label.GetPreferredSize(new Size(460, 0));
                ClientSize = new Size(Math.Max(280, label.Left + size.Width + 24), Math.Max(60, size.Height + 20) + 24 + bar.Height);
            }

            public string Message { get; }

            private static DialogResult[] ResultsFor(MessageBoxButtons buttons)
            {
                // right to left in the bar: the first is the right-most
                switch (buttons)
                {
                    case MessageBoxButtons.OKCancel: return new[] { DialogResult.Cancel, DialogResult.OK };
                    case MessageBoxButtons.YesNo: return new[] { DialogResult.No, DialogResult.Yes };
                    case MessageBoxButtons.YesNoCancel: return new[] { DialogResult.Cancel, DialogResult.No, DialogResult.Yes };
                    case MessageBoxButtons.RetryCancel: return new[] { DialogResult.Cancel, DialogResult.Retry };
                    case MessageBoxButtons.AbortRetryIgnore: return new[] { DialogResult.Ignore, DialogResult.Retry, DialogResult.Abort };
                    default: return new[] { DialogResult.OK };
                }
            }

            private static Icon IconFor(MessageBoxIcon icon)
            {
                switch (icon)
                {
                    case MessageBoxIcon.Error: return SystemIcons.Error;
                    case MessageBoxIcon.Warning: return SystemIcons.Warning;
                    case MessageBoxIcon.Question: return SystemIcons.Question;
                    case MessageBoxIcon.Information: return SystemIcons.Information;
                    default: return null;
                }
            }
        }
    }
}
