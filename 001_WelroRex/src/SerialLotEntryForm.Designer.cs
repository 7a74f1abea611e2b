using System.ComponentModel;

namespace WelroRex
{
    partial class SerialLotEntryForm
    {
        private System.ComponentModel.IContainer components = null;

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
            this.layoutControl1 = new DevExpress.XtraLayout.LayoutControl();
            this.lcgRoot = new DevExpress.XtraLayout.LayoutControlGroup();
            this.lblNumber = new DevExpress.XtraEditors.LabelControl();
            this.txtNumber = new DevExpress.XtraEditors.TextEdit();
            this.lookUpWarehouse = new DevExpress.XtraEditors.LookUpEdit();
            this.deExpiry = new DevExpress.XtraEditors.DateEdit();
            this.txtSupplierLot = new DevExpress.XtraEditors.TextEdit();
            this.memoDescription = new DevExpress.XtraEditors.MemoEdit();
            this.btnSave = new DevExpress.XtraEditors.SimpleButton();
            this.btnCancel = new DevExpress.XtraEditors.SimpleButton();
            this.layoutItemNumber = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemWarehouse = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemExpiry = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemSupplierLot = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemDescription = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemSave = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutItemCancel = new DevExpress.XtraLayout.LayoutControlItem();
            this.emptySpace1 = new DevExpress.XtraLayout.EmptySpaceItem();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).BeginInit();
            this.layoutControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lcgRoot)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtNumber.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lookUpWarehouse.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.deExpiry.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.deExpiry.Properties.CalendarTimeProperties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtSupplierLot.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.memoDescription.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemNumber)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemWarehouse)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemExpiry)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemSupplierLot)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemDescription)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemSave)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemCancel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpace1)).BeginInit();
            this.SuspendLayout();
            // 
            // layoutControl1
            // 
            this.layoutControl1.Controls.Add(this.txtNumber);
            this.layoutControl1.Controls.Add(this.lookUpWarehouse);
            this.layoutControl1.Controls.Add(this.deExpiry);
            this.layoutControl1.Controls.Add(this.txtSupplierLot);
            this.layoutControl1.Controls.Add(this.memoDescription);
            this.layoutControl1.Controls.Add(this.btnSave);
            this.layoutControl1.Controls.Add(this.btnCancel);
            this.layoutControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutControl1.Location = new System.Drawing.Point(0, 0);
            this.layoutControl1.Name = "layoutControl1";
            this.layoutControl1.Root = this.lcgRoot;
            this.layoutControl1.Size = new System.Drawing.Size(450, 320);
            this.layoutControl1.TabIndex = 0;
            // 
            // lcgRoot
            // 
            this.lcgRoot.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            this.lcgRoot.GroupBordersVisible = false;
            this.lcgRoot.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutItemNumber,
            this.layoutItemWarehouse,
            this.layoutItemExpiry,
            this.layoutItemSupplierLot,
            this.layoutItemDescription,
            this.emptySpace1,
            this.layoutItemSave,
            this.layoutItemCancel});
            this.lcgRoot.Name = "Root";
            this.lcgRoot.Size = new System.Drawing.Size(450, 320);
            this.lcgRoot.TextVisible = false;
            // 
            // layoutItemNumber
            // 
            this.layoutItemNumber.Control = this.txtNumber;
            this.layoutItemNumber.Location = new System.Drawing.Point(0, 0);
            this.layoutItemNumber.Name = "layoutItemNumber";
            this.layoutItemNumber.Size = new System.Drawing.Size(430, 26);
            this.layoutItemNumber.Text = "Numara";
            this.layoutItemNumber.TextSize = new System.Drawing.Size(100, 13);
            // 
            // layoutItemWarehouse
            // 
            this.layoutItemWarehouse.Control = this.lookUpWarehouse;
            this.layoutItemWarehouse.Location = new System.Drawing.Point(0, 26);
            this.layoutItemWarehouse.Name = "layoutItemWarehouse";
            this.layoutItemWarehouse.Size = new System.Drawing.Size(430, 26);
            this.layoutItemWarehouse.Text = "Depo";
            this.layoutItemWarehouse.TextSize = new System.Drawing.Size(100, 13);
            // 
            // layoutItemExpiry
            // 
            this.layoutItemExpiry.Control = this.deExpiry;
            this.layoutItemExpiry.Location = new System.Drawing.Point(0, 52);
            this.layoutItemExpiry.Name = "layoutItemExpiry";
            this.layoutItemExpiry.Size = new System.Drawing.Size(430, 26);
            this.layoutItemExpiry.Text = "SKT";
            this.layoutItemExpiry.TextSize = new System.Drawing.Size(100, 13);
            // 
            // layoutItemSupplierLot
            // 
            this.layoutItemSupplierLot.Control = this.txtSupplierLot;
            this.layoutItemSupplierLot.Location = new System.Drawing.Point(0, 78);
            this.layoutItemSupplierLot.Name = "layoutItemSupplierLot";
            this.layoutItemSupplierLot.Size = new System.Drawing.Size(430, 26);
            this.layoutItemSupplierLot.Text = "Tedarikçi Lot No";
            this.layoutItemSupplierLot.TextSize = new System.Drawing.Size(100, 13);
            // 
            // layoutItemDescription
            // 
            this.layoutItemDescription.Control = this.memoDescription;
            this.layoutItemDescription.Location = new System.Drawing.Point(0, 104);
            this.layoutItemDescription.Name = "layoutItemDescription";
            this.layoutItemDescription.Size = new System.Drawing.Size(430, 70);
            this.layoutItemDescription.Text = "Açıklama";
            this.layoutItemDescription.TextSize = new System.Drawing.Size(100, 13);
            // 
            // emptySpace1
            // 
            this.emptySpace1.AllowHotTrack = false;
            this.emptySpace1.Location = new System.Drawing.Point(0, 174);
            this.emptySpace1.Name = "emptySpace1";
            this.emptySpace1.Size = new System.Drawing.Size(430, 100);
            this.emptySpace1.TextSize = new System.Drawing.Size(0, 0);
            // 
            // layoutItemSave
            // 
            this.layoutItemSave.Control = this.btnSave;
            this.layoutItemSave.Location = new System.Drawing.Point(200, 274);
            this.layoutItemSave.Name = "layoutItemSave";
            this.layoutItemSave.Size = new System.Drawing.Size(115, 26);
            this.layoutItemSave.TextVisible = false;
            // 
            // layoutItemCancel
            // 
            this.layoutItemCancel.Control = this.btnCancel;
            this.layoutItemCancel.Location = new System.Drawing.Point(315, 274);
            this.layoutItemCancel.Name = "layoutItemCancel";
            this.layoutItemCancel.Size = new System.Drawing.Size(115, 26);
            this.layoutItemCancel.TextVisible = false;
            // 
            // txtNumber
            // 
            this.txtNumber.Name = "txtNumber";
            this.txtNumber.TabIndex = 0;
            // 
            // lookUpWarehouse
            // 
            this.lookUpWarehouse.Name = "lookUpWarehouse";
            this.lookUpWarehouse.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.lookUpWarehouse.Properties.NullText = "";
            this.lookUpWarehouse.TabIndex = 1;
            // 
            // deExpiry
            // 
            this.deExpiry.Name = "deExpiry";
            this.deExpiry.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.deExpiry.TabIndex = 2;
            // 
            // txtSupplierLot
            // 
            this.txtSupplierLot.Name = "txtSupplierLot";
            this.txtSupplierLot.TabIndex = 3;
            // 
            // memoDescription
            // 
            this.memoDescription.Name = "memoDescription";
            this.memoDescription.TabIndex = 4;
            // 
            // lblNumber
            // 
            this.lblNumber.Name = "lblNumber";
            this.lblNumber.Text = "Numara:";
            // 
            // btnSave
            // 
            this.btnSave.Name = "btnSave";
            this.btnSave.Text = "Kaydet";
            this.btnSave.TabIndex = 5;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Text = "Vazgeç";
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // SerialLotEntryForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(450, 320);
            this.Controls.Add(this.layoutControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Icon = WelroRex.Properties.Resources.AppIcon;
            this.Name = "SerialLotEntryForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Seri/Lot Ekle";
            ((System.ComponentModel.ISupportInitialize)(this.emptySpace1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemCancel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemSave)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemDescription)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemSupplierLot)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemExpiry)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemWarehouse)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutItemNumber)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.memoDescription.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtSupplierLot.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.deExpiry.Properties.CalendarTimeProperties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.deExpiry.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lookUpWarehouse.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtNumber.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lcgRoot)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).EndInit();
            this.layoutControl1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        // Controls
        private DevExpress.XtraLayout.LayoutControl layoutControl1;
        private DevExpress.XtraLayout.LayoutControlGroup lcgRoot;
        private DevExpress.XtraEditors.LabelControl lblNumber;
        private DevExpress.XtraEditors.TextEdit txtNumber;
        private DevExpress.XtraEditors.LookUpEdit lookUpWarehouse;
        private DevExpress.XtraEditors.DateEdit deExpiry;
        private DevExpress.XtraEditors.TextEdit txtSupplierLot;
        private DevExpress.XtraEditors.MemoEdit memoDescription;
        private DevExpress.XtraEditors.SimpleButton btnSave;
        private DevExpress.XtraEditors.SimpleButton btnCancel;

        // Layout Items
        private DevExpress.XtraLayout.LayoutControlItem layoutItemNumber;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemWarehouse;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemExpiry;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemSupplierLot;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemDescription;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemSave;
        private DevExpress.XtraLayout.LayoutControlItem layoutItemCancel;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpace1;
    }
}
