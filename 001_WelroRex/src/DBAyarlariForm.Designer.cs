using WelroRex.Properties;
using System.Windows.Forms;

namespace WelroRex
{
    partial class DBAyarForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.LabelControl labelControl2;
        private DevExpress.XtraEditors.LabelControl labelControl3;
        private DevExpress.XtraEditors.LabelControl labelControl4;
        private DevExpress.XtraEditors.ComboBoxEdit cmbServer;
        private DevExpress.XtraEditors.TextEdit txtDatabase;
        private DevExpress.XtraEditors.TextEdit txtUserName;
        private DevExpress.XtraEditors.TextEdit txtPassword;
        private DevExpress.XtraEditors.SimpleButton btnSave;
        private DevExpress.XtraEditors.SimpleButton btnTest;
        private DevExpress.XtraEditors.LabelControl lblStatus;
        private static string iniFilePath = Program.GetIniFilePath();

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DBAyarForm));
            labelControl1 = new DevExpress.XtraEditors.LabelControl();
            labelControl2 = new DevExpress.XtraEditors.LabelControl();
            labelControl3 = new DevExpress.XtraEditors.LabelControl();
            labelControl4 = new DevExpress.XtraEditors.LabelControl();
            cmbServer = new DevExpress.XtraEditors.ComboBoxEdit();
            txtDatabase = new DevExpress.XtraEditors.TextEdit();
            txtUserName = new DevExpress.XtraEditors.TextEdit();
            txtPassword = new DevExpress.XtraEditors.TextEdit();
            btnSave = new DevExpress.XtraEditors.SimpleButton();
            btnTest = new DevExpress.XtraEditors.SimpleButton();
            lblStatus = new DevExpress.XtraEditors.LabelControl();
            ((System.ComponentModel.ISupportInitialize)cmbServer.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)txtDatabase.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)txtUserName.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)txtPassword.Properties).BeginInit();
            SuspendLayout();
            // 
            // labelControl1
            // 
            labelControl1.Appearance.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            labelControl1.Appearance.Options.UseFont = true;
            labelControl1.Location = new System.Drawing.Point(29, 50);
            labelControl1.Name = "labelControl1";
            labelControl1.Size = new System.Drawing.Size(44, 16);
            labelControl1.TabIndex = 0;
            labelControl1.Text = "Server";
            // 
            // labelControl2
            // 
            labelControl2.Appearance.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            labelControl2.Appearance.Options.UseFont = true;
            labelControl2.Location = new System.Drawing.Point(29, 85);
            labelControl2.Name = "labelControl2";
            labelControl2.Size = new System.Drawing.Size(62, 16);
            labelControl2.TabIndex = 1;
            labelControl2.Text = "Database";
            // 
            // labelControl3
            // 
            labelControl3.Appearance.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            labelControl3.Appearance.Options.UseFont = true;
            labelControl3.Location = new System.Drawing.Point(29, 120);
            labelControl3.Name = "labelControl3";
            labelControl3.Size = new System.Drawing.Size(68, 16);
            labelControl3.TabIndex = 2;
            labelControl3.Text = "User Name";
            // 
            // labelControl4
            // 
            labelControl4.Appearance.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            labelControl4.Appearance.Options.UseFont = true;
            labelControl4.Location = new System.Drawing.Point(28, 155);
            labelControl4.Name = "labelControl4";
            labelControl4.Size = new System.Drawing.Size(63, 16);
            labelControl4.TabIndex = 3;
            labelControl4.Text = "Password";
            // 
            // cmbServer
            // 
            cmbServer.Location = new System.Drawing.Point(153, 49);
            cmbServer.Name = "cmbServer";
            cmbServer.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.Standard;
            cmbServer.Size = new System.Drawing.Size(182, 20);
            cmbServer.TabIndex = 4;
            // 
            // txtDatabase
            // 
            txtDatabase.Location = new System.Drawing.Point(153, 84);
            txtDatabase.Name = "txtDatabase";
            txtDatabase.Size = new System.Drawing.Size(182, 20);
            txtDatabase.TabIndex = 5;
            // 
            // txtUserName
            // 
            txtUserName.Location = new System.Drawing.Point(153, 119);
            txtUserName.Name = "txtUserName";
            txtUserName.Size = new System.Drawing.Size(182, 20);
            txtUserName.TabIndex = 6;
            // 
            // txtPassword
            // 
            txtPassword.Location = new System.Drawing.Point(153, 154);
            txtPassword.Name = "txtPassword";
            txtPassword.Properties.PasswordChar = '*';
            txtPassword.Size = new System.Drawing.Size(182, 20);
            txtPassword.TabIndex = 7;
            // 
            // btnSave
            // 
            btnSave.ImageOptions.Image = (System.Drawing.Image)resources.GetObject("btnSave.ImageOptions.Image");
            btnSave.Location = new System.Drawing.Point(209, 193);
            btnSave.Name = "btnSave";
            btnSave.Size = new System.Drawing.Size(126, 38);
            btnSave.TabIndex = 8;
            btnSave.Text = "Kaydet";
            btnSave.Click += btnSave_Click;
            // 
            // btnTest
            // 
            btnTest.ImageOptions.Image = (System.Drawing.Image)resources.GetObject("btnTest.ImageOptions.Image");
            btnTest.Location = new System.Drawing.Point(28, 193);
            btnTest.Name = "btnTest";
            btnTest.Size = new System.Drawing.Size(128, 38);
            btnTest.TabIndex = 9;
            btnTest.Text = "Test Et";
            btnTest.Click += btnTest_Click;
            // 
            // lblStatus
            // 
            lblStatus.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Italic);
            lblStatus.Appearance.ForeColor = System.Drawing.Color.Gray;
            lblStatus.Appearance.Options.UseFont = true;
            lblStatus.Appearance.Options.UseForeColor = true;
            lblStatus.Location = new System.Drawing.Point(29, 20);
            lblStatus.Name = "lblStatus";
            lblStatus.Size = new System.Drawing.Size(0, 13);
            lblStatus.TabIndex = 10;
            // 
            // DBAyarForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(376, 256);
            Controls.Add(lblStatus);
            Controls.Add(btnTest);
            Controls.Add(btnSave);
            Controls.Add(txtPassword);
            Controls.Add(txtUserName);
            Controls.Add(txtDatabase);
            Controls.Add(cmbServer);
            Controls.Add(labelControl4);
            Controls.Add(labelControl3);
            Controls.Add(labelControl2);
            Controls.Add(labelControl1);
            Icon = Properties.Resources.AppIcon;
            Name = "DBAyarForm";
            Text = "Veritabanı Ayarları";
            Load += DBAyarForm_Load;
            ((System.ComponentModel.ISupportInitialize)cmbServer.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)txtDatabase.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)txtUserName.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)txtPassword.Properties).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
