/*
 * Lists the product mappings of one marketplace store for the active company in a read-only grid
 * and lets the user add, edit and delete them. The store lookup drives the list: changing its
 * value calls LoadData. LoadData fills the lookup from the database on first use, then reads the
 * chosen store's mappings, joined to their local products, into MappingViewModel rows. With no
 * company or no store chosen, the grid gets an empty list. New and edit open
 * MarketplaceProductMappingEditForm with the store ID, plus the mapping ID for edits, and reload
 * on OK; delete removes the row by ID in its own context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraEditors;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Localization;
using WelroRex.Helpers;
using WelroRex.Security;

namespace WelroRex.Forms.Marketplace
{
    /// <summary>
    /// Marketplace ürün eşleştirme formu
    /// Yerel ürünleri pazaryeri ürünleriyle eşleştirir
    /// </summary>
    public class MarketplaceProductMappingForm : BaseListForm
    {
        private GridControl gridControl1;
        private GridView gridView1;
        /// <summary>
        /// Holds the selected store's ID as its edit value, since ValueMember is ID; load, new and
        /// edit all read the store from here.
        /// </summary>
        private LookUpEdit lueStoreFilter;
        private SimpleButton btnAutoMatch;

        protected override AppPermission? FormModule => AppPermission.Marketplace;

        public MarketplaceProductMappingForm() : base()
        {
            // Must run before SetGridControl, because that call receives the grid and view created
            // here.
            InitializeMappingComponents();
            SetGridControl(gridControl1, gridView1);
            FormTitle = "Ürün Eşleştirme";
            ShowAutoFilterRow = true;
            MultiSelect = true;
            ShowToolbar = true;
            ShowNewButton = true;
            ShowEditButton = true;
            ShowDeleteButton = true;
            ShowRefreshButton = true;
            ShowPrintButton = false;
        }

        /// <summary>
        /// Builds the layout in code: a top panel with the store lookup and a button, and the grid
        /// filling the rest. BeginInit/EndInit and SuspendLayout/ResumeLayout bracket the setup so
        /// the controls apply it in one step.
        /// </summary>
        private void InitializeMappingComponents()
        {
            gridControl1 = new GridControl();
            gridView1 = new GridView();
            ((System.ComponentModel.ISupportInitialize)(gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(gridView1)).BeginInit();
            this.SuspendLayout();

            // Filter panel (Mağaza filtresi + Otomatik eşleştir)
            var pnlFilter = new DevExpress.XtraEditors.PanelControl();
            pnlFilter.Dock = DockStyle.Top;
            pnlFilter.Height = 40;
            pnlFilter.Padding = new Padding(10, 5, 10, 5);

            var lblStore = new DevExpress.XtraEditors.LabelControl
            {
                Text = "Mağaza:",
                AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None,
                Size = new System.Drawing.Size(55, 20),
                Dock = DockStyle.Left
            };

            lueStoreFilter = new LookUpEdit();
            lueStoreFilter.Properties.NullText = "(Mağaza Seçin)";
            lueStoreFilter.Properties.ShowHeader = false;
            lueStoreFilter.Size = new System.Drawing.Size(200, 20);
            lueStoreFilter.Dock = DockStyle.Left;
            // Each change of store reloads the grid; a null value is treated by LoadData as no
            // store and gives an empty grid.
            lueStoreFilter.EditValueChanged += (s, e) => LoadData();

            btnAutoMatch = new SimpleButton();
            btnAutoMatch.Text = "Otomatik Eşleştir (Barkod)";
            btnAutoMatch.Size = new System.Drawing.Size(180, 26);
            btnAutoMatch.Dock = DockStyle.Right;
            btnAutoMatch.Click += BtnAutoMatch_Click;

            // Docked controls are laid out from the highest child index down. The label, added
            // last, takes the left edge first, the lookup sits to its right, and the button takes
            // the right edge.
            pnlFilter.Controls.Add(btnAutoMatch);
            pnlFilter.Controls.Add(lueStoreFilter);
            pnlFilter.Controls.Add(lblStore);

            // gridControl1
            gridControl1.Dock = DockStyle.Fill;
            gridControl1.MainView = gridView1;
            gridControl1.Name = "gridControl1";
            gridControl1.Size = new System.Drawing.Size(1200, 520);
            gridControl1.TabIndex = 1;
            gridControl1.ViewCollection.AddRange(new BaseView[] { gridView1 });

            // gridView1
            gridView1.GridControl = gridControl1;
            gridView1.Name = "gridView1";
            // Rows are changed only through the edit form, never in the grid cells.
            gridView1.OptionsBehavior.Editable = false;
            gridView1.OptionsView.ShowGroupPanel = false;

            // MarketplaceProductMappingForm
            this.ClientSize = new System.Drawing.Size(1200, 620);
            this.Controls.Add(gridControl1);
            this.Controls.Add(pnlFilter);
            // These two calls leave the grid at index 0 and the panel at index 1. The panel is
            // therefore docked first and takes the top 40 pixels, and the Fill grid gets the
            // remaining space.
            this.Controls.SetChildIndex(pnlFilter, 0);
            this.Controls.SetChildIndex(gridControl1, 0);
            this.Name = "MarketplaceProductMappingForm";
            this.Text = "Ürün Eşleştirme";

            ((System.ComponentModel.ISupportInitialize)(gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(gridView1)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Fills the lookup with the active company's non-deleted stores, ordered by name. It reads
        /// ActiveCompanyId.Value directly, so it must only be called once a company is set, as
        /// LoadData ensures.
        /// </summary>
        private void LoadStoreFilter()
        {
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                var stores = context.marketplaceStores
                    .Where(s => s.CompanyId == MainForm.ActiveCompanyId.Value && !s.IsDeleted)
                    .OrderBy(s => s.StoreName)
                    .ToList();

                // DisplayMember shows StoreName while EditValue carries the store ID.
                lueStoreFilter.Properties.DataSource = stores;
                lueStoreFilter.Properties.DisplayMember = "StoreName";
                lueStoreFilter.Properties.ValueMember = "ID";
                // Clearing first leaves exactly one lookup column, the store name.
                lueStoreFilter.Properties.Columns.Clear();
                lueStoreFilter.Properties.Columns.Add(new DevExpress.XtraEditors.Controls.LookUpColumnInfo("StoreName", "Mağaza"));
            }
        }

        protected override void LoadData()
        {
            if (!MainForm.ActiveCompanyId.HasValue)
            {
                mainGridControl.DataSource = new BindingList<MappingViewModel>(new List<MappingViewModel>());
                ShowWarning("Lütfen önce bir şirket seçin.");
                return;
            }

            // The store list is loaded lazily on the first load that has a company set; after
            // that, the lookup keeps its list and selection.
            if (lueStoreFilter.Properties.DataSource == null)
                LoadStoreFilter();

            // The as-cast yields null both when nothing is selected and when the value is not an
            // int.
            var storeId = lueStoreFilter.EditValue as int?;

            if (!storeId.HasValue)
            {
                mainGridControl.DataSource = new BindingList<MappingViewModel>(new List<MappingViewModel>());
                return;
            }

            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                // An inner join, so a mapping whose ProductId has no product row is left out. Rows
                // are limited to the chosen store and the active company and sorted by local
                // product name.
                var list = context.marketplaceProductMappings
                    .Join(context.products,
                        m => m.ProductId,
                        p => p.ID,
                        (m, p) => new { m, p })
                    .Where(x => x.m.MarketplaceStoreId == storeId.Value && x.m.CompanyId == MainForm.ActiveCompanyId.Value)
                    .OrderBy(x => x.p.Name)
                    .Select(x => new MappingViewModel
                    {
                        ID = x.m.ID,
                        ProductId = x.m.ProductId,
                        ProductCode = x.p.Code,
                        ProductName = x.p.Name,
                        VariantId = x.m.VariantId,
                        ExternalProductId = x.m.ExternalProductId,
                        ExternalBarcode = x.m.ExternalBarcode,
                        ExternalTitle = x.m.ExternalTitle,
                        ExternalCategoryId = x.m.ExternalCategoryId,
                        CommissionRate = x.m.CommissionRate,
                        Status = x.m.Status,
                        LastSyncDate = x.m.LastSyncDate,
                        LastErrorMessage = x.m.LastErrorMessage
                    })
                    .ToList();

                mainGridControl.DataSource = new BindingList<MappingViewModel>(list);
            }
        }

        /// <summary>
        /// Hides the two key columns, sets captions and widths, formats the sync date and swaps raw
        /// status values for localized text. Each column lookup is null-checked, so a field the
        /// base did not create is skipped.
        /// </summary>
        protected override void ConfigureGridColumns()
        {
            base.ConfigureGridColumns();

            var cols = mainGridView.Columns;
            var idCol = cols["ID"];
            if (idCol != null)
                idCol.Visible = false;
            var productIdCol = cols["ProductId"];
            if (productIdCol != null)
                productIdCol.Visible = false;

            SetCol(cols, "ProductCode", "Ürün Kodu", 100);
            SetCol(cols, "ProductName", "Ürün Adı", 200);
            SetCol(cols, "VariantId", "Varyant ID", 70);
            SetCol(cols, "ExternalProductId", "Pazar. Ürün ID", 120);
            SetCol(cols, "ExternalBarcode", "Pazar. Barkod", 110);
            SetCol(cols, "ExternalTitle", "Pazar. Başlık", 200);
            SetCol(cols, "ExternalCategoryId", "Pazar. Kategori", 100);
            SetCol(cols, "CommissionRate", "Komisyon %", 80);
            SetCol(cols, "Status", "Durum", 100);
            SetCol(cols, "LastSyncDate", "Son Sync", 120);
            SetCol(cols, "LastErrorMessage", "Son Hata", 200);

            // Shows day.month.year with 24-hour time, with two digits for each part except the
            // four-digit year.
            var statusCol = cols["LastSyncDate"];
            if (statusCol != null)
            {
                statusCol.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
                statusCol.DisplayFormat.FormatString = "dd.MM.yyyy HH:mm";
            }

            // Only the shown text changes; the cell's underlying value stays the enum. A null
            // value keeps the default text.
            mainGridView.CustomColumnDisplayText += (s, e) =>
            {
                if (e.Column.FieldName == "Status" && e.Value != null)
                {
                    e.DisplayText = LanguageManager.GetEnumText((MarketplaceProductStatus)e.Value);
                }
            };
        }

        /// <summary>
        /// Sets the caption and width of one column, doing nothing if that field has no column.
        /// </summary>
        private void SetCol(GridColumnCollection cols, string fieldName, string caption, int width)
        {
            var col = cols[fieldName];
            if (col != null)
            {
                col.Caption = caption;
                col.Width = width;
            }
        }

        /// <summary>
        /// A store must be chosen first, since the edit form is created for that store. The grid
        /// reloads only when the dialog returns OK.
        /// </summary>
        protected override void OnNewRecord()
        {
            var storeId = lueStoreFilter.EditValue as int?;
            if (!storeId.HasValue)
            {
                ShowWarning("Lütfen önce bir mağaza seçin.");
                return;
            }

            var form = new MarketplaceProductMappingEditForm(storeId.Value);
            if (form.ShowDialog() == DialogResult.OK)
                RefreshData();
        }

        /// <summary>
        /// Needs both a selected row and a chosen store; otherwise it returns without a message.
        /// The row's ID tells the edit form which mapping to load.
        /// </summary>
        protected override void OnEditRecord()
        {
            var mapping = GetSelectedRecord<MappingViewModel>();
            if (mapping == null) return;

            var storeId = lueStoreFilter.EditValue as int?;
            if (!storeId.HasValue) return;

            var form = new MarketplaceProductMappingEditForm(storeId.Value, mapping.ID);
            if (form.ShowDialog() == DialogResult.OK)
                RefreshData();
        }

        /// <summary>
        /// Asks for confirmation, then finds the row by primary key and removes it in a fresh
        /// context. If the row is already gone, nothing is saved and no message shows. Errors go to
        /// TryExecute along with the given message.
        /// </summary>
        protected override void OnDeleteRecord()
        {
            var mapping = GetSelectedRecord<MappingViewModel>();
            if (mapping == null) return;

            if (BravatixMessageBox.AskDelete($"'{mapping.ProductName}' ürün eşleştirmesini silmek istediğinize emin misiniz?"))
            {
                TryExecute(() =>
                {
                    using (var context = new SuiteDbContext(MainForm.ConnectionString))
                    {
                        var toDelete = context.marketplaceProductMappings.Find(mapping.ID);
                        if (toDelete != null)
                        {
                            context.marketplaceProductMappings.Remove(toDelete);
                            context.SaveChanges();
                            ShowInfo("Eşleştirme başarıyla silindi.");
                            // The grid reloads only after a successful save.
                            RefreshData();
                        }
                    }
                }, "Eşleştirme silinirken hata oluştu.");
            }
        }

        private void BtnAutoMatch_Click(object sender, EventArgs e)
        {
            ShowInfo("Otomatik eşleştirme henüz aktif değil.\nPazaryeri servis entegrasyonu tamamlandığında barkod bazlı otomatik eşleştirme yapılacaktır.");
        }

        /// <summary>
        /// Grid ViewModel
        /// </summary>
        public class MappingViewModel
        {
            /// <summary>
            /// ID is the mapping's key, used by edit and delete; ProductId is the local product's
            /// key. Both are hidden in the grid.
            /// </summary>
            public int ID { get; set; }
            public int ProductId { get; set; }
            /// <summary>
            /// ProductCode and ProductName come from the joined product row, not from the mapping.
            /// </summary>
            public string ProductCode { get; set; }
            public string ProductName { get; set; }
            public int? VariantId { get; set; }
            public string ExternalProductId { get; set; }
            public string ExternalBarcode { get; set; }
            public string ExternalTitle { get; set; }
            public string ExternalCategoryId { get; set; }
            public decimal? CommissionRate { get; set; }
            /// <summary>
            /// Shown through LanguageManager.GetEnumText rather than as the raw enum name.
            /// </summary>
            public MarketplaceProductStatus Status { get; set; }
            public DateTime? LastSyncDate { get; set; }
            public string LastErrorMessage { get; set; }
        }
    }
}
