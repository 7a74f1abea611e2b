/*
 * Edits the mail settings row of the active company. LoadData reads the first row for the company
 * ID, ValidateForm requires a server and a sender address, and SaveRecord updates that row or
 * inserts a new one. RecordId carries the loaded row's ID from LoadData to SaveRecord, and
 * receives the generated ID after an insert.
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
    /// E-posta (SMTP) ayarları: aktif şirketin Bravatix_MailSettings satırını yükler ve kaydeder.
    /// Teklif e-postaları (OfferShowForm) bu ayarlarla gönderilir.
    /// </summary>
    public class MailAyarForm : BaseProcessForm
    {
        private LayoutControl layoutControl;
        private TextEdit txtSmtp;
        private SpinEdit spinPort;
        private CheckEdit chkEnableSsl;
        private TextEdit txtFromMail;
        private TextEdit txtPassword;

        protected override AppPermission? FormModule => AppPermission.MailSettings;

        public MailAyarForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            layoutControl = new LayoutControl { Dock = DockStyle.Fill };
            txtSmtp = new TextEdit { Name = "txtSmtp" };
            spinPort = new SpinEdit { Name = "spinPort" };
            chkEnableSsl = new CheckEdit { Name = "chkEnableSsl", Checked = true };
            txtFromMail = new TextEdit { Name = "txtFromMail" };
            txtPassword = new TextEdit { Name = "txtPassword" };

            txtSmtp.Properties.MaxLength = 200;
            spinPort.Properties.MinValue = 1;
            spinPort.Properties.MaxValue = 65535;
            spinPort.Properties.IsFloatValue = false;
            txtFromMail.Properties.MaxLength = 200;
            txtPassword.Properties.PasswordChar = '*';

            layoutControl.Controls.Add(txtSmtp);
            layoutControl.Controls.Add(spinPort);
            layoutControl.Controls.Add(chkEnableSsl);
            layoutControl.Controls.Add(txtFromMail);
            layoutControl.Controls.Add(txtPassword);

            var group = layoutControl.Root;
            group.TextVisible = false;
            group.AddItem(LanguageManager.T("Form.MailSetting.Smtp"), txtSmtp);
            group.AddItem(LanguageManager.T("Form.MailSetting.Port"), spinPort);
            group.AddItem(LanguageManager.T("Form.MailSetting.EnableSsl"), chkEnableSsl);
            group.AddItem(LanguageManager.T("Form.MailSetting.FromMail"), txtFromMail);
            group.AddItem(LanguageManager.T("Form.MailSetting.Password"), txtPassword);

            Controls.Add(layoutControl);
            layoutControl.BringToFront();

            FormTitle = LanguageManager.T("Menu.MailSetting");
            StartPosition = FormStartPosition.CenterParent;
            Width = 480;
            Height = 320;
        }

        protected override void LoadData()
        {
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                var companyId = MainForm.ActiveCompanyId;
                var setting = db.mailSettings.FirstOrDefault(m => m.CompanyId == companyId);
                // With no row for the company, only port and SSL are filled from a fresh
                // MailSetting's defaults, RecordId is not set, and the text boxes stay empty.
                if (setting == null)
                {
                    var defaults = new MailSetting();
                    spinPort.Value = defaults.Port;
                    chkEnableSsl.Checked = defaults.EnableSSL;
                    return;
                }

                // Remembering the row ID lets SaveRecord update this row rather than add a second
                // one for the company.
                RecordId = setting.ID;
                txtSmtp.Text = setting.SMTP;
                spinPort.Value = setting.Port;
                chkEnableSsl.Checked = setting.EnableSSL;
                txtFromMail.Text = setting.FromMail;
                txtPassword.Text = setting.Password;
            }
        }

        protected override bool ValidateForm()
        {
            if (string.IsNullOrWhiteSpace(txtSmtp.Text))
            {
                ShowWarning(LanguageManager.T("Form.MailSetting.SmtpRequired"));
                txtSmtp.Focus();
                return false;
            }
            if (string.IsNullOrWhiteSpace(txtFromMail.Text))
            {
                ShowWarning(LanguageManager.T("Form.MailSetting.FromMailRequired"));
                txtFromMail.Focus();
                return false;
            }
            return true;
        }

        protected override bool SaveRecord()
        {
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                // If the form counts as new, or the remembered ID no longer finds a row, a new row
                // for the active company is added instead.
                var setting = IsNewRecord ? null : db.mailSettings.Find(RecordId);
                if (setting == null)
                {
                    setting = new MailSetting { CompanyId = MainForm.ActiveCompanyId };
                    db.mailSettings.Add(setting);
                }

                setting.SMTP = txtSmtp.Text.Trim();
                setting.Port = Convert.ToInt32(spinPort.Value);
                setting.EnableSSL = chkEnableSsl.Checked;
                setting.FromMail = txtFromMail.Text.Trim();
                // The password is stored exactly as typed, without the trimming applied to the
                // server and sender fields.
                setting.Password = txtPassword.Text;
                db.SaveChanges();
                // After SaveChanges an inserted row has its generated ID, so later saves from the
                // same form update it.
                RecordId = setting.ID;
            }
            return true;
        }
    }
}
