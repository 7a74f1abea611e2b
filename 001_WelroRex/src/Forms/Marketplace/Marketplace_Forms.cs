/*
 * Shows one marketplace order read-only: a layout of text editors across the top, the order's
 * lines in a grid filling the middle, and a bottom bar with two convert buttons. The constructor
 * stores the order id, passes it to the base process form and builds every control. LoadData opens
 * a database context, finds the order by that id and fills the editors. It then binds the order's
 * lines sorted by LineNr and hides or relabels their grid columns. The convert buttons are enabled
 * while the order has no linked internal order or invoice, respectively, and validation and saving
 * simply report success.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Windows.Forms;
using WelroRex.Forms.Base;
using WelroRex.Core.Entities;
using WelroRex.Security;
using WelroRex.Data;
using WelroRex.Localization;

namespace WelroRex.Forms.Marketplace
{
    /// <summary>
    /// Marketplace sipariş detayı formu
    /// Read-only detay görünümü + dönüştürme butonları
    /// </summary>
    public class MarketplaceOrderDetailForm : BaseProcessForm
    {
        /// <summary>
        /// Hosts all sixteen editors; its Root is layoutControlGroup, which holds six header items
        /// and the three titled groups for customer, delivery and amounts.
        /// </summary>
        private DevExpress.XtraLayout.LayoutControl layoutControl;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup;
        private DevExpress.XtraLayout.LayoutControlGroup grpMusteri;
        private DevExpress.XtraLayout.LayoutControlGroup grpTeslimat;
        private DevExpress.XtraLayout.LayoutControlGroup grpTutar;
        private DevExpress.XtraEditors.TextEdit txtOrderNo;
        private DevExpress.XtraEditors.TextEdit txtPackageNo;
        private DevExpress.XtraEditors.DateEdit deOrderDate;
        private DevExpress.XtraEditors.TextEdit txtStatus;
        private DevExpress.XtraEditors.TextEdit txtCustomerName;
        private DevExpress.XtraEditors.TextEdit txtCustomerPhone;
        private DevExpress.XtraEditors.TextEdit txtCustomerEmail;
        private DevExpress.XtraEditors.MemoEdit txtShippingAddress;
        private DevExpress.XtraEditors.TextEdit txtShippingCity;
        private DevExpress.XtraEditors.TextEdit txtShippingDistrict;
        private DevExpress.XtraEditors.TextEdit txtTotalAmount;
        private DevExpress.XtraEditors.TextEdit txtDiscount;
        private DevExpress.XtraEditors.TextEdit txtShippingCost;
        private DevExpress.XtraEditors.TextEdit txtCommission;
        private DevExpress.XtraEditors.TextEdit txtCargoCompany;
        private DevExpress.XtraEditors.TextEdit txtCargoTracking;
        private DevExpress.XtraGrid.GridControl gridLines;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewLines;
        private DevExpress.XtraEditors.SimpleButton btnConvertToOrder;
        private DevExpress.XtraEditors.SimpleButton btnConvertToInvoice;
        /// <summary>
        /// Primary key of the marketplace order; LoadData uses it both for the Find and to filter
        /// the line query.
        /// </summary>
        private int _orderId;

        /// <summary>
        /// Ties the form to the Marketplace permission through the base form's FormModule hook.
        /// </summary>
        protected override AppPermission? FormModule => AppPermission.Marketplace;

        /// <summary>
        /// The id goes both to the base constructor and to _orderId. The controls are built here
        /// because LoadData writes into them, so they must exist before it runs.
        /// </summary>
        public MarketplaceOrderDetailForm(int orderId) : base(orderId)
        {
            _orderId = orderId;
            InitializeDetailComponents();
            FormTitle = "Pazaryeri Sipariş Detayı";
        }

        /// <summary>
        /// Follows the designer pattern: create the controls, suspend init and layout, configure
        /// and parent everything, then end init and resume layout in reverse order.
        /// </summary>
        private void InitializeDetailComponents()
        {
            this.layoutControl = new DevExpress.XtraLayout.LayoutControl();
            this.layoutControlGroup = new DevExpress.XtraLayout.LayoutControlGroup();
            this.grpMusteri = new DevExpress.XtraLayout.LayoutControlGroup();
            this.grpTeslimat = new DevExpress.XtraLayout.LayoutControlGroup();
            this.grpTutar = new DevExpress.XtraLayout.LayoutControlGroup();

            // Form Fields - TextEdit (readonly)
            this.txtOrderNo = new DevExpress.XtraEditors.TextEdit();
            this.txtPackageNo = new DevExpress.XtraEditors.TextEdit();
            this.deOrderDate = new DevExpress.XtraEditors.DateEdit();
            this.txtStatus = new DevExpress.XtraEditors.TextEdit();
            this.txtCustomerName = new DevExpress.XtraEditors.TextEdit();
            this.txtCustomerPhone = new DevExpress.XtraEditors.TextEdit();
            this.txtCustomerEmail = new DevExpress.XtraEditors.TextEdit();
            this.txtShippingAddress = new DevExpress.XtraEditors.MemoEdit();
            this.txtShippingCity = new DevExpress.XtraEditors.TextEdit();
            this.txtShippingDistrict = new DevExpress.XtraEditors.TextEdit();
            this.txtTotalAmount = new DevExpress.XtraEditors.TextEdit();
            this.txtDiscount = new DevExpress.XtraEditors.TextEdit();
            this.txtShippingCost = new DevExpress.XtraEditors.TextEdit();
            this.txtCommission = new DevExpress.XtraEditors.TextEdit();
            this.txtCargoCompany = new DevExpress.XtraEditors.TextEdit();
            this.txtCargoTracking = new DevExpress.XtraEditors.TextEdit();

            // Sipariş satırları
            this.gridLines = new DevExpress.XtraGrid.GridControl();
            this.gridViewLines = new DevExpress.XtraGrid.Views.Grid.GridView();

            // Convert Butonları
            this.btnConvertToOrder = new DevExpress.XtraEditors.SimpleButton();
            this.btnConvertToInvoice = new DevExpress.XtraEditors.SimpleButton();

            ((System.ComponentModel.ISupportInitialize)(this.layoutControl)).BeginInit();
            this.layoutControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grpMusteri)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grpTeslimat)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grpTutar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridLines)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewLines)).BeginInit();
            this.SuspendLayout();

            // Read-Only Controllers
            foreach (var ctrl in new[] { txtOrderNo, txtPackageNo, txtStatus, txtCustomerName, txtCustomerPhone, txtCustomerEmail, txtShippingCity, txtShippingDistrict, txtTotalAmount, txtDiscount, txtShippingCost, txtCommission, txtCargoCompany, txtCargoTracking })
            {
                ctrl.Properties.ReadOnly = true;
                ctrl.StyleController = layoutControl;
            }
            deOrderDate.Properties.ReadOnly = true;
            deOrderDate.StyleController = layoutControl;
            txtShippingAddress.Properties.ReadOnly = true;
            txtShippingAddress.StyleController = layoutControl;

            // The editors must be children of layoutControl, or the layout items created below
            // could not position them.
            layoutControl.Controls.AddRange(new Control[]
            {
                txtOrderNo, txtPackageNo, deOrderDate, txtStatus,
                txtCustomerName, txtCustomerPhone, txtCustomerEmail, txtShippingAddress,
                txtShippingCity, txtShippingDistrict,
                txtTotalAmount, txtDiscount, txtShippingCost, txtCommission,
                txtCargoCompany, txtCargoTracking
            });
            // Fixed 340-pixel strip at the top; the grid, docked Fill, takes whatever height is
            // left between this and the action bar.
            layoutControl.Dock = DockStyle.Top;
            layoutControl.Height = 340;
            layoutControl.Name = "layoutControl";
            layoutControl.Root = layoutControlGroup;

            // One shared label size for every item, so captions in the root and in all three
            // groups line up at the same width.
            var textSize = new System.Drawing.Size(100, 13);

            // Root items
            var liOrderNo = MakeItem("liOrderNo", txtOrderNo, "Sipariş No", textSize);
            var liPackageNo = MakeItem("liPackageNo", txtPackageNo, "Paket No", textSize);
            var liDate = MakeItem("liDate", deOrderDate, "Sipariş Tarihi", textSize);
            var liStatus = MakeItem("liStatus", txtStatus, "Durum", textSize);
            var liCargoCompany = MakeItem("liCargoCompany", txtCargoCompany, "Kargo Firması", textSize);
            var liCargoTracking = MakeItem("liCargoTracking", txtCargoTracking, "Takip No", textSize);

            // Müşteri Bilgileri Grubu
            this.grpMusteri.Text = "Müşteri Bilgileri";
            this.grpMusteri.Name = "grpMusteri";
            var liCustName = MakeItem("liCustName", txtCustomerName, "Müşteri Adı", textSize);
            var liCustPhone = MakeItem("liCustPhone", txtCustomerPhone, "Telefon", textSize);
            var liCustEmail = MakeItem("liCustEmail", txtCustomerEmail, "E-Posta", textSize);
            this.grpMusteri.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] { liCustName, liCustPhone, liCustEmail });

            // Teslimat Grubu
            this.grpTeslimat.Text = "Teslimat";
            this.grpTeslimat.Name = "grpTeslimat";
            var liCity = MakeItem("liCity", txtShippingCity, "İl", textSize);
            var liDistrict = MakeItem("liDistrict", txtShippingDistrict, "İlçe", textSize);
            var liAddress = MakeItem("liAddress", txtShippingAddress, "Adres", textSize);
            this.grpTeslimat.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] { liCity, liDistrict, liAddress });

            // Tutar Grubu
            this.grpTutar.Text = "Tutarlar";
            this.grpTutar.Name = "grpTutar";
            var liTotal = MakeItem("liTotal", txtTotalAmount, "Toplam", textSize);
            var liDisc = MakeItem("liDisc", txtDiscount, "İndirim", textSize);
            var liShip = MakeItem("liShip", txtShippingCost, "Kargo", textSize);
            var liComm = MakeItem("liComm", txtCommission, "Komisyon", textSize);
            this.grpTutar.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] { liTotal, liDisc, liShip, liComm });

            // Root Group
            this.layoutControlGroup.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.False;
            this.layoutControlGroup.GroupBordersVisible = false;
            this.layoutControlGroup.Padding = new DevExpress.XtraLayout.Utils.Padding(10, 10, 10, 10);
            this.layoutControlGroup.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[]
            {
                liOrderNo, liPackageNo, liDate, liStatus,
                liCargoCompany, liCargoTracking,
                this.grpMusteri, this.grpTeslimat, this.grpTutar
            });
            this.layoutControlGroup.Name = "Root";

            // Grid
            this.gridLines.Dock = DockStyle.Fill;
            this.gridLines.MainView = this.gridViewLines;
            this.gridLines.Name = "gridLines";
            this.gridViewLines.GridControl = this.gridLines;
            // Editing is switched off so the lines stay read-only like the fields above, and the
            // group panel is hidden.
            this.gridViewLines.OptionsBehavior.Editable = false;
            this.gridViewLines.OptionsView.ShowGroupPanel = false;

            // Action Bar
            var actionPanel = new DevExpress.XtraEditors.PanelControl();
            actionPanel.Dock = DockStyle.Bottom;
            actionPanel.Height = 45;
            actionPanel.Padding = new Padding(10, 8, 10, 8);

            this.btnConvertToOrder.Text = "Siparişe Dönüştür";
            this.btnConvertToOrder.Size = new System.Drawing.Size(150, 28);
            // Both buttons dock Left. WinForms docks controls starting from the last one added, so
            // btnConvertToOrder, added after btnConvertToInvoice, sits leftmost and the invoice
            // button sits to its right.
            this.btnConvertToOrder.Dock = DockStyle.Left;
            this.btnConvertToOrder.Click += (s, e) => ConvertToOrder();

            this.btnConvertToInvoice.Text = "Faturaya Dönüştür";
            this.btnConvertToInvoice.Size = new System.Drawing.Size(150, 28);
            this.btnConvertToInvoice.Dock = DockStyle.Left;
            this.btnConvertToInvoice.Click += (s, e) => ConvertToInvoice();

            // Add order decides docking order: the invoice button goes in first so the order
            // button ends up on the far left.
            actionPanel.Controls.Add(this.btnConvertToInvoice);
            actionPanel.Controls.Add(this.btnConvertToOrder);

            this.ClientSize = new System.Drawing.Size(800, 650);
            // Fill must be laid out last, so the grid is added first. layoutControl, added last,
            // is docked first at the top, then actionPanel at the bottom, and the grid fills the
            // remainder; reordering these adds would let the grid overlap the other two.
            this.Controls.Add(this.gridLines);
            this.Controls.Add(actionPanel);
            this.Controls.Add(this.layoutControl);
            this.Name = "MarketplaceOrderDetailForm";
            this.Text = "Pazaryeri Sipariş Detayı";

            ((System.ComponentModel.ISupportInitialize)(this.gridViewLines)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridLines)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.grpTutar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.grpTeslimat)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.grpMusteri)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl)).EndInit();
            // Layout resumes without forcing an immediate pass; it happens when the form is first
            // shown.
            this.layoutControl.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Builds one layout item that binds an editor to its caption and the shared label size.
        /// The caller adds it either to the root or to one of the groups.
        /// </summary>
        private DevExpress.XtraLayout.LayoutControlItem MakeItem(string name, Control control, string text, System.Drawing.Size textSize)
        {
            var item = new DevExpress.XtraLayout.LayoutControlItem();
            item.Name = name;
            item.Control = control;
            item.Text = text;
            item.TextSize = textSize;
            return item;
        }

        /// <summary>
        /// Uses a short-lived context disposed at the end of the using block, so every value read
        /// from it is copied into controls or a materialized list before then. The order is looked
        /// up by primary key with Find.
        /// </summary>
        protected override void LoadData()
        {
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                var order = context.marketplaceOrders.Find(_orderId);
                // When no order has this id, the form closes and returns at once, leaving every
                // control empty.
                if (order == null) { Close(); return; }

                txtOrderNo.Text = order.ExternalOrderNumber;
                txtPackageNo.Text = order.ExternalPackageNumber;
                deOrderDate.EditValue = order.OrderDate;
                // The status enum is shown through LanguageManager's text for that value rather
                // than the raw enum name.
                txtStatus.Text = LanguageManager.GetEnumText(order.ExternalStatus);
                txtCustomerName.Text = order.CustomerName;
                txtCustomerPhone.Text = order.CustomerPhone;
                txtCustomerEmail.Text = order.CustomerEmail;
                txtShippingAddress.Text = order.ShippingAddress;
                txtShippingCity.Text = order.ShippingCity;
                txtShippingDistrict.Text = order.ShippingDistrict;
                // Amounts use the current culture's separators: 1234.5 shows as "1,234.50" under
                // an English culture and "1.234,50" under Turkish, and 0 shows as "0.00".
                txtTotalAmount.Text = order.TotalAmount.ToString("#,##0.00");
                txtDiscount.Text = order.DiscountAmount.ToString("#,##0.00");
                txtShippingCost.Text = order.ShippingCost.ToString("#,##0.00");
                txtCommission.Text = order.CommissionAmount.ToString("#,##0.00");
                txtCargoCompany.Text = order.CargoCompany;
                txtCargoTracking.Text = order.CargoTrackingNumber;

                // ToList runs the query while the context is still open; the lines come back
                // ordered by LineNr, and an order with no lines yields an empty list and an empty
                // grid.
                var lines = context.marketplaceOrderLines
                    .Where(l => l.MarketplaceOrderId == _orderId)
                    .OrderBy(l => l.LineNr)
                    .ToList();
                // With no columns defined, the grid view creates them from MarketplaceOrderLine's
                // properties when the data source is set, so the column setup must come after this
                // binding.
                gridLines.DataSource = new BindingList<MarketplaceOrderLine>(lines);
                ConfigureLineGridColumns();

                // Each button reflects its own link: an order already converted to an internal
                // order, or already invoiced, disables the matching button, and the two are
                // independent.
                btnConvertToOrder.Enabled = order.InternalOrderId == null;
                btnConvertToInvoice.Enabled = order.InternalInvoiceId == null;
            }
        }

        /// <summary>
        /// Looks each column up by field name and null-checks it, so a property missing from the
        /// bound type just skips that column instead of throwing. The ID and parent-key columns are
        /// hidden, and the price, discount and total columns get a numeric "#,##0.00" format
        /// matching the header fields. The other columns only get a caption and a width.
        /// </summary>
        private void ConfigureLineGridColumns()
        {
            var columns = gridViewLines.Columns;
            var idCol = columns["ID"]; if (idCol != null) idCol.Visible = false;
            var orderIdCol = columns["MarketplaceOrderId"]; if (orderIdCol != null) orderIdCol.Visible = false;
            var extProdId = columns["ExternalProductId"]; if (extProdId != null) { extProdId.Caption = "Pazar. Ürün ID"; extProdId.Width = 100; }
            var extBarcode = columns["ExternalBarcode"]; if (extBarcode != null) { extBarcode.Caption = "Barkod"; extBarcode.Width = 100; }
            var prodName = columns["ProductName"]; if (prodName != null) { prodName.Caption = "Ürün Adı"; prodName.Width = 250; }
            var qty = columns["Quantity"]; if (qty != null) { qty.Caption = "Miktar"; qty.Width = 70; }
            var unitPrice = columns["UnitPrice"]; if (unitPrice != null) { unitPrice.Caption = "Birim Fiyat"; unitPrice.Width = 90; unitPrice.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric; unitPrice.DisplayFormat.FormatString = "#,##0.00"; }
            var discount = columns["DiscountAmount"]; if (discount != null) { discount.Caption = "İndirim"; discount.Width = 80; discount.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric; discount.DisplayFormat.FormatString = "#,##0.00"; }
            var vatRate = columns["VatRate"]; if (vatRate != null) { vatRate.Caption = "KDV %"; vatRate.Width = 60; }
            var total = columns["LineTotal"]; if (total != null) { total.Caption = "Toplam"; total.Width = 90; total.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric; total.DisplayFormat.FormatString = "#,##0.00"; }
            var mapProd = columns["ProductId"]; if (mapProd != null) { mapProd.Caption = "Eşl. Ürün ID"; mapProd.Width = 90; }
            var mapVar = columns["VariantId"]; if (mapVar != null) { mapVar.Caption = "Eşl. Varyant ID"; mapVar.Width = 90; }
            var lineNr = columns["LineNr"]; if (lineNr != null) { lineNr.Caption = "#"; lineNr.Width = 35; }
        }

        /// <summary>
        /// Every editor and the grid are read-only, so there is nothing to check or persist; both
        /// overrides report success unconditionally.
        /// </summary>
        protected override bool ValidateForm() => true;
        protected override bool SaveRecord() => true;

        private void ConvertToOrder()
        {
            ShowInfo("Sipariş dönüştürme henüz aktif değil.\nPazaryeri servis entegrasyonu tamamlandığında bu özellik aktifleşecektir.", null);
        }

        private void ConvertToInvoice()
        {
            ShowInfo("Fatura dönüştürme henüz aktif değil.\nPazaryeri servis entegrasyonu tamamlandığında bu özellik aktifleşecektir.", null);
        }
    }
}
