/*
 * A dialog that edits the e-document provider setting for the active company. On Load it
 * translates the captions, reads the first matching setting row (or builds an unsaved default) and
 * copies it into the editors. Save copies the editor values back into that same entity, upserts it
 * by ID and closes with OK. Test Connection copies the values the same way and asks a client built
 * from them to open a session, without writing to the database. Both buttons change the shared
 * _setting field, so values bound before a test are carried into a later save.
 */
using DevExpress.Utils;
using DevExpress.XtraEditors;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Integrations.EDoc;
using WelroRex.Localization;
using WelroRex.Properties;
using System;
using System.Data.Entity.Migrations;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace WelroRex.Forms.EDocument
{
    public class EDocumentProviderSettingsForm : XtraForm
    {
        /// <summary>
        /// Entity read in LoadSettings after its context is disposed, so it is detached;
        /// btnSave_Click attaches it to a new context through the ID-keyed upsert.
        /// </summary>
        private EDocumentProviderSetting _setting;

        public EDocumentProviderSettingsForm()
        {
            InitializeComponent();
            // Captions and data are filled on Load, not in the constructor, so the database is
            // read only when the form is shown.
            this.Load += EDocumentProviderSettingsForm_Load;
        }

        private void EDocumentProviderSettingsForm_Load(object sender, EventArgs e)
        {
            ApplyLocalization();
            LoadSettings();
        }

        private void ApplyLocalization()
        {
            this.Text = LanguageManager.T("EDocument.ProviderSettingsTitle");
            lblProviderType.Text = LanguageManager.T("EDocument.ProviderType");
            lblEnvironment.Text = LanguageManager.T("EDocument.Environment");
            lblServiceUrl.Text = LanguageManager.T("EDocument.ServiceUrl");
            lblUserName.Text = LanguageManager.T("Common.UserName");
            lblPassword.Text = LanguageManager.T("Common.Password");
            lblSenderIdentifier.Text = LanguageManager.T("EDocument.SenderIdentifier");
            lblSenderPkAlias.Text = LanguageManager.T("EDocument.SenderPkAlias");
            lblSenderGbAlias.Text = LanguageManager.T("EDocument.SenderGbAlias");
            chkIsActive.Text = LanguageManager.T("Common.Active");
            btnSave.Text = LanguageManager.T("Common.Save");
            btnTestConnection.Text = LanguageManager.T("EDocument.TestConnection");
        }

        private void LoadSettings()
        {
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                // With no active company the query and the default both use CompanyId 0.
                int companyId = MainForm.ActiveCompanyId ?? 0;
                _setting = db.eDocumentProviderSettings.FirstOrDefault(x => x.CompanyId == companyId);
            }

            // No row for the company yields a default whose ID is not set here; the save's match
            // on ID then decides between insert and update.
            if (_setting == null)
            {
                _setting = new EDocumentProviderSetting
                {
                    CompanyId = MainForm.ActiveCompanyId ?? 0,
                    IsActive = false,
                    ProviderType = "IZIBIZ",
                    EnvironmentType = "TEST",
                    UpdateDate = DateTime.Now
                };
            }

            BindToUI();
        }

        private void BindToUI()
        {
            // Null stored values fall back to the same defaults that BindFromUI uses, which are
            // items added to the combos in InitializeComponent.
            cmbProviderType.SelectedItem = _setting.ProviderType ?? "IZIBIZ";
            cmbEnvironment.SelectedItem = _setting.EnvironmentType ?? "TEST";
            txtServiceUrl.Text = _setting.ServiceUrl ?? "";
            txtUserName.Text = _setting.UserName ?? "";
            txtPassword.Text = _setting.Password ?? "";
            txtSenderIdentifier.Text = _setting.SenderIdentifier ?? "";
            txtSenderPkAlias.Text = _setting.SenderPkAlias ?? "";
            txtSenderGbAlias.Text = _setting.SenderGbAlias ?? "";
            chkIsActive.Checked = _setting.IsActive;
        }

        private void BindFromUI()
        {
            // Text values are trimmed, so a field holding only spaces is stored as an empty
            // string, and spaces at either end of the password are dropped too.
            _setting.ProviderType = cmbProviderType.SelectedItem?.ToString() ?? "IZIBIZ";
            _setting.EnvironmentType = cmbEnvironment.SelectedItem?.ToString() ?? "TEST";
            _setting.ServiceUrl = txtServiceUrl.Text.Trim();
            _setting.UserName = txtUserName.Text.Trim();
            _setting.Password = txtPassword.Text.Trim();
            _setting.SenderIdentifier = txtSenderIdentifier.Text.Trim();
            _setting.SenderPkAlias = txtSenderPkAlias.Text.Trim();
            _setting.SenderGbAlias = txtSenderGbAlias.Text.Trim();
            _setting.IsActive = chkIsActive.Checked;
            _setting.UpdateDate = DateTime.Now;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            BindFromUI();

            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                // AddOrUpdate looks up a row by ID in this fresh context: it updates that row from
                // _setting if found, otherwise it inserts _setting.
                db.eDocumentProviderSettings.AddOrUpdate(s => s.ID, _setting);
                db.SaveChanges();
            }

            XtraMessageBox.Show(
                LanguageManager.T("EDocument.SettingsSaved"),
                LanguageManager.T("MsgTitle.Info"),
                MessageBoxButtons.OK,
                MessageBoxIcon.Asterisk);

            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Tests the values currently in the editors, not the saved row. Because BindFromUI writes
        /// into _setting, the tested values are the ones a later Save will persist. All exceptions
        /// are shown in a message box, so none escape this async void handler.
        /// </summary>
        private async void btnTestConnection_Click(object sender, EventArgs e)
        {
            BindFromUI();
            // Disabled while the session call is awaited so a second click cannot start a parallel
            // test; finally re-enables it on success or failure.
            btnTestConnection.Enabled = false;

            try
            {
                var client = EDocumentProviderClientFactory.CreateFromSetting(
                    MainForm.ConnectionString,
                    _setting);

                await client.EnsureSessionAsync(CancellationToken.None);

                XtraMessageBox.Show(
                    LanguageManager.T("EDocument.TestConnectionSuccess"),
                    LanguageManager.T("MsgTitle.Success"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);
            }
            catch (Exception ex)
            {
                // The localized failure text is used as a format string with the exception message
                // as argument {0}.
                XtraMessageBox.Show(
                    string.Format(LanguageManager.T("EDocument.TestConnectionFailed"), ex.Message),
                    LanguageManager.T("MsgTitle.Error"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            finally
            {
                btnTestConnection.Enabled = true;
            }
        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes the designer component container, if one was created, before the base form
        /// releases its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private DevExpress.XtraEditors.LabelControl lblProviderType;
        private DevExpress.XtraEditors.ComboBoxEdit cmbProviderType;
        private DevExpress.XtraEditors.LabelControl lblEnvironment;
        private DevExpress.XtraEditors.ComboBoxEdit cmbEnvironment;
        private DevExpress.XtraEditors.LabelControl lblServiceUrl;
        private DevExpress.XtraEditors.TextEdit txtServiceUrl;
        private DevExpress.XtraEditors.LabelControl lblUserName;
        private DevExpress.XtraEditors.TextEdit txtUserName;
        private DevExpress.XtraEditors.LabelControl lblPassword;
        private DevExpress.XtraEditors.TextEdit txtPassword;
        private DevExpress.XtraEditors.LabelControl lblSenderIdentifier;
        private DevExpress.XtraEditors.TextEdit txtSenderIdentifier;
        private DevExpress.XtraEditors.LabelControl lblSenderPkAlias;
        private DevExpress.XtraEditors.TextEdit txtSenderPkAlias;
        private DevExpress.XtraEditors.LabelControl lblSenderGbAlias;
        private DevExpress.XtraEditors.TextEdit txtSenderGbAlias;
        private DevExpress.XtraEditors.CheckEdit chkIsActive;
        private DevExpress.XtraEditors.SimpleButton btnSave;
        private DevExpress.XtraEditors.SimpleButton btnTestConnection;

        /// <summary>
        /// Designer layout. The Turkish captions set here are replaced by ApplyLocalization on
        /// Load. Provider offers only IZIBIZ and environment offers TEST or PROD; DisableTextEditor
        /// keeps free text out of both combos, so their SelectedItem is always a listed string or
        /// null.
        /// </summary>
        private void InitializeComponent()
        {
            lblProviderType = new LabelControl();
            cmbProviderType = new ComboBoxEdit();
            lblEnvironment = new LabelControl();
            cmbEnvironment = new ComboBoxEdit();
            lblServiceUrl = new LabelControl();
            txtServiceUrl = new TextEdit();
            lblUserName = new LabelControl();
            txtUserName = new TextEdit();
            lblPassword = new LabelControl();
            txtPassword = new TextEdit();
            lblSenderIdentifier = new LabelControl();
            txtSenderIdentifier = new TextEdit();
            lblSenderPkAlias = new LabelControl();
            txtSenderPkAlias = new TextEdit();
            lblSenderGbAlias = new LabelControl();
            txtSenderGbAlias = new TextEdit();
            chkIsActive = new CheckEdit();
            btnSave = new SimpleButton();
            btnTestConnection = new SimpleButton();
            ((System.ComponentModel.ISupportInitialize)cmbProviderType.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)cmbEnvironment.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)txtServiceUrl.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)txtUserName.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)txtPassword.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)txtSenderIdentifier.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)txtSenderPkAlias.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)txtSenderGbAlias.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)chkIsActive.Properties).BeginInit();
            SuspendLayout();
            // 
            // lblProviderType
            // 
            lblProviderType.Appearance.Font = new System.Drawing.Font("Tahoma", 9.75F, FontStyle.Bold);
            lblProviderType.Appearance.Options.UseFont = true;
            lblProviderType.Location = new Point(20, 20);
            lblProviderType.Name = "lblProviderType";
            lblProviderType.Size = new Size(120, 16);
            lblProviderType.Text = "Sağlayıcı Tipi";
            // 
            // cmbProviderType
            // 
            cmbProviderType.Location = new Point(160, 17);
            cmbProviderType.Name = "cmbProviderType";
            cmbProviderType.Properties.Items.AddRange(new object[] { "IZIBIZ" });
            cmbProviderType.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            cmbProviderType.Size = new Size(280, 22);
            cmbProviderType.TabIndex = 0;
            // 
            // lblEnvironment
            // 
            lblEnvironment.Appearance.Font = new System.Drawing.Font("Tahoma", 9.75F, FontStyle.Bold);
            lblEnvironment.Appearance.Options.UseFont = true;
            lblEnvironment.Location = new Point(20, 52);
            lblEnvironment.Name = "lblEnvironment";
            lblEnvironment.Size = new Size(120, 16);
            lblEnvironment.Text = "Ortam";
            // 
            // cmbEnvironment
            // 
            cmbEnvironment.Location = new Point(160, 49);
            cmbEnvironment.Name = "cmbEnvironment";
            cmbEnvironment.Properties.Items.AddRange(new object[] { "TEST", "PROD" });
            cmbEnvironment.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            cmbEnvironment.Size = new Size(280, 22);
            cmbEnvironment.TabIndex = 1;
            // 
            // lblServiceUrl
            // 
            lblServiceUrl.Appearance.Font = new System.Drawing.Font("Tahoma", 9.75F, FontStyle.Bold);
            lblServiceUrl.Appearance.Options.UseFont = true;
            lblServiceUrl.Location = new Point(20, 84);
            lblServiceUrl.Name = "lblServiceUrl";
            lblServiceUrl.Size = new Size(120, 16);
            lblServiceUrl.Text = "Servis URL";
            // 
            // txtServiceUrl
            // 
            txtServiceUrl.Location = new Point(160, 81);
            txtServiceUrl.Name = "txtServiceUrl";
            txtServiceUrl.Size = new Size(280, 22);
            txtServiceUrl.TabIndex = 2;
            // 
            // lblUserName
            // 
            lblUserName.Appearance.Font = new System.Drawing.Font("Tahoma", 9.75F, FontStyle.Bold);
            lblUserName.Appearance.Options.UseFont = true;
            lblUserName.Location = new Point(20, 116);
            lblUserName.Name = "lblUserName";
            lblUserName.Size = new Size(120, 16);
            lblUserName.Text = "Kullanıcı Adı";
            // 
            // txtUserName
            // 
            txtUserName.Location = new Point(160, 113);
            txtUserName.Name = "txtUserName";
            txtUserName.Size = new Size(280, 22);
            txtUserName.TabIndex = 3;
            // 
            // lblPassword
            // 
            lblPassword.Appearance.Font = new System.Drawing.Font("Tahoma", 9.75F, FontStyle.Bold);
            lblPassword.Appearance.Options.UseFont = true;
            lblPassword.Location = new Point(20, 148);
            lblPassword.Name = "lblPassword";
            lblPassword.Size = new Size(120, 16);
            lblPassword.Text = "Şifre";
            // 
            // txtPassword
            // 
            txtPassword.Location = new Point(160, 145);
            txtPassword.Name = "txtPassword";
            txtPassword.Properties.PasswordChar = '*';
            txtPassword.Size = new Size(280, 22);
            txtPassword.TabIndex = 4;
            // 
            // lblSenderIdentifier
            // 
            lblSenderIdentifier.Appearance.Font = new System.Drawing.Font("Tahoma", 9.75F, FontStyle.Bold);
            lblSenderIdentifier.Appearance.Options.UseFont = true;
            lblSenderIdentifier.Location = new Point(20, 180);
            lblSenderIdentifier.Name = "lblSenderIdentifier";
            lblSenderIdentifier.Size = new Size(120, 16);
            lblSenderIdentifier.Text = "Gönderici VKN";
            // 
            // txtSenderIdentifier
            // 
            txtSenderIdentifier.Location = new Point(160, 177);
            txtSenderIdentifier.Name = "txtSenderIdentifier";
            txtSenderIdentifier.Size = new Size(280, 22);
            txtSenderIdentifier.TabIndex = 5;
            // 
            // lblSenderPkAlias
            // 
            lblSenderPkAlias.Appearance.Font = new System.Drawing.Font("Tahoma", 9.75F, FontStyle.Bold);
            lblSenderPkAlias.Appearance.Options.UseFont = true;
            lblSenderPkAlias.Location = new Point(20, 212);
            lblSenderPkAlias.Name = "lblSenderPkAlias";
            lblSenderPkAlias.Size = new Size(120, 16);
            lblSenderPkAlias.Text = "PK Alias";
            // 
            // txtSenderPkAlias
            // 
            txtSenderPkAlias.Location = new Point(160, 209);
            txtSenderPkAlias.Name = "txtSenderPkAlias";
            txtSenderPkAlias.Size = new Size(280, 22);
            txtSenderPkAlias.TabIndex = 6;
            // 
            // lblSenderGbAlias
            // 
            lblSenderGbAlias.Appearance.Font = new System.Drawing.Font("Tahoma", 9.75F, FontStyle.Bold);
            lblSenderGbAlias.Appearance.Options.UseFont = true;
            lblSenderGbAlias.Location = new Point(20, 244);
            lblSenderGbAlias.Name = "lblSenderGbAlias";
            lblSenderGbAlias.Size = new Size(120, 16);
            lblSenderGbAlias.Text = "GB Alias";
            // 
            // txtSenderGbAlias
            // 
            txtSenderGbAlias.Location = new Point(160, 241);
            txtSenderGbAlias.Name = "txtSenderGbAlias";
            txtSenderGbAlias.Size = new Size(280, 22);
            txtSenderGbAlias.TabIndex = 7;
            // 
            // chkIsActive
            // 
            chkIsActive.Location = new Point(160, 276);
            chkIsActive.Name = "chkIsActive";
            chkIsActive.Properties.Caption = "Aktif";
            chkIsActive.Size = new Size(120, 20);
            chkIsActive.TabIndex = 8;
            // 
            // btnTestConnection
            // 
            btnTestConnection.Location = new Point(160, 310);
            btnTestConnection.Name = "btnTestConnection";
            btnTestConnection.Size = new Size(135, 32);
            btnTestConnection.TabIndex = 9;
            btnTestConnection.Text = "Bağlantı Testi";
            btnTestConnection.Click += btnTestConnection_Click;
            // 
            // btnSave
            // 
            btnSave.Location = new Point(305, 310);
            btnSave.Name = "btnSave";
            btnSave.Size = new Size(135, 32);
            btnSave.TabIndex = 10;
            btnSave.Text = "Kaydet";
            btnSave.Click += btnSave_Click;
            // 
            // EDocumentProviderSettingsForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(460, 360);
            Controls.Add(btnSave);
            Controls.Add(btnTestConnection);
            Controls.Add(chkIsActive);
            Controls.Add(txtSenderGbAlias);
            Controls.Add(lblSenderGbAlias);
            Controls.Add(txtSenderPkAlias);
            Controls.Add(lblSenderPkAlias);
            Controls.Add(txtSenderIdentifier);
            Controls.Add(lblSenderIdentifier);
            Controls.Add(txtPassword);
            Controls.Add(lblPassword);
            Controls.Add(txtUserName);
            Controls.Add(lblUserName);
            Controls.Add(txtServiceUrl);
            Controls.Add(lblServiceUrl);
            Controls.Add(cmbEnvironment);
            Controls.Add(lblEnvironment);
            Controls.Add(cmbProviderType);
            Controls.Add(lblProviderType);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            this.Icon = Resources.AppIcon;
            Name = "EDocumentProviderSettingsForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "E-Belge Sağlayıcı Ayarları";
            ((System.ComponentModel.ISupportInitialize)cmbProviderType.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)cmbEnvironment.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)txtServiceUrl.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)txtUserName.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)txtPassword.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)txtSenderIdentifier.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)txtSenderPkAlias.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)txtSenderGbAlias.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)chkIsActive.Properties).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
