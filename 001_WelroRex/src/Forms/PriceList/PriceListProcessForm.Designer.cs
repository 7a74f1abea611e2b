namespace WelroRex.Forms.PriceList
{
    partial class PriceListProcessForm
    {
        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraLayout.LayoutControl layoutControl1;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup1;
        private DevExpress.XtraEditors.TextEdit txtCode;
        private DevExpress.XtraEditors.TextEdit txtName;
        private DevExpress.XtraEditors.ComboBoxEdit cmbListType;
        private DevExpress.XtraEditors.DateEdit dtStartDate;
        private DevExpress.XtraEditors.DateEdit dtEndDate;
        private DevExpress.XtraEditors.CheckEdit chkIsTaxIncluded;
        private DevExpress.XtraEditors.SpinEdit spnPriority;
        private DevExpress.XtraEditors.CheckEdit chkIsActive;
        private DevExpress.XtraEditors.MemoEdit txtDescription;
        private DevExpress.XtraTab.XtraTabControl tabControl;
        private DevExpress.XtraTab.XtraTabPage tabLines;
        private DevExpress.XtraTab.XtraTabPage tabAssignments;
        private DevExpress.XtraGrid.GridControl gridLines;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewLines;
        private DevExpress.XtraGrid.GridControl gridAssignments;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewAssignments;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemCode;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemEndDate;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemPriority;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemDescription;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemStartDate;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemTaxIncluded;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemIsActive;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemName;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemListType;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PriceListProcessForm));
            this.layoutControl1 = new DevExpress.XtraLayout.LayoutControl();
            this.txtCode = new DevExpress.XtraEditors.TextEdit();
            this.txtName = new DevExpress.XtraEditors.TextEdit();
            this.cmbListType = new DevExpress.XtraEditors.ComboBoxEdit();
            this.dtStartDate = new DevExpress.XtraEditors.DateEdit();
            this.dtEndDate = new DevExpress.XtraEditors.DateEdit();
            this.chkIsTaxIncluded = new DevExpress.XtraEditors.CheckEdit();
            this.spnPriority = new DevExpress.XtraEditors.SpinEdit();
            this.chkIsActive = new DevExpress.XtraEditors.CheckEdit();
            this.txtDescription = new DevExpress.XtraEditors.MemoEdit();
            this.layoutControlGroup1 = new DevExpress.XtraLayout.LayoutControlGroup();
            this.layoutItemCode = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemName = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemListType = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemStartDate = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemEndDate = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemTaxIncluded = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemPriority = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemIsActive = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemDescription = new DevExpress.XtraLayout.LayoutControlItem();
            this.tabControl = new DevExpress.XtraTab.XtraTabControl();
            this.tabLines = new DevExpress.XtraTab.XtraTabPage();
            this.gridLines = new DevExpress.XtraGrid.GridControl();
            this.gridViewLines = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.tabAssignments = new DevExpress.XtraTab.XtraTabPage();
            this.gridAssignments = new DevExpress.XtraGrid.GridControl();
            this.gridViewAssignments = new DevExpress.XtraGrid.Views.Grid.GridView();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).BeginInit();
            this.layoutControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtCode.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbListType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dtStartDate.Properties.CalendarTimeProperties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dtStartDate.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dtEndDate.Properties.CalendarTimeProperties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dtEndDate.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkIsTaxIncluded.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spnPriority.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkIsActive.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtDescription.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemCode)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemName)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemListType)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemStartDate)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemEndDate)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemTaxIncluded)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemPriority)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemIsActive)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemDescription)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tabControl)).BeginInit();
            this.tabControl.SuspendLayout();
            this.tabLines.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridLines)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewLines)).BeginInit();
            this.tabAssignments.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridAssignments)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewAssignments)).BeginInit();
            this.SuspendLayout();
            //
            // layoutControl1
            //
            this.layoutControl1.AllowCustomization = false;
            this.layoutControl1.Controls.Add(this.txtCode);
            this.layoutControl1.Controls.Add(this.txtName);
            this.layoutControl1.Controls.Add(this.cmbListType);
            this.layoutControl1.Controls.Add(this.dtStartDate);
            this.layoutControl1.Controls.Add(this.dtEndDate);
            this.layoutControl1.Controls.Add(this.chkIsTaxIncluded);
            this.layoutControl1.Controls.Add(this.spnPriority);
            this.layoutControl1.Controls.Add(this.chkIsActive);
            this.layoutControl1.Controls.Add(this.txtDescription);
            this.layoutControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.layoutControl1.Location = new System.Drawing.Point(0, 0);
            this.layoutControl1.Name = "layoutControl1";
            this.layoutControl1.Root = this.layoutControlGroup1;
            this.layoutControl1.Size = new System.Drawing.Size(1092, 174);
            this.layoutControl1.TabIndex = 102;
            //
            // txtCode
            //
            this.txtCode.Location = new System.Drawing.Point(97, 12);
            this.txtCode.Name = "txtCode";
            this.txtCode.Properties.MaxLength = 30;
            this.txtCode.Size = new System.Drawing.Size(447, 20);
            this.txtCode.StyleController = this.layoutControl1;
            this.txtCode.TabIndex = 4;
            //
            // txtName
            //
            this.txtName.Location = new System.Drawing.Point(97, 36);
            this.txtName.Name = "txtName";
            this.txtName.Properties.MaxLength = 200;
            this.txtName.Size = new System.Drawing.Size(983, 20);
            this.txtName.StyleController = this.layoutControl1;
            this.txtName.TabIndex = 5;
            //
            // cmbListType
            //
            this.cmbListType.Location = new System.Drawing.Point(633, 12);
            this.cmbListType.Name = "cmbListType";
            this.cmbListType.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.cmbListType.Size = new System.Drawing.Size(447, 20);
            this.cmbListType.StyleController = this.layoutControl1;
            this.cmbListType.TabIndex = 6;
            //
            // dtStartDate
            //
            this.dtStartDate.EditValue = new System.DateTime(2026, 3, 10, 0, 0, 0, 0);
            this.dtStartDate.Location = new System.Drawing.Point(97, 142);
            this.dtStartDate.Name = "dtStartDate";
            this.dtStartDate.Properties.DisplayFormat.FormatString = "dd.MM.yyyy";
            this.dtStartDate.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            this.dtStartDate.Properties.EditFormat.FormatString = "dd.MM.yyyy";
            this.dtStartDate.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            this.dtStartDate.Properties.Mask.EditMask = "dd.MM.yyyy";
            this.dtStartDate.Size = new System.Drawing.Size(447, 20);
            this.dtStartDate.StyleController = this.layoutControl1;
            this.dtStartDate.TabIndex = 7;

            this.dtEndDate.EditValue = new System.DateTime(2026, 3, 10, 0, 0, 0, 0);
            this.dtEndDate.Location = new System.Drawing.Point(633, 142);
            this.dtEndDate.Name = "dtEndDate";
            this.dtEndDate.Properties.DisplayFormat.FormatString = "dd.MM.yyyy";
            this.dtEndDate.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            this.dtEndDate.Properties.EditFormat.FormatString = "dd.MM.yyyy";
            this.dtEndDate.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            this.dtEndDate.Properties.Mask.EditMask = "dd.MM.yyyy";
            this.dtEndDate.Size = new System.Drawing.Size(447, 20);
            this.dtEndDate.StyleController = this.layoutControl1;
            this.dtEndDate.TabIndex = 8;

            this.chkIsTaxIncluded.Location = new System.Drawing.Point(633, 118);
            this.chkIsTaxIncluded.Name = "chkIsTaxIncluded";
            this.chkIsTaxIncluded.Properties.Caption = "KDV Dahil";
            this.chkIsTaxIncluded.Size = new System.Drawing.Size(179, 20);
            this.chkIsTaxIncluded.StyleController = this.layoutControl1;
            this.chkIsTaxIncluded.TabIndex = 9;

            // spnPriority
            //
            this.spnPriority.EditValue = new decimal(new int[] { 0, 0, 0, 0 });
            this.spnPriority.Location = new System.Drawing.Point(97, 118);
            this.spnPriority.Name = "spnPriority";
            this.spnPriority.Properties.IsFloatValue = false;
            this.spnPriority.Properties.MaxValue = new decimal(new int[] { 999, 0, 0, 0 });
            this.spnPriority.Size = new System.Drawing.Size(447, 20);
            this.spnPriority.StyleController = this.layoutControl1;
            this.spnPriority.TabIndex = 10;
            //
            // chkIsActive
            //
            this.chkIsActive.Location = new System.Drawing.Point(901, 118);
            this.chkIsActive.Name = "chkIsActive";
            this.chkIsActive.Properties.Caption = "Aktif";
            this.chkIsActive.Size = new System.Drawing.Size(179, 20);
            this.chkIsActive.StyleController = this.layoutControl1;
            this.chkIsActive.TabIndex = 11;
            //
            // txtDescription
            //
            this.txtDescription.Location = new System.Drawing.Point(97, 60);
            this.txtDescription.Name = "txtDescription";
            this.txtDescription.Properties.MaxLength = 500;
            this.txtDescription.Size = new System.Drawing.Size(983, 54);
            this.txtDescription.StyleController = this.layoutControl1;
            this.txtDescription.TabIndex = 12;
            //
            // layoutControlGroup1
            //
            this.layoutControlGroup1.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            this.layoutControlGroup1.GroupBordersVisible = false;
            this.layoutControlGroup1.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
                this.layoutItemCode,
                this.layoutItemEndDate,
                this.layoutItemPriority,
                this.layoutItemDescription,
                this.layoutItemStartDate,
                this.layoutItemTaxIncluded,
                this.layoutItemIsActive,
                this.layoutItemName,
                this.layoutItemListType});
            this.layoutControlGroup1.Name = "Root";
            this.layoutControlGroup1.Size = new System.Drawing.Size(1092, 174);
            //
            // layoutItemCode
            //
            this.layoutItemCode.Control = this.txtCode;
            this.layoutItemCode.Location = new System.Drawing.Point(0, 0);
            this.layoutItemCode.Name = "layoutItemCode";
            this.layoutItemCode.Size = new System.Drawing.Size(536, 24);
            this.layoutItemCode.Text = "Kod";
            this.layoutItemCode.TextSize = new System.Drawing.Size(73, 13);
            //
            // layoutItemName
            //
            this.layoutItemName.Control = this.txtName;
            this.layoutItemName.Location = new System.Drawing.Point(0, 24);
            this.layoutItemName.Name = "layoutItemName";
            this.layoutItemName.Size = new System.Drawing.Size(1072, 24);
            this.layoutItemName.Text = "Ad";
            this.layoutItemName.TextSize = new System.Drawing.Size(73, 13);
            //
            // layoutItemListType
            //
            this.layoutItemListType.Control = this.cmbListType;
            this.layoutItemListType.Location = new System.Drawing.Point(536, 0);
            this.layoutItemListType.Name = "layoutItemListType";
            this.layoutItemListType.Size = new System.Drawing.Size(536, 24);
            this.layoutItemListType.Text = "Tür";
            this.layoutItemListType.TextSize = new System.Drawing.Size(73, 13);
            //
            // layoutItemStartDate
            //
            this.layoutItemStartDate.Control = this.dtStartDate;
            this.layoutItemStartDate.Location = new System.Drawing.Point(0, 130);
            this.layoutItemStartDate.Name = "layoutItemStartDate";
            this.layoutItemStartDate.Size = new System.Drawing.Size(536, 24);
            this.layoutItemStartDate.Text = "Başlangıç Tarihi";
            this.layoutItemStartDate.TextSize = new System.Drawing.Size(73, 13);
            //
            // layoutItemEndDate
            //
            this.layoutItemEndDate.Control = this.dtEndDate;
            this.layoutItemEndDate.Location = new System.Drawing.Point(536, 130);
            this.layoutItemEndDate.Name = "layoutItemEndDate";
            this.layoutItemEndDate.Size = new System.Drawing.Size(536, 24);
            this.layoutItemEndDate.Text = "Bitiş Tarihi";
            this.layoutItemEndDate.TextSize = new System.Drawing.Size(73, 13);
            //
            // layoutItemTaxIncluded
            //
            this.layoutItemTaxIncluded.Control = this.chkIsTaxIncluded;
            this.layoutItemTaxIncluded.Location = new System.Drawing.Point(536, 106);
            this.layoutItemTaxIncluded.Name = "layoutItemTaxIncluded";
            this.layoutItemTaxIncluded.Size = new System.Drawing.Size(268, 24);
            this.layoutItemTaxIncluded.Text = " ";
            this.layoutItemTaxIncluded.TextSize = new System.Drawing.Size(73, 13);
            //
            // layoutItemPriority
            //
            this.layoutItemPriority.Control = this.spnPriority;
            this.layoutItemPriority.Location = new System.Drawing.Point(0, 106);
            this.layoutItemPriority.Name = "layoutItemPriority";
            this.layoutItemPriority.Size = new System.Drawing.Size(536, 24);
            this.layoutItemPriority.Text = "Öncelik";
            this.layoutItemPriority.TextSize = new System.Drawing.Size(73, 13);
            //
            // layoutItemIsActive
            //
            this.layoutItemIsActive.Control = this.chkIsActive;
            this.layoutItemIsActive.Location = new System.Drawing.Point(804, 106);
            this.layoutItemIsActive.Name = "layoutItemIsActive";
            this.layoutItemIsActive.Size = new System.Drawing.Size(268, 24);
            this.layoutItemIsActive.Text = " ";
            this.layoutItemIsActive.TextSize = new System.Drawing.Size(73, 13);
            //
            // layoutItemDescription
            //
            this.layoutItemDescription.Control = this.txtDescription;
            this.layoutItemDescription.Location = new System.Drawing.Point(0, 48);
            this.layoutItemDescription.Name = "layoutItemDescription";
            this.layoutItemDescription.Size = new System.Drawing.Size(1072, 58);
            this.layoutItemDescription.Text = "Açıklama";
            this.layoutItemDescription.TextSize = new System.Drawing.Size(73, 13);
            //
            // tabControl
            //
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 174);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedTabPage = this.tabLines;
            this.tabControl.Size = new System.Drawing.Size(1092, 580);
            this.tabControl.TabIndex = 101;
            this.tabControl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
                this.tabLines,
                this.tabAssignments});
            //
            // tabLines
            //
            this.tabLines.Controls.Add(this.gridLines);
            this.tabLines.Name = "tabLines";
            this.tabLines.Size = new System.Drawing.Size(1090, 555);
            this.tabLines.Text = "Satırlar (Ürün/Hizmet Fiyatları)";
            //
            // gridLines
            //
            this.gridLines.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridLines.Location = new System.Drawing.Point(0, 0);
            this.gridLines.MainView = this.gridViewLines;
            this.gridLines.Name = "gridLines";
            this.gridLines.Size = new System.Drawing.Size(1090, 555);
            this.gridLines.TabIndex = 0;
            this.gridLines.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
                this.gridViewLines});
            //
            // gridViewLines
            //
            this.gridViewLines.GridControl = this.gridLines;
            this.gridViewLines.Name = "gridViewLines";
            this.gridViewLines.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Bottom;
            this.gridViewLines.OptionsView.ShowGroupPanel = false;
            //
            // tabAssignments
            //
            this.tabAssignments.Controls.Add(this.gridAssignments);
            this.tabAssignments.Name = "tabAssignments";
            this.tabAssignments.Size = new System.Drawing.Size(898, 315);
            this.tabAssignments.Text = "Atamalar (Firma/Grup)";
            //
            // gridAssignments
            //
            this.gridAssignments.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridAssignments.Location = new System.Drawing.Point(0, 0);
            this.gridAssignments.MainView = this.gridViewAssignments;
            this.gridAssignments.Name = "gridAssignments";
            this.gridAssignments.Size = new System.Drawing.Size(898, 315);
            this.gridAssignments.TabIndex = 0;
            this.gridAssignments.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
                this.gridViewAssignments});
            //
            // gridViewAssignments
            //
            this.gridViewAssignments.GridControl = this.gridAssignments;
            this.gridViewAssignments.Name = "gridViewAssignments";
            this.gridViewAssignments.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Bottom;
            this.gridViewAssignments.OptionsView.ShowGroupPanel = false;
            //
            // PriceListProcessForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1092, 813);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.layoutControl1);
            this.IconOptions.Image = ((System.Drawing.Image)(resources.GetObject("PriceListProcessForm.IconOptions.Image")));
            this.Name = "PriceListProcessForm";
            this.Text = "Fiyat Listesi";
            this.Controls.SetChildIndex(this.layoutControl1, 0);
            this.Controls.SetChildIndex(this.tabControl, 0);
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).EndInit();
            this.layoutControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.txtCode.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbListType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dtStartDate.Properties.CalendarTimeProperties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dtStartDate.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dtEndDate.Properties.CalendarTimeProperties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dtEndDate.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkIsTaxIncluded.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spnPriority.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkIsActive.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtDescription.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemCode)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemName)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemListType)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemStartDate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemEndDate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemTaxIncluded)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemPriority)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemIsActive)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemDescription)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tabControl)).EndInit();
            this.tabControl.ResumeLayout(false);
            this.tabLines.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridLines)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewLines)).EndInit();
            this.tabAssignments.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridAssignments)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewAssignments)).EndInit();
            this.ResumeLayout(false);

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
