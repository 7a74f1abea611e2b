/*
 * Shows the active company's marketplace orders in a read-only grid, with a filter panel above it
 * for store, status and date range. The constructor builds the controls and passes the grid to the
 * base list form. The first LoadData call made with a company fills the filter lists. Every
 * LoadData call then builds a query from the current filter values and binds the result, newest
 * first. Any change to a filter calls LoadData again. ConfigureGridColumns hides internal fields,
 * sets captions, widths and formats, and shows the status as localized text. Editing opens a
 * detail dialog and reloads the grid when it closes with OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraLayout;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Localization;
using WelroRex.Security;

namespace WelroRex.Forms.Marketplace
{
    /// <summary>
    /// Orders are never created on this form. Rows are only opened in MarketplaceOrderDetailForm by
    /// their ID.
    /// </summary>
    public class MarketplaceOrderListForm : BaseListForm
    {
        private GridControl gridControl1;
        private GridView gridView1;

        // Filtre kontrolleri
        private LookUpEdit lueStoreFilter;
        /// <summary>
        /// Index 0 of this combo is "(Tümü)". Index n stands for the status enum value n-1 in
        /// LoadData, so the items must stay in enum order after that first entry.
        /// </summary>
        private ComboBoxEdit cmbStatusFilter;
        private DateEdit deStartDate;
        private DateEdit deEndDate;

        protected override AppPermission? FormModule => AppPermission.Marketplace;

        public MarketplaceOrderListForm()
        {
            InitializeOrderComponents();
            // Must run after InitializeOrderComponents, because gridControl1 and gridView1 are
            // still null until that method creates them.
            SetGridControl(gridControl1, gridView1);

            FormTitle = "Pazaryeri Siparişleri";
            ShowAutoFilterRow = true;
            MultiSelect = true;
            ShowToolbar = true;
            ShowNewButton = false;   // Siparişler manuel eklenmez
            ShowEditButton = true;
            ShowDeleteButton = false; // Silme varsayılan kapalı
            ShowRefreshButton = true;
            ShowPrintButton = false;
        }

        private void InitializeOrderComponents()
        {
            this.gridControl1 = new GridControl();
            this.gridView1 = new GridView();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            // Paired with ResumeLayout at the end of the method, so the docking below is laid out
            // once instead of after every added control.
            this.SuspendLayout();

            // ----- FİLTRE PANELİ -----
            var pnlFilter = new PanelControl
            {
                Dock = System.Windows.Forms.DockStyle.Top,
                Height = 40,
                Padding = new System.Windows.Forms.Padding(10, 5, 10, 5)
            };

            var lblStore = new LabelControl
            {
                Text = "Mağaza:",
                AutoSizeMode = LabelAutoSizeMode.Horizontal,
                Size = new System.Drawing.Size(55, 20),
                Dock = System.Windows.Forms.DockStyle.Left
            };
            lueStoreFilter = new LookUpEdit
            {
                Size = new System.Drawing.Size(180, 20),
                Dock = System.Windows.Forms.DockStyle.Left
            };
            lueStoreFilter.Properties.NullText = "(Tümü)";
            lueStoreFilter.Properties.ShowHeader = false;
            // No debouncing is applied: each change to any filter runs a full database query.
            lueStoreFilter.EditValueChanged += (s, e) => LoadData();

            var lblStatus = new LabelControl
            {
                Text = "  Durum:",
                AutoSizeMode = LabelAutoSizeMode.Horizontal,
                Size = new System.Drawing.Size(55, 20),
                Dock = System.Windows.Forms.DockStyle.Left
            };
            cmbStatusFilter = new ComboBoxEdit
            {
                Size = new System.Drawing.Size(130, 20),
                Dock = System.Windows.Forms.DockStyle.Left
            };
            // With typing disabled, the value is always one of the listed items, which LoadData
            // relies on when it reads the selection by index.
            cmbStatusFilter.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
            cmbStatusFilter.EditValueChanged += (s, e) => LoadData();

            var lblStart = new LabelControl
            {
                Text = "  Başlangıç:",
                AutoSizeMode = LabelAutoSizeMode.Horizontal,
                Size = new System.Drawing.Size(70, 20),
                Dock = System.Windows.Forms.DockStyle.Left
            };
            // Starts 30 days back and the end date starts at today. Since the end date counts as a
            // whole day, the first load covers 31 calendar days.
            deStartDate = new DateEdit
            {
                Size = new System.Drawing.Size(110, 20),
                Dock = System.Windows.Forms.DockStyle.Left,
                EditValue = DateTime.Today.AddDays(-30)
            };
            deStartDate.EditValueChanged += (s, e) => LoadData();

            var lblEnd = new LabelControl
            {
                Text = "  Bitiş:",
                AutoSizeMode = LabelAutoSizeMode.Horizontal,
                Size = new System.Drawing.Size(45, 20),
                Dock = System.Windows.Forms.DockStyle.Left
            };
            deEndDate = new DateEdit
            {
                Size = new System.Drawing.Size(110, 20),
                Dock = System.Windows.Forms.DockStyle.Left,
                EditValue = DateTime.Today
            };
            deEndDate.EditValueChanged += (s, e) => LoadData();

            // WinForms docks the last control in the collection first. Left-docked children
            // therefore appear in reverse of this array: lblStore sits leftmost and deEndDate
            // rightmost.
            pnlFilter.Controls.AddRange(new System.Windows.Forms.Control[]
            {
                deEndDate, lblEnd, deStartDate, lblStart,
                cmbStatusFilter, lblStatus,
                lueStoreFilter, lblStore
            });

            // ----- GRİD -----
            this.gridControl1.Dock = DockStyle.Fill;
            this.gridControl1.MainView = gridView1;
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.Size = new System.Drawing.Size(1200, 500);
            this.gridControl1.TabIndex = 1;
            this.gridControl1.ViewCollection.AddRange(new BaseView[] { gridView1 });

            this.gridView1.GridControl = gridControl1;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsBehavior.Editable = false;
            this.gridView1.OptionsView.ShowGroupPanel = false;

            this.ClientSize = new System.Drawing.Size(1300, 650);
            this.Controls.Add(this.gridControl1);
            this.Controls.Add(pnlFilter);
            this.Controls.SetChildIndex(pnlFilter, 0);
            // After these two calls the grid is at index 0 and the panel at index 1. The Fill grid
            // is docked last, so it takes only the space left under the Top panel.
            this.Controls.SetChildIndex(this.gridControl1, 0);
            this.Name = "MarketplaceOrderListForm";
            this.Text = "Pazaryeri Siparişleri";

            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.ResumeLayout(false);
        }

        // ----------------- FİLTRELERİ DOLDUR -----------------
        private void LoadFilters()
        {
            // Reads ActiveCompanyId.Value without a check. This is reached only through LoadData,
            // after HasValue has been confirmed.
            using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
            {
                var stores = ctx.marketplaceStores
                    .Where(s => s.CompanyId == MainForm.ActiveCompanyId.Value && !s.IsDeleted)
                    .OrderBy(s => s.StoreName)
                    .ToList();
                lueStoreFilter.Properties.DataSource = stores;
                lueStoreFilter.Properties.DisplayMember = "StoreName";
                // Making ID the value member means EditValue holds the store's int ID, which
                // LoadData reads as its store filter.
                lueStoreFilter.Properties.ValueMember = "ID";
                // Clears the columns so the dropdown lists store names only, not every property of
                // the store entity.
                lueStoreFilter.Properties.Columns.Clear();
                lueStoreFilter.Properties.Columns.Add(new LookUpColumnInfo("StoreName", "Mağaza"));
            }

            cmbStatusFilter.Properties.Items.Clear();
            cmbStatusFilter.Properties.Items.Add("(Tümü)");
            foreach (MarketplaceOrderStatus st in Enum.GetValues(typeof(MarketplaceOrderStatus)))
            {
                cmbStatusFilter.Properties.Items.Add(LanguageManager.GetEnumText(st));
            }
            // Starts on "(Tümü)", so no status filter is applied until the user picks one.
            cmbStatusFilter.SelectedIndex = 0;
        }

        // ----------------- VERİ YÜKLE -----------------
        protected override void LoadData()
        {
            // With no active company, an empty list is bound so the grid shows no rows from an
            // earlier company, and the method stops before any query.
            if (!MainForm.ActiveCompanyId.HasValue)
            {
                mainGridControl.DataSource = new BindingList<MarketplaceOrder>(new List<MarketplaceOrder>());
                ShowWarning("Lütfen önce bir şirket seçin.", null);
                return;
            }

            // A null DataSource means the filters have not been filled yet. After the first fill
            // they are not loaded again on later calls.
            if (lueStoreFilter.Properties.DataSource == null)
            {
                LoadFilters();
            }

            using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
            {
                var query = ctx.marketplaceOrders
                    .Where(o => o.CompanyId == MainForm.ActiveCompanyId.Value);

                // The "as" cast gives null when nothing is selected and "(Tümü)" is shown, so the
                // store filter is skipped.
                int? storeId = lueStoreFilter.EditValue as int?;
                if (storeId.HasValue)
                    query = query.Where(o => o.MarketplaceStoreId == storeId.Value);

                if (deStartDate.EditValue != null)
                {
                    // .Date drops any time of day, so orders from midnight of the start day onward
                    // are included.
                    var start = ((DateTime)deStartDate.EditValue).Date;
                    query = query.Where(o => o.OrderDate >= start);
                }
                if (deEndDate.EditValue != null)
                {
                    // The end bound is exclusive at midnight after the chosen day. For example, an
                    // end of 15.03 becomes < 16.03 00:00, which keeps every order placed during
                    // the 15th.
                    var end = ((DateTime)deEndDate.EditValue).Date.AddDays(1);
                    query = query.Where(o => o.OrderDate < end);
                }

                if (cmbStatusFilter.SelectedIndex > 0)
                {
                    // Worked example: SelectedIndex 3 maps to enum value 2. This matches the
                    // listed item only while the enum's values run 0, 1, 2… in declared order,
                    // since Enum.GetValues lists them by value.
                    var statusVal = (MarketplaceOrderStatus)(cmbStatusFilter.SelectedIndex - 1);
                    query = query.Where(o => (int)o.ExternalStatus == (int)statusVal);
                }

                // Sorting runs in the database before materializing, so the newest orders come
                // first.
                var data = query.OrderByDescending(o => o.OrderDate).ToList();
                mainGridControl.DataSource = new BindingList<MarketplaceOrder>(data);
            }
        }

        // ----------------- GRİD SÜTUNLARI -----------------
        protected override void ConfigureGridColumns()
        {
            base.ConfigureGridColumns();

            var cols = mainGridView.Columns;

            // These fields stay bound to the grid but are hidden. Names not found among the grid's
            // columns are skipped by the null check below.
            string[] hide = {
                "ID", "CompanyId", "MarketplaceStoreId",
                "InvoiceAddress", "ShippingAddress", "RawJson",
                "CreatedDate", "CreatedBy", "ModifiedDate", "ModifiedBy",
                "FirmId", "InternalOrderId", "InternalInvoiceId",
                "CustomerEmail", "TaxNumber", "TaxOffice", "InvoiceName"
            };
            foreach (var f in hide)
            {
                // The field-name indexer returns null for a field with no column, so the list can
                // include names that are absent.
                var c = cols[f];
                if (c != null) c.Visible = false;
            }

            SetCol(cols, "ExternalOrderNumber", "Sipariş No", 120);
            SetCol(cols, "ExternalPackageNumber", "Paket No", 100);
            SetCol(cols, "OrderDate", "Sipariş Tarihi", 120);
            SetCol(cols, "ExternalStatus", "Durum", 100);
            SetCol(cols, "CustomerName", "Müşteri", 180);
            SetCol(cols, "CustomerPhone", "Telefon", 110);
            SetCol(cols, "ShippingCity", "İl", 80);
            SetCol(cols, "ShippingDistrict", "İlçe", 80);
            SetCol(cols, "TotalAmount", "Toplam", 100);
            SetCol(cols, "DiscountAmount", "İndirim", 80);
            SetCol(cols, "ShippingCost", "Kargo", 80);
            SetCol(cols, "CommissionAmount", "Komisyon", 80);
            SetCol(cols, "CargoCompany", "Kargo Firması", 100);
            SetCol(cols, "CargoTrackingNumber", "Takip No", 120);
            SetCol(cols, "CargoDeadline", "Son Kargolama", 110);

            var orderDateCol = cols["OrderDate"];
            if (orderDateCol != null)
            {
                orderDateCol.DisplayFormat.FormatType = FormatType.DateTime;
                // Shows both date and time, for example 05.03.2024 14:30, since a single day can
                // hold many orders.
                orderDateCol.DisplayFormat.FormatString = "dd.MM.yyyy HH:mm";
            }
            var dlCol = cols["CargoDeadline"];
            if (dlCol != null)
            {
                dlCol.DisplayFormat.FormatType = FormatType.DateTime;
                dlCol.DisplayFormat.FormatString = "dd.MM.yyyy HH:mm";
            }

            string[] moneyFields = { "TotalAmount", "DiscountAmount", "ShippingCost", "CommissionAmount" };
            foreach (var f in moneyFields)
            {
                var c = cols[f];
                if (c != null)
                {
                    c.DisplayFormat.FormatType = FormatType.Numeric;
                    // Adds group separators and two decimals in the current culture. For example,
                    // 1234.5 shows as 1.234,50 under Turkish settings.
                    c.DisplayFormat.FormatString = "#,##0.00";
                }
            }

            // Only the displayed text changes. The cell value stays the enum, so sorting and the
            // auto filter row still work on the underlying status.
            mainGridView.CustomColumnDisplayText += (s, e) =>
            {
                if (e.Column.FieldName == "ExternalStatus" && e.Value != null)
                {
                    // The double cast unboxes e.Value as the enum type, which only works when the
                    // bound value really is a MarketplaceOrderStatus.
                    e.DisplayText = LanguageManager.GetEnumText((MarketplaceOrderStatus)(object)e.Value);
                }
            };
        }

        /// <summary>
        /// Fields with no matching column are ignored, so renaming an entity property silently
        /// leaves that column with its default caption and width.
        /// </summary>
        private void SetCol(GridColumnCollection cols, string fieldName, string caption, int width)
        {
            var c = cols[fieldName];
            if (c != null)
            {
                c.Caption = caption;
                c.Width = width;
            }
        }

        // ----------------- DÜZENLE -----------------
        protected override void OnEditRecord()
        {
            // Does nothing when no row is selected. With MultiSelect on, this opens only the one
            // record returned here.
            var selected = GetSelectedRecord<MarketplaceOrder>();
            if (selected == null) return;

            var detailForm = new MarketplaceOrderDetailForm(selected.ID);
            // The grid reloads only when the dialog returns OK. Cancelling leaves the current rows
            // and filters as they are.
            if (detailForm.ShowDialog() == DialogResult.OK)
            {
                RefreshData();
            }
        }
    }
}
