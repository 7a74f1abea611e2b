/*
 * Edits the WhatsApp settings row of the active company. LoadData picks the first row with that
 * CompanyId and, if there is one, stores its key in RecordId before filling the editors.
 * SaveRecord looks that key up, or adds a new row for the active company when nothing is found. It
 * then writes the generated key back to RecordId, so a repeated save in the same form finds the
 * row it just created.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Localization;
using WelroRex.Security;

namespace WelroRex
{
    /// <summary>
    /// WhatsApp API ayarları: aktif şirketin Bravatix_WhatsAppSettings satırını yükler ve kaydeder.
    /// Teklif PDF'i WhatsApp ile gönderilirken (OfferShowForm) bu ayarlar kullanılır.
    /// </summary>
    public class WhatsAppAyarForm : BaseProcessForm
    {
        private LayoutControl layoutControl;
        private TextEdit txtBaseUrl;
        private TextEdit txtApiToken;
        private TextEdit txtPhoneNumber;
        private CheckEdit chkIsEnabled;

        protected override AppPermission? FormModule => AppPermission.WhatsAppSettings;

        public WhatsAppAyarForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            layoutControl = new LayoutControl { Dock = DockStyle.Fill };
            txtBaseUrl = new TextEdit { Name = "txtBaseUrl" };
            txtApiToken = new TextEdit { Name = "txtApiToken" };
            txtPhoneNumber = new TextEdit { Name = "txtPhoneNumber" };
            chkIsEnabled = new CheckEdit { Name = "chkIsEnabled", Checked = true };

            txtBaseUrl.Properties.MaxLength = 500;
            txtApiToken.Properties.PasswordChar = '*';
            txtPhoneNumber.Properties.MaxLength = 30;

            layoutControl.Controls.Add(txtBaseUrl);
            layoutControl.Controls.Add(txtApiToken);
            layoutControl.Controls.Add(txtPhoneNumber);
            layoutControl.Controls.Add(chkIsEnabled);

            var group = layoutControl.Root;
            group.TextVisible = false;
            group.AddItem(LanguageManager.T("Form.WhatsAppSetting.BaseUrl"), txtBaseUrl);
            group.AddItem(LanguageManager.T("Form.WhatsAppSetting.ApiToken"), txtApiToken);
            group.AddItem(LanguageManager.T("Form.WhatsAppSetting.PhoneNumber"), txtPhoneNumber);
            group.AddItem(LanguageManager.T("Common.Active"), chkIsEnabled);

            Controls.Add(layoutControl);
            layoutControl.BringToFront();

            FormTitle = LanguageManager.T("Menu.WhatsAppSetting");
            StartPosition = FormStartPosition.CenterParent;
            Width = 520;
            Height = 300;
        }

        protected override void LoadData()
        {
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                var companyId = MainForm.ActiveCompanyId;
                // With no OrderBy, if a company had several rows, which one is returned is not
                // specified.
                var setting = db.whatsappSettings.FirstOrDefault(w => w.CompanyId == companyId);
                if (setting == null) return;

                // Keeping the loaded key lets SaveRecord update this row instead of adding
                // another.
                RecordId = setting.ID;
                txtBaseUrl.Text = setting.BaseUrl;
                txtApiToken.Text = setting.ApiToken;
                txtPhoneNumber.Text = setting.PhoneNumber;
                chkIsEnabled.Checked = setting.IsEnabled;
            }
        }

        protected override bool ValidateForm()
        {
            // Only the URL is validated; the token and phone number may be left empty.
            if (string.IsNullOrWhiteSpace(txtBaseUrl.Text))
            {
                ShowWarning(LanguageManager.T("Form.Offer.WhatsAppUrlNotDefined"));
                txtBaseUrl.Focus();
                return false;
            }
            // The URL is trimmed before the check, matching what SaveRecord stores. A relative
            // value such as "/send" fails because an absolute URI is required.
            if (!Uri.IsWellFormedUriString(txtBaseUrl.Text.Trim(), UriKind.Absolute))
            {
                ShowWarning(LanguageManager.T("Form.Offer.WhatsAppUrlInvalid"));
                txtBaseUrl.Focus();
                return false;
            }
            return true;
        }

        protected override bool SaveRecord()
        {
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                // A null result, including a row deleted since loading, falls through to creating
                // a fresh row instead of failing.
                var setting = IsNewRecord ? null : db.whatsappSettings.Find(RecordId);
                if (setting == null)
                {
                    setting = new WhatsAppSetting { CompanyId = MainForm.ActiveCompanyId };
                    db.whatsappSettings.Add(setting);
                }

                setting.BaseUrl = txtBaseUrl.Text.Trim();
                setting.ApiToken = txtApiToken.Text.Trim();
                setting.PhoneNumber = txtPhoneNumber.Text.Trim();
                setting.IsEnabled = chkIsEnabled.Checked;
                db.SaveChanges();
                // For a new row the key generated by SaveChanges is available here.
                RecordId = setting.ID;
            }
            return true;
        }
    }
}
