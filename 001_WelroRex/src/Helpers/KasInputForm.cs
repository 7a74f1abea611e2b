/*
 * Shows a fixed-size modal dialog with a prompt, one text box prefilled with a default value, and
 * OK / Cancel buttons. After the dialog closes with OK, the caller reads the typed text from
 * InputText.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using WelroRex.Localization;

namespace WelroRex.Helpers
{
    /// <summary>
    /// BravatixMessageBox.AskInput'un açtığı giriş penceresi: açıklama, metin kutusu, Tamam / İptal.
    /// Tamam ile kapanınca girilen metin InputText'tedir.
    /// </summary>
    public class KasInputForm : XtraForm
    {
        private readonly LabelControl lblPrompt;
        private readonly TextEdit txtInput;
        private readonly SimpleButton btnOk;
        private readonly SimpleButton btnCancel;

        public KasInputForm(string prompt, string title, string defaultValue)
        {
            // A null title, prompt or default value becomes an empty string, so the controls never
            // receive null.
            Text = title ?? string.Empty;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            Font = new Font("Tahoma", 9F);
            ClientSize = new Size(400, 150);

            lblPrompt = new LabelControl
            {
                Text = prompt ?? string.Empty,
                Location = new Point(16, 16),
                AutoSizeMode = LabelAutoSizeMode.Vertical,
                Width = 368
            };

            txtInput = new TextEdit
            {
                Name = "txtInput",
                Location = new Point(16, 60),
                Size = new Size(368, 22)
            };
            txtInput.Text = defaultValue ?? string.Empty;

            // Because the button has a DialogResult, clicking it while the form is shown modally
            // closes the form with that result. No click handler is needed.
            btnOk = new SimpleButton
            {
                Name = "btnOk",
                Text = LanguageManager.T("Common.OK"),
                DialogResult = DialogResult.OK,
                Location = new Point(198, 104),
                Size = new Size(90, 30)
            };

            btnCancel = new SimpleButton
            {
                Name = "btnCancel",
                Text = LanguageManager.T("Common.Cancel"),
                DialogResult = DialogResult.Cancel,
                Location = new Point(294, 104),
                Size = new Size(90, 30)
            };

            Controls.Add(lblPrompt);
            Controls.Add(txtInput);
            Controls.Add(btnOk);
            Controls.Add(btnCancel);
            // Enter acts as OK and Esc acts as Cancel, wherever focus is.
            AcceptButton = btnOk;
            CancelButton = btnCancel;

            // Focus and selection wait for Shown because the text box can only take focus once the
            // form is visible. Selecting all lets the first keystroke replace the default value.
            Shown += (s, e) =>
            {
                txtInput.Focus();
                txtInput.SelectAll();
            };
        }

        /// <summary>Kullanıcının girdiği metin.</summary>
        public string InputText
        {
            get { return txtInput.Text; }
            // Assigning null stores an empty string, matching what the constructor does with a
            // null default.
            set { txtInput.Text = value ?? string.Empty; }
        }
    }
}
