using System.Resources;

namespace WelroRex.Forms.CRM
{
    partial class RepresentativeProcessForm
    {
        private System.ComponentModel.IContainer components = null;

        private DevExpress.XtraLayout.LayoutControl layoutControlMain;
        private DevExpress.XtraLayout.LayoutControlGroup lcgRoot;

        private DevExpress.XtraEditors.TextEdit txtCode;
        private DevExpress.XtraEditors.TextEdit txtName;
        private DevExpress.XtraEditors.TextEdit txtPhone;
        private DevExpress.XtraEditors.TextEdit txtGSM;
        private DevExpress.XtraEditors.TextEdit txtEmail;
        private DevExpress.XtraEditors.SpinEdit spinCommissionRate;
        private DevExpress.XtraEditors.MemoEdit memoDescription;
        private DevExpress.XtraEditors.ToggleSwitch toggleSwitchStatus;

        private DevExpress.XtraLayout.LayoutControlItem layoutItemCode;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemName;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemPhone;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemGSM;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemEmail;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemCommissionRate;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemDescription;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemStatus;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceBottom;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.txtCode = new DevExpress.XtraEditors.TextEdit();
            this.txtName = new DevExpress.XtraEditors.TextEdit();
            this.txtPhone = new DevExpress.XtraEditors.TextEdit();
            this.txtGSM = new DevExpress.XtraEditors.TextEdit();
            this.txtEmail = new DevExpress.XtraEditors.TextEdit();
            this.spinCommissionRate = new DevExpress.XtraEditors.SpinEdit();
            this.memoDescription = new DevExpress.XtraEditors.MemoEdit();
            this.toggleSwitchStatus = new DevExpress.XtraEditors.ToggleSwitch();
            this.layoutControlMain = new DevExpress.XtraLayout.LayoutControl();
            this.lcgRoot = new DevExpress.XtraLayout.LayoutControlGroup();
            this.layoutItemCode = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemName = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemPhone = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemGSM = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemEmail = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemCommissionRate = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemDescription = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemStatus = new DevExpress.XtraLayout.LayoutControlItem();
            this.emptySpaceBottom = new DevExpress.XtraLayout.EmptySpaceItem();

            ((System.ComponentModel.ISupportInitialize)(this.txtCode.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtPhone.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtGSM.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtEmail.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinCommissionRate.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.memoDescription.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.toggleSwitchStatus.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlMain)).BeginInit();
            this.layoutControlMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lcgRoot)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemCode)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemName)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemPhone)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemGSM)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemEmail)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemCommissionRate)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemDescription)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemStatus)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceBottom)).BeginInit();
            this.SuspendLayout();

            // txtCode
            this.txtCode.Name = "txtCode";
            this.txtCode.Properties.MaxLength = 50;

            // txtName
            this.txtName.Name = "txtName";
            this.txtName.Properties.MaxLength = 200;

            // txtPhone
            this.txtPhone.Name = "txtPhone";
            this.txtPhone.Properties.MaxLength = 50;

            // txtGSM
            this.txtGSM.Name = "txtGSM";
            this.txtGSM.Properties.MaxLength = 50;

            // txtEmail
            this.txtEmail.Name = "txtEmail";
            this.txtEmail.Properties.MaxLength = 200;

            // spinCommissionRate
            this.spinCommissionRate.Name = "spinCommissionRate";
            this.spinCommissionRate.Properties.MinValue = 0M;
            this.spinCommissionRate.Properties.MaxValue = 100M;
            this.spinCommissionRate.Properties.Increment = 0.5M;
            this.spinCommissionRate.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.spinCommissionRate.Properties.EditFormat.FormatString = "N2";
            this.spinCommissionRate.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.spinCommissionRate.Properties.DisplayFormat.FormatString = "N2";

            // memoDescription
            this.memoDescription.Name = "memoDescription";
            this.memoDescription.Properties.MaxLength = 500;

            // toggleSwitchStatus
            this.toggleSwitchStatus.Name = "toggleSwitchStatus";
            this.toggleSwitchStatus.Properties.OnText = "Aktif";
            this.toggleSwitchStatus.Properties.OffText = "Pasif";

            // layoutControlMain
            this.layoutControlMain.Controls.Add(this.txtCode);
            this.layoutControlMain.Controls.Add(this.txtName);
            this.layoutControlMain.Controls.Add(this.txtPhone);
            this.layoutControlMain.Controls.Add(this.txtGSM);
            this.layoutControlMain.Controls.Add(this.txtEmail);
            this.layoutControlMain.Controls.Add(this.spinCommissionRate);
            this.layoutControlMain.Controls.Add(this.memoDescription);
            this.layoutControlMain.Controls.Add(this.toggleSwitchStatus);
            this.layoutControlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutControlMain.Location = new System.Drawing.Point(0, 0);
            this.layoutControlMain.Name = "layoutControlMain";
            this.layoutControlMain.Root = this.lcgRoot;
            this.layoutControlMain.Size = new System.Drawing.Size(550, 420);

            // lcgRoot
            this.lcgRoot.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.False;
            this.lcgRoot.GroupBordersVisible = false;
            this.lcgRoot.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
                this.layoutItemCode, this.layoutItemName, this.layoutItemStatus,
                this.layoutItemPhone, this.layoutItemGSM, this.layoutItemEmail,
                this.layoutItemCommissionRate, this.layoutItemDescription,
                this.emptySpaceBottom});
            this.lcgRoot.Name = "lcgRoot";
            this.lcgRoot.Padding = new DevExpress.XtraLayout.Utils.Padding(10, 10, 10, 10);

            // layoutItemCode
            this.layoutItemCode.Control = this.txtCode;
            this.layoutItemCode.Location = new System.Drawing.Point(0, 0);
            this.layoutItemCode.Name = "layoutItemCode";
            this.layoutItemCode.Size = new System.Drawing.Size(265, 26);
            this.layoutItemCode.Text = "Kod";
            this.layoutItemCode.TextSize = new System.Drawing.Size(110, 13);

            // layoutItemName
            this.layoutItemName.Control = this.txtName;
            this.layoutItemName.Location = new System.Drawing.Point(265, 0);
            this.layoutItemName.Name = "layoutItemName";
            this.layoutItemName.Size = new System.Drawing.Size(265, 26);
            this.layoutItemName.Text = "Ad Soyad";
            this.layoutItemName.TextSize = new System.Drawing.Size(110, 13);

            // layoutItemStatus
            this.layoutItemStatus.Control = this.toggleSwitchStatus;
            this.layoutItemStatus.Location = new System.Drawing.Point(0, 26);
            this.layoutItemStatus.Name = "layoutItemStatus";
            this.layoutItemStatus.Size = new System.Drawing.Size(530, 26);
            this.layoutItemStatus.Text = "Durum";
            this.layoutItemStatus.TextSize = new System.Drawing.Size(110, 13);

            // layoutItemPhone
            this.layoutItemPhone.Control = this.txtPhone;
            this.layoutItemPhone.Location = new System.Drawing.Point(0, 52);
            this.layoutItemPhone.Name = "layoutItemPhone";
            this.layoutItemPhone.Size = new System.Drawing.Size(265, 26);
            this.layoutItemPhone.Text = "Telefon";
            this.layoutItemPhone.TextSize = new System.Drawing.Size(110, 13);

            // layoutItemGSM
            this.layoutItemGSM.Control = this.txtGSM;
            this.layoutItemGSM.Location = new System.Drawing.Point(265, 52);
            this.layoutItemGSM.Name = "layoutItemGSM";
            this.layoutItemGSM.Size = new System.Drawing.Size(265, 26);
            this.layoutItemGSM.Text = "GSM";
            this.layoutItemGSM.TextSize = new System.Drawing.Size(110, 13);

            // layoutItemEmail
            this.layoutItemEmail.Control = this.txtEmail;
            this.layoutItemEmail.Location = new System.Drawing.Point(0, 78);
            this.layoutItemEmail.Name = "layoutItemEmail";
            this.layoutItemEmail.Size = new System.Drawing.Size(530, 26);
            this.layoutItemEmail.Text = "E-Mail";
            this.layoutItemEmail.TextSize = new System.Drawing.Size(110, 13);

            // layoutItemCommissionRate
            this.layoutItemCommissionRate.Control = this.spinCommissionRate;
            this.layoutItemCommissionRate.Location = new System.Drawing.Point(0, 104);
            this.layoutItemCommissionRate.Name = "layoutItemCommissionRate";
            this.layoutItemCommissionRate.Size = new System.Drawing.Size(265, 26);
            this.layoutItemCommissionRate.Text = "Komisyon Oranı (%)";
            this.layoutItemCommissionRate.TextSize = new System.Drawing.Size(110, 13);

            // layoutItemDescription
            this.layoutItemDescription.Control = this.memoDescription;
            this.layoutItemDescription.Location = new System.Drawing.Point(0, 130);
            this.layoutItemDescription.Name = "layoutItemDescription";
            this.layoutItemDescription.Size = new System.Drawing.Size(530, 80);
            this.layoutItemDescription.Text = "Açıklama";
            this.layoutItemDescription.TextSize = new System.Drawing.Size(110, 13);

            // emptySpaceBottom
            this.emptySpaceBottom.AllowHotTrack = false;
            this.emptySpaceBottom.Location = new System.Drawing.Point(0, 210);
            this.emptySpaceBottom.Name = "emptySpaceBottom";
            this.emptySpaceBottom.Size = new System.Drawing.Size(530, 180);

            // RepresentativeProcessForm
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(550, 470);
            this.Controls.Add(this.layoutControlMain);
            this.Icon = global::WelroRex.Properties.Resources.AppIcon;
            this.Name = "RepresentativeProcessForm";
            this.Text = "Temsilci Kartı";
            this.Controls.SetChildIndex(this.layoutControlMain, 0);

            ((System.ComponentModel.ISupportInitialize)(this.txtCode.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtPhone.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtGSM.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtEmail.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinCommissionRate.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.memoDescription.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.toggleSwitchStatus.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceBottom)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemCode)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemName)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemPhone)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemGSM)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemEmail)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemCommissionRate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemDescription)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemStatus)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lcgRoot)).EndInit();
            this.layoutControlMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlMain)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
