/*
 * Builds a modal message dialog from a message, a title, a MessageType and a MessageButtons set.
 * The type picks a system icon and the button set picks which buttons go into a right-to-left
 * button row. While the buttons are added, AddButton assigns AcceptButton and CancelButton. The
 * constructor then sizes the message label to the measured text and sizes the window to fit the
 * icon, the label and the button row. Answer clicks a button in code, so its result closes the
 * dialog just as a user click would.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using WelroRex.Localization;

namespace WelroRex.Helpers
{
    /// <summary>
    /// BravatixMessageBox'ın açtığı mesaj penceresi: tipine göre simge, mesaj ve istenen butonlar.
    /// ShowDialog basılan butonun DialogResult değerini döndürür (OK, Yes, No, Cancel).
    /// </summary>
    public class KasMessageForm : XtraForm
    {
        private readonly PictureBox picIcon;
        private readonly LabelControl lblMessage;
        private readonly FlowLayoutPanel pnlButtons;

        public KasMessageForm(string message, string title, MessageType type, MessageButtons buttons)
        {
            Message = message ?? string.Empty;
            Type = type;
            Buttons = buttons;

            Text = title ?? string.Empty;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            KeyPreview = true;
            Font = new Font("Tahoma", 9F);

            picIcon = new PictureBox
            {
                Image = GetIcon(type).ToBitmap(),
                Location = new Point(20, 20),
                Size = new Size(32, 32),
                SizeMode = PictureBoxSizeMode.CenterImage
            };

            lblMessage = new LabelControl
            {
                Text = Message,
                Location = new Point(68, 22),
                AutoSizeMode = LabelAutoSizeMode.None,
                AutoSize = false
            };
            // The text is measured with word wrapping at a 360-pixel width. The label width is
            // clamped to 200–360 pixels (measured width + 8) and its height is at least 32 pixels
            // (measured height + 4). For example, a 120×15 measurement gives a 200×32 label, and a
            // 500×45 measurement gives 360×49.
            var textSize = TextRenderer.MeasureText(Message, Font, new Size(360, 0), TextFormatFlags.WordBreak);
            lblMessage.Size = new Size(Math.Max(200, Math.Min(360, textSize.Width + 8)), Math.Max(32, textSize.Height + 4));

            pnlButtons = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                FlowDirection = FlowDirection.RightToLeft,
                Height = 48,
                Padding = new Padding(10, 8, 10, 8)
            };
            AddButtons(buttons);

            Controls.Add(picIcon);
            Controls.Add(lblMessage);
            Controls.Add(pnlButtons);
            // The width is the label's right edge plus 24 pixels; with the label at x = 68 and 200
            // pixels wide, that is 292. The height covers the lower of the icon and the label,
            // plus 20 pixels, plus the 48-pixel button row.
            ClientSize = new Size(lblMessage.Right + 24, Math.Max(picIcon.Bottom, lblMessage.Bottom) + 20 + pnlButtons.Height);
            // Every button set adds either an OK or a Yes button, so AcceptButton is set by now
            // and the dialog opens with the default button focused.
            ActiveControl = AcceptButton as Control;
        }

        public string Message { get; }

        public MessageType Type { get; }

        public MessageButtons Buttons { get; }

        private void AddButtons(MessageButtons buttons)
        {
            // FlowDirection sağdan sola: önce eklenen en sağda durur
            switch (buttons)
            {
                // Any value not listed, including OK, falls to the default branch, which adds a
                // single OK button.
                case MessageButtons.OKCancel:
                    AddButton(LanguageManager.T("Common.Cancel"), DialogResult.Cancel);
                    AddButton(LanguageManager.T("Common.OK"), DialogResult.OK);
                    break;
                case MessageButtons.YesNo:
                    AddButton(LanguageManager.T("Common.No"), DialogResult.No);
                    AddButton(LanguageManager.T("Common.Yes"), DialogResult.Yes);
                    break;
                case MessageButtons.YesNoCancel:
                    AddButton(LanguageManager.T("Common.Cancel"), DialogResult.Cancel);
                    AddButton(LanguageManager.T("Common.No"), DialogResult.No);
                    AddButton(LanguageManager.T("Common.Yes"), DialogResult.Yes);
                    break;
                default:
                    AddButton(LanguageManager.T("Common.OK"), DialogResult.OK);
                    break;
            }
        }

        private void AddButton(string text, DialogResult result)
        {
            var button = new SimpleButton
            {
                Text = text,
                DialogResult = result,
                Size = new Size(90, 30),
                Name = "btn" + result
            };
            pnlButtons.Controls.Add(button);

            // Cancel always takes the Esc key. No takes it only when no Cancel button is
            // registered yet. So with YesNo, Esc returns No; with YesNoCancel, Cancel is added
            // first and Esc returns Cancel.
            if (result == DialogResult.Cancel || (result == DialogResult.No && CancelButton == null))
                CancelButton = button;
            // OK or Yes becomes the Enter-key button. Each button set has exactly one of them.
            if (result == DialogResult.OK || result == DialogResult.Yes)
                AcceptButton = button;
        }

        /// <summary>Verilen sonucu döndüren butonu tıklar (ör. Yes / No).</summary>
        public bool Answer(DialogResult result)
        {
            // The first button in the row whose DialogResult matches is clicked, which sets the
            // form's result. The method returns false when no button has that result, for example
            // Answer(DialogResult.Cancel) on a YesNo dialog.
            foreach (Control control in pnlButtons.Controls)
            {
                if (control is SimpleButton button && button.DialogResult == result)
                {
                    button.PerformClick();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Delete shares the warning icon with Warning, and any unlisted type shows the information
        /// icon.
        /// </summary>
        private static Icon GetIcon(MessageType type)
        {
            switch (type)
            {
                case MessageType.Error: return SystemIcons.Error;
                case MessageType.Warning:
                case MessageType.Delete: return SystemIcons.Warning;
                case MessageType.Question: return SystemIcons.Question;
                default: return SystemIcons.Information;
            }
        }
    }
}
