namespace WelroRex
{
    partial class OfferShowForm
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OfferShowForm));
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnSavePdf = new DevExpress.XtraEditors.SimpleButton();
            this.btnSendWhatsApp = new DevExpress.XtraEditors.SimpleButton();
            this.btnPrint = new DevExpress.XtraEditors.SimpleButton();
            this.lblFirmName = new DevExpress.XtraEditors.LabelControl();
            this.btnOfferSend = new DevExpress.XtraEditors.SimpleButton();
            this.pdfViewer1 = new DevExpress.XtraPdfViewer.PdfViewer();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnSavePdf);
            this.panel1.Controls.Add(this.btnSendWhatsApp);
            this.panel1.Controls.Add(this.btnPrint);
            this.panel1.Controls.Add(this.lblFirmName);
            this.panel1.Controls.Add(this.btnOfferSend);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1083, 66);
            this.panel1.TabIndex = 2;
            // 
            // btnSavePdf
            // 
            this.btnSavePdf.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnSavePdf.ImageOptions.Image")));
            this.btnSavePdf.Location = new System.Drawing.Point(372, 12);
            this.btnSavePdf.Name = "btnSavePdf";
            this.btnSavePdf.Size = new System.Drawing.Size(158, 38);
            this.btnSavePdf.TabIndex = 11;
            this.btnSavePdf.Text = "PDF Kaydet";
            this.btnSavePdf.Click += new System.EventHandler(this.btnSavePdf_Click);
            // 
            // btnSendWhatsApp
            // 
            this.btnSendWhatsApp.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnSendWhatsApp.ImageOptions.Image")));
            this.btnSendWhatsApp.Location = new System.Drawing.Point(192, 12);
            this.btnSendWhatsApp.Name = "btnSendWhatsApp";
            this.btnSendWhatsApp.Size = new System.Drawing.Size(158, 38);
            this.btnSendWhatsApp.TabIndex = 10;
            this.btnSendWhatsApp.Text = "WhatsApp ile Gönder";
            this.btnSendWhatsApp.Click += new System.EventHandler(this.btnSendWhatsApp_Click);
            // 
            // btnPrint
            // 
            this.btnPrint.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnPrint.ImageOptions.Image")));
            this.btnPrint.Location = new System.Drawing.Point(552, 12);
            this.btnPrint.Name = "btnPrint";
            this.btnPrint.Size = new System.Drawing.Size(158, 38);
            this.btnPrint.TabIndex = 9;
            this.btnPrint.Text = "Yazdır";
            this.btnPrint.Click += new System.EventHandler(this.btnPrint_Click);
            // 
            // lblFirmName
            // 
            this.lblFirmName.Appearance.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblFirmName.Appearance.Options.UseFont = true;
            this.lblFirmName.Location = new System.Drawing.Point(733, 21);
            this.lblFirmName.Name = "lblFirmName";
            this.lblFirmName.Size = new System.Drawing.Size(0, 23);
            this.lblFirmName.TabIndex = 8;
            // 
            // btnOfferSend
            // 
            this.btnOfferSend.Appearance.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnOfferSend.Appearance.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.btnOfferSend.Appearance.Options.UseFont = true;
            this.btnOfferSend.Appearance.Options.UseForeColor = true;
            this.btnOfferSend.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnOfferSend.ImageOptions.Image")));
            this.btnOfferSend.Location = new System.Drawing.Point(12, 12);
            this.btnOfferSend.Name = "btnOfferSend";
            this.btnOfferSend.Size = new System.Drawing.Size(174, 38);
            this.btnOfferSend.TabIndex = 7;
            this.btnOfferSend.Text = "Fiyat Teklifini Gönder";
            this.btnOfferSend.Click += new System.EventHandler(this.btnOfferSend_Click);
            // 
            // pdfViewer1
            // 
            this.pdfViewer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pdfViewer1.Location = new System.Drawing.Point(0, 66);
            this.pdfViewer1.Name = "pdfViewer1";
            this.pdfViewer1.Size = new System.Drawing.Size(1083, 542);
            this.pdfViewer1.TabIndex = 3;
            // 
            // OfferShowForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1083, 608);
            this.Controls.Add(this.pdfViewer1);
            this.Controls.Add(this.panel1);
            this.Icon = global::WelroRex.Properties.Resources.AppIcon;
            this.Name = "OfferShowForm";
            this.Text = "Teklif Görüntüleme Formu";
            this.Load += new System.EventHandler(this.OfferShowForm_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private DevExpress.XtraEditors.SimpleButton btnOfferSend;
        private DevExpress.XtraPdfViewer.PdfViewer pdfViewer1;
        private DevExpress.XtraEditors.LabelControl lblFirmName;
        private DevExpress.XtraEditors.SimpleButton btnPrint;
        private DevExpress.XtraEditors.SimpleButton btnSavePdf;
        private DevExpress.XtraEditors.SimpleButton btnSendWhatsApp;
    }
}
