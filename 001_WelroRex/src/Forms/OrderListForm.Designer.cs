using DevExpress.XtraEditors;

namespace WelroRex.Forms
{
    partial class OrderListForm
    {
        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        private DevExpress.XtraEditors.SimpleButton btnConvertToWaybill;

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
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.btnConvertToWaybill = new DevExpress.XtraEditors.SimpleButton();
            this.toolbarPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // toolbarPanel
            // 
            this.toolbarPanel.Controls.Add(this.btnConvertToWaybill);
            this.toolbarPanel.Size = new System.Drawing.Size(1000, 60);
            this.toolbarPanel.Controls.SetChildIndex(this.btnConvertToWaybill, 0);
            this.toolbarPanel.Controls.SetChildIndex(this.btnNew, 0);
            this.toolbarPanel.Controls.SetChildIndex(this.btnEdit, 0);
            this.toolbarPanel.Controls.SetChildIndex(this.btnDelete, 0);
            this.toolbarPanel.Controls.SetChildIndex(this.btnRefresh, 0);
            this.toolbarPanel.Controls.SetChildIndex(this.btnPrint, 0);
            // 
            // gridControl1
            // 
            this.gridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControl1.Location = new System.Drawing.Point(0, 60);
            this.gridControl1.MainView = this.gridView1;
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.Size = new System.Drawing.Size(1000, 540);
            this.gridControl1.TabIndex = 2;
            this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
            this.gridView1.GridControl = this.gridControl1;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsBehavior.Editable = false;
            this.gridView1.OptionsView.ShowGroupPanel = false;
            // 
            // btnConvertToWaybill
            // 
            this.btnConvertToWaybill.Appearance.Font = new System.Drawing.Font("Tahoma", 9F);
            this.btnConvertToWaybill.Appearance.Options.UseFont = true;
            this.btnConvertToWaybill.Location = new System.Drawing.Point(880, 13);
            this.btnConvertToWaybill.Name = "btnConvertToWaybill";
            this.btnConvertToWaybill.Size = new System.Drawing.Size(120, 30);
            this.btnConvertToWaybill.TabIndex = 6;
            this.btnConvertToWaybill.Text = "İrsaliyeye Dönüştür";
            this.btnConvertToWaybill.Click += new System.EventHandler(this.btnConvertToWaybill_Click);
            // 
            // OrderListForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1000, 600);
            this.Controls.Add(this.gridControl1);
            this.Name = "OrderListForm";
            this.Text = "Sipariş Listesi";
            this.Controls.SetChildIndex(this.toolbarPanel, 0);
            this.Controls.SetChildIndex(this.gridControl1, 0);
            this.toolbarPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
