namespace WelroRex.Forms.Settings
{
    partial class ApiServiceForm
    {
        private System.ComponentModel.IContainer components = null;

        private DevExpress.XtraLayout.LayoutControl layoutControl1;
        private DevExpress.XtraEditors.LabelControl lblStatus;
        private DevExpress.XtraEditors.LabelControl lblServiceName;
        private DevExpress.XtraEditors.LabelControl lblPort;
        private DevExpress.XtraEditors.LabelControl lblApiUrl;
        private DevExpress.XtraEditors.TextEdit txtApiKey;
        private DevExpress.XtraEditors.SimpleButton btnInstall;
        private DevExpress.XtraEditors.SimpleButton btnUninstall;
        private DevExpress.XtraEditors.SimpleButton btnStart;
        private DevExpress.XtraEditors.SimpleButton btnStop;
        private DevExpress.XtraEditors.SimpleButton btnOpenDocs;
        private DevExpress.XtraEditors.SimpleButton btnCopyKey;
        private DevExpress.XtraEditors.SimpleButton btnRefresh;
        private DevExpress.XtraEditors.PanelControl panelStatus;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup1;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemStatus;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemServiceName;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemPort;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemApiUrl;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemApiKey;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemInstall;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemUninstall;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemStart;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemStop;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemOpenDocs;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemCopyKey;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemRefresh;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemPanel;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem1;
        private DevExpress.XtraLayout.LayoutControlGroup grpServiceInfo;
        private DevExpress.XtraLayout.LayoutControlGroup grpActions;
        private DevExpress.XtraLayout.LayoutControlGroup grpApiAccess;
        private System.Windows.Forms.Timer timerRefresh;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.layoutControl1 = new DevExpress.XtraLayout.LayoutControl();
            this.lblStatus = new DevExpress.XtraEditors.LabelControl();
            this.lblServiceName = new DevExpress.XtraEditors.LabelControl();
            this.lblPort = new DevExpress.XtraEditors.LabelControl();
            this.lblApiUrl = new DevExpress.XtraEditors.LabelControl();
            this.txtApiKey = new DevExpress.XtraEditors.TextEdit();
            this.btnInstall = new DevExpress.XtraEditors.SimpleButton();
            this.btnUninstall = new DevExpress.XtraEditors.SimpleButton();
            this.btnStart = new DevExpress.XtraEditors.SimpleButton();
            this.btnStop = new DevExpress.XtraEditors.SimpleButton();
            this.btnOpenDocs = new DevExpress.XtraEditors.SimpleButton();
            this.btnCopyKey = new DevExpress.XtraEditors.SimpleButton();
            this.btnRefresh = new DevExpress.XtraEditors.SimpleButton();
            this.panelStatus = new DevExpress.XtraEditors.PanelControl();
            this.layoutControlGroup1 = new DevExpress.XtraLayout.LayoutControlGroup();
            this.layoutItemStatus = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemServiceName = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemPort = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemApiUrl = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemApiKey = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemInstall = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemUninstall = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemStart = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemStop = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemOpenDocs = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemCopyKey = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemRefresh = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemPanel = new DevExpress.XtraLayout.LayoutControlItem();
            this.emptySpaceItem1 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.grpServiceInfo = new DevExpress.XtraLayout.LayoutControlGroup();
            this.grpActions = new DevExpress.XtraLayout.LayoutControlGroup();
            this.grpApiAccess = new DevExpress.XtraLayout.LayoutControlGroup();
            this.timerRefresh = new System.Windows.Forms.Timer(this.components);

            ((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).BeginInit();
            this.layoutControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtApiKey.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelStatus)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemStatus)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemServiceName)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemPort)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemApiUrl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemApiKey)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemInstall)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemUninstall)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemStart)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemStop)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemOpenDocs)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemCopyKey)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemRefresh)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemPanel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grpServiceInfo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grpActions)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grpApiAccess)).BeginInit();
            this.SuspendLayout();

            // layoutControl1
            this.layoutControl1.Controls.Add(this.lblStatus);
            this.layoutControl1.Controls.Add(this.lblServiceName);
            this.layoutControl1.Controls.Add(this.lblPort);
            this.layoutControl1.Controls.Add(this.lblApiUrl);
            this.layoutControl1.Controls.Add(this.txtApiKey);
            this.layoutControl1.Controls.Add(this.btnInstall);
            this.layoutControl1.Controls.Add(this.btnUninstall);
            this.layoutControl1.Controls.Add(this.btnStart);
            this.layoutControl1.Controls.Add(this.btnStop);
            this.layoutControl1.Controls.Add(this.btnOpenDocs);
            this.layoutControl1.Controls.Add(this.btnCopyKey);
            this.layoutControl1.Controls.Add(this.btnRefresh);
            this.layoutControl1.Controls.Add(this.panelStatus);
            this.layoutControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutControl1.Location = new System.Drawing.Point(0, 0);
            this.layoutControl1.Name = "layoutControl1";
            this.layoutControl1.Root = this.layoutControlGroup1;
            this.layoutControl1.Size = new System.Drawing.Size(484, 421);
            this.layoutControl1.TabIndex = 0;

            // panelStatus - initial position
            this.panelStatus.Location = new System.Drawing.Point(24, 49);
            this.panelStatus.Name = "panelStatus";
            this.panelStatus.Size = new System.Drawing.Size(16, 16);
            this.panelStatus.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;

            // lblStatus
            this.lblStatus.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.lblStatus.Appearance.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold);
            this.lblStatus.Location = new System.Drawing.Point(24, 49);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(436, 20);
            this.lblStatus.Text = "Durum: Kontrol ediliyor...";

            this.lblServiceName.Location = new System.Drawing.Point(24, 73);
            this.lblServiceName.Name = "lblServiceName";
            this.lblServiceName.Size = new System.Drawing.Size(436, 13);
            this.lblServiceName.Text = "Servis: WelroRexAPI";

            this.lblPort.Location = new System.Drawing.Point(24, 90);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(436, 13);
            this.lblPort.Text = "Port: 5050";

            this.lblApiUrl.Location = new System.Drawing.Point(24, 107);
            this.lblApiUrl.Name = "lblApiUrl";
            this.lblApiUrl.Size = new System.Drawing.Size(436, 13);
            this.lblApiUrl.Text = "URL: http://localhost:5050";

            this.txtApiKey.Properties.ReadOnly = true;
            this.txtApiKey.Properties.UseSystemPasswordChar = true;
            this.txtApiKey.Location = new System.Drawing.Point(24, 270);
            this.txtApiKey.Name = "txtApiKey";
            this.txtApiKey.Size = new System.Drawing.Size(340, 20);

            this.btnInstall.Location = new System.Drawing.Point(24, 180);
            this.btnInstall.Name = "btnInstall";
            this.btnInstall.Size = new System.Drawing.Size(210, 28);
            this.btnInstall.Text = "Servisi Kur";

            this.btnUninstall.Location = new System.Drawing.Point(240, 180);
            this.btnUninstall.Name = "btnUninstall";
            this.btnUninstall.Size = new System.Drawing.Size(210, 28);
            this.btnUninstall.Text = "Servisi Kaldır";

            this.btnStart.Location = new System.Drawing.Point(24, 212);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(140, 28);
            this.btnStart.Text = "Başlat";

            this.btnStop.Location = new System.Drawing.Point(170, 212);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(140, 28);
            this.btnStop.Text = "Durdur";

            this.btnRefresh.Location = new System.Drawing.Point(316, 212);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(140, 28);
            this.btnRefresh.Text = "Yenile";

            this.btnOpenDocs.Location = new System.Drawing.Point(24, 310);
            this.btnOpenDocs.Name = "btnOpenDocs";
            this.btnOpenDocs.Size = new System.Drawing.Size(210, 28);
            this.btnOpenDocs.Text = "API Dokümantasyonu Aç";

            this.btnCopyKey.Location = new System.Drawing.Point(370, 270);
            this.btnCopyKey.Name = "btnCopyKey";
            this.btnCopyKey.Size = new System.Drawing.Size(90, 20);
            this.btnCopyKey.Text = "Kopyala";

            // LayoutControlGroup
            this.layoutControlGroup1.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            this.layoutControlGroup1.GroupBordersVisible = false;
            this.layoutControlGroup1.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
                this.grpServiceInfo, this.grpActions, this.grpApiAccess});
            this.layoutControlGroup1.Name = "Root";
            this.layoutControlGroup1.Size = new System.Drawing.Size(484, 421);

            this.grpServiceInfo.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
                this.layoutItemPanel, this.layoutItemStatus, this.layoutItemServiceName, this.layoutItemPort, this.layoutItemApiUrl});
            this.grpServiceInfo.Location = new System.Drawing.Point(0, 0);
            this.grpServiceInfo.Name = "grpServiceInfo";
            this.grpServiceInfo.Size = new System.Drawing.Size(464, 150);
            this.grpServiceInfo.Text = "Servis Bilgileri";

            this.grpActions.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
                this.layoutItemInstall, this.layoutItemUninstall, this.layoutItemStart, this.layoutItemStop, this.layoutItemRefresh, this.emptySpaceItem1});
            this.grpActions.Location = new System.Drawing.Point(0, 150);
            this.grpActions.Name = "grpActions";
            this.grpActions.Size = new System.Drawing.Size(464, 110);
            this.grpActions.Text = "Servis İşlemleri";

            this.grpApiAccess.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
                this.layoutItemApiKey, this.layoutItemCopyKey, this.layoutItemOpenDocs});
            this.grpApiAccess.Location = new System.Drawing.Point(0, 260);
            this.grpApiAccess.Name = "grpApiAccess";
            this.grpApiAccess.Size = new System.Drawing.Size(464, 121);
            this.grpApiAccess.Text = "API Erişim";

            // Panel indicator
            this.layoutItemPanel.Control = this.panelStatus;
            this.layoutItemPanel.Location = new System.Drawing.Point(0, 0);
            this.layoutItemPanel.MaxSize = new System.Drawing.Size(30, 26);
            this.layoutItemPanel.MinSize = new System.Drawing.Size(30, 26);
            this.layoutItemPanel.Name = "layoutItemPanel";
            this.layoutItemPanel.Size = new System.Drawing.Size(30, 26);
            this.layoutItemPanel.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutItemPanel.TextVisible = false;

            this.layoutItemStatus.Control = this.lblStatus;
            this.layoutItemStatus.Location = new System.Drawing.Point(30, 0);
            this.layoutItemStatus.Name = "layoutItemStatus";
            this.layoutItemStatus.Size = new System.Drawing.Size(434, 26);
            this.layoutItemStatus.TextVisible = false;

            this.layoutItemServiceName.Control = this.lblServiceName;
            this.layoutItemServiceName.Location = new System.Drawing.Point(0, 26);
            this.layoutItemServiceName.Name = "layoutItemServiceName";
            this.layoutItemServiceName.Size = new System.Drawing.Size(464, 26);
            this.layoutItemServiceName.Text = "Servis Adı:";
            this.layoutItemServiceName.TextSize = new System.Drawing.Size(60, 13);

            this.layoutItemPort.Control = this.lblPort;
            this.layoutItemPort.Location = new System.Drawing.Point(0, 52);
            this.layoutItemPort.Name = "layoutItemPort";
            this.layoutItemPort.Size = new System.Drawing.Size(464, 26);
            this.layoutItemPort.Text = "Port:";
            this.layoutItemPort.TextSize = new System.Drawing.Size(60, 13);

            this.layoutItemApiUrl.Control = this.lblApiUrl;
            this.layoutItemApiUrl.Location = new System.Drawing.Point(0, 78);
            this.layoutItemApiUrl.Name = "layoutItemApiUrl";
            this.layoutItemApiUrl.Size = new System.Drawing.Size(464, 26);
            this.layoutItemApiUrl.Text = "URL:";
            this.layoutItemApiUrl.TextSize = new System.Drawing.Size(60, 13);

            this.layoutItemApiKey.Control = this.txtApiKey;
            this.layoutItemApiKey.Location = new System.Drawing.Point(0, 0);
            this.layoutItemApiKey.Name = "layoutItemApiKey";
            this.layoutItemApiKey.Size = new System.Drawing.Size(370, 30);
            this.layoutItemApiKey.Text = "API Key:";
            this.layoutItemApiKey.TextSize = new System.Drawing.Size(60, 13);

            this.layoutItemInstall.Control = this.btnInstall;
            this.layoutItemInstall.Location = new System.Drawing.Point(0, 0);
            this.layoutItemInstall.Name = "layoutItemInstall";
            this.layoutItemInstall.Size = new System.Drawing.Size(232, 32);
            this.layoutItemInstall.TextVisible = false;

            this.layoutItemUninstall.Control = this.btnUninstall;
            this.layoutItemUninstall.Location = new System.Drawing.Point(232, 0);
            this.layoutItemUninstall.Name = "layoutItemUninstall";
            this.layoutItemUninstall.Size = new System.Drawing.Size(232, 32);
            this.layoutItemUninstall.TextVisible = false;

            this.layoutItemStart.Control = this.btnStart;
            this.layoutItemStart.Location = new System.Drawing.Point(0, 32);
            this.layoutItemStart.Name = "layoutItemStart";
            this.layoutItemStart.Size = new System.Drawing.Size(155, 32);
            this.layoutItemStart.TextVisible = false;

            this.layoutItemStop.Control = this.btnStop;
            this.layoutItemStop.Location = new System.Drawing.Point(155, 32);
            this.layoutItemStop.Name = "layoutItemStop";
            this.layoutItemStop.Size = new System.Drawing.Size(155, 32);
            this.layoutItemStop.TextVisible = false;

            this.layoutItemRefresh.Control = this.btnRefresh;
            this.layoutItemRefresh.Location = new System.Drawing.Point(310, 32);
            this.layoutItemRefresh.Name = "layoutItemRefresh";
            this.layoutItemRefresh.Size = new System.Drawing.Size(154, 32);
            this.layoutItemRefresh.TextVisible = false;

            this.layoutItemOpenDocs.Control = this.btnOpenDocs;
            this.layoutItemOpenDocs.Location = new System.Drawing.Point(0, 30);
            this.layoutItemOpenDocs.Name = "layoutItemOpenDocs";
            this.layoutItemOpenDocs.Size = new System.Drawing.Size(464, 32);
            this.layoutItemOpenDocs.TextVisible = false;

            this.layoutItemCopyKey.Control = this.btnCopyKey;
            this.layoutItemCopyKey.Location = new System.Drawing.Point(370, 0);
            this.layoutItemCopyKey.Name = "layoutItemCopyKey";
            this.layoutItemCopyKey.Size = new System.Drawing.Size(94, 30);
            this.layoutItemCopyKey.TextVisible = false;

            this.emptySpaceItem1.AllowHotTrack = false;
            this.emptySpaceItem1.Location = new System.Drawing.Point(0, 64);
            this.emptySpaceItem1.Name = "emptySpaceItem1";
            this.emptySpaceItem1.Size = new System.Drawing.Size(464, 5);

            this.timerRefresh.Interval = 5000;

            // Form
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(484, 421);
            this.Controls.Add(this.layoutControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Icon = global::WelroRex.Properties.Resources.AppIcon;
            this.Name = "ApiServiceForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "REST API Servis Yönetimi";

            ((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).EndInit();
            this.layoutControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.txtApiKey.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelStatus)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemStatus)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemServiceName)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemPort)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemApiUrl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemApiKey)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemInstall)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemUninstall)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemStart)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemStop)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemOpenDocs)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemCopyKey)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemRefresh)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemPanel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.grpServiceInfo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.grpActions)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.grpApiAccess)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
