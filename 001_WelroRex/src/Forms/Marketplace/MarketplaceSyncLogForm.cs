/*
 * Shows a read-only grid of marketplace sync log records for the active company, which can be
 * narrowed to one store. The constructor builds a top filter panel and the grid, hands the grid to
 * the base list form, then sets toolbar flags so refresh is the only action button left on.
 * LoadData fills the store lookup the first time it runs with a company, then loads the newest 200
 * log rows for that company and the chosen store into the base form's main grid. Changing the
 * store lookup calls LoadData again. ConfigureGridColumns hides key columns, sets captions, widths
 * and date formats, and shows enum values as localized text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Localization;
using WelroRex.Security;

namespace WelroRex.Forms.Marketplace
{
    /// <summary>
    /// Marketplace senkronizasyon geçmişi listesi.
    /// </summary>
    public class MarketplaceSyncLogForm : BaseListForm
    {
        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        private LookUpEdit lueStoreFilter;

        protected override AppPermission? FormModule => AppPermission.Marketplace;

        public MarketplaceSyncLogForm()
        {
            InitializeLogComponents();
            // Must come after InitializeLogComponents, because gridControl1 and gridView1 are null
            // until that method creates them.
            SetGridControl(gridControl1, gridView1);

            FormTitle = "Senkronizasyon Geçmişi";
            ShowAutoFilterRow = true;
            MultiSelect = false;
            ShowToolbar = true;
            ShowNewButton = false;
            ShowEditButton = false;
            ShowDeleteButton = false;
            ShowRefreshButton = true;
            ShowPrintButton = false;
        }

        private void InitializeLogComponents()
        {
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();

            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            this.SuspendLayout();

            // Filtre paneli
            var filterPanel = new PanelControl { Dock = DockStyle.Top, Height = 40, Padding = new Padding(10, 5, 10, 5) };
            var lblStore = new LabelControl { Text = "Mağaza:", AutoSizeMode = LabelAutoSizeMode.None, Size = new Size(55, 20), Dock = DockStyle.Left };
            lueStoreFilter = new LookUpEdit
            {
                Size = new Size(200, 20),
                Dock = DockStyle.Left
            };
            lueStoreFilter.Properties.NullText = "(Tümü)";
            lueStoreFilter.Properties.ShowHeader = false;
            // Every change of the selected store reloads the list. Clearing the selection leaves
            // EditValue null, which LoadData treats as "all stores".
            lueStoreFilter.EditValueChanged += (s, e) => LoadData();
            filterPanel.Controls.Add(lueStoreFilter);
            filterPanel.Controls.Add(lblStore);

            this.gridControl1.Dock = DockStyle.Fill;
            this.gridControl1.MainView = this.gridView1;
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.Size = new System.Drawing.Size(1100, 500);
            this.gridControl1.TabIndex = 1;
            this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { this.gridView1 });

            this.gridView1.GridControl = this.gridControl1;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsBehavior.Editable = false;
            this.gridView1.OptionsView.ShowGroupPanel = false;

            this.ClientSize = new Size(1100, 600);
            this.Controls.Add(this.gridControl1);
            this.Controls.Add(filterPanel);
            // WinForms docks controls from the highest child index down. These two calls leave the
            // grid at index 0 and the panel at index 1, so the Top panel is placed first and the
            // Fill grid takes the space below it.
            this.Controls.SetChildIndex(filterPanel, 0);
            this.Controls.SetChildIndex(this.gridControl1, 0);
            this.Name = "MarketplaceSyncLogForm";
            this.Text = "Senkronizasyon Geçmişi";

            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.ResumeLayout(false);
        }

        protected override void LoadData()
        {
            // With no active company the grid gets an empty list and the store lookup stays
            // unfilled. Returning here also avoids reading ActiveCompanyId.Value while it is null.
            if (MainForm.ActiveCompanyId == null)
            {
                mainGridControl.DataSource = new BindingList<MarketplaceSyncLog>(new List<MarketplaceSyncLog>());
                return;
            }

            // Mağaza filtresini doldur
            if (lueStoreFilter.Properties.DataSource == null)
            {
                // Runs only while the lookup has no data source, so the store list is read once.
                // Later calls do not pick up stores added or deleted afterwards, or a change of
                // company. Soft-deleted stores are excluded and the rest are sorted by name.
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var stores = context.marketplaceStores
                        .Where(s => s.CompanyId == MainForm.ActiveCompanyId.Value && !s.IsDeleted)
                        .OrderBy(s => s.StoreName)
                        .ToList();
                    lueStoreFilter.Properties.DataSource = stores;
                    lueStoreFilter.Properties.DisplayMember = "StoreName";
                    // Because ValueMember is ID, EditValue holds the chosen store's ID, which the
                    // log query below reads.
                    lueStoreFilter.Properties.ValueMember = "ID";
                    lueStoreFilter.Properties.Columns.Clear();
                    lueStoreFilter.Properties.Columns.Add(new DevExpress.XtraEditors.Controls.LookUpColumnInfo("StoreName", "Mağaza"));
                }
            }

            // Log verilerini yükle
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                var query = context.marketplaceSyncLogs
                    .Where(l => l.CompanyId == MainForm.ActiveCompanyId.Value);

                // The "as int?" cast gives null both when nothing is selected and when EditValue
                // is not a boxed int. In either case no store filter is added.
                var selectedStoreId = lueStoreFilter.EditValue as int?;
                if (selectedStoreId != null)
                    query = query.Where(l => l.MarketplaceStoreId == selectedStoreId.Value);

                // Newest first by StartDate and capped at 200 rows, so older entries cannot be
                // reached from this form.
                var data = query
                    .OrderByDescending(l => l.StartDate)
                    .Take(200)
                    .ToList();

                // A new BindingList is built on each load, so each refresh replaces the grid's
                // data source instead of changing the old list.
                mainGridControl.DataSource = new BindingList<MarketplaceSyncLog>(data);
            }
        }

        protected override void ConfigureGridColumns()
        {
            // Columns are looked up by field name and may be missing, which is why each lookup
            // below is checked for null.
            base.ConfigureGridColumns();

            var cols = mainGridView.Columns;

            // ID ve FK sütunlarını gizle
            var colId = cols["ID"];
            if (colId != null) colId.Visible = false;
            var colStoreId = cols["MarketplaceStoreId"];
            if (colStoreId != null) colStoreId.Visible = false;
            var colCompanyId = cols["CompanyId"];
            if (colCompanyId != null) colCompanyId.Visible = false;

            // Görünür sütunlar
            SetCol(cols, "Direction", "Yön", 90);
            SetCol(cols, "EntityType", "Tür", 80);
            SetCol(cols, "Status", "Durum", 100);
            SetCol(cols, "StartDate", "Başlangıç", 130);
            SetCol(cols, "EndDate", "Bitiş", 130);
            SetCol(cols, "TotalCount", "Toplam", 70);
            SetCol(cols, "SuccessCount", "Başarılı", 70);
            SetCol(cols, "ErrorCount", "Hatalı", 70);
            SetCol(cols, "ErrorDetails", "Hata Detayı", 300);
            SetCol(cols, "CreatedBy", "Kullanıcı", 100);

            // Tarih format
            foreach (var fname in new[] { "StartDate", "EndDate" })
            {
                var col = cols[fname];
                if (col != null)
                {
                    col.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
                    // A start time of 14:05:09 on 3 March 2024 shows as 03.03.2024 14:05:09.
                    col.DisplayFormat.FormatString = "dd.MM.yyyy HH:mm:ss";
                }
            }

            // Enum display text
            mainGridView.CustomColumnDisplayText += (s, e) =>
            {
                // The casts assume these columns hold values of these enum types. Null cells skip
                // every branch and keep the grid's default text.
                if (e.Column.FieldName == "Direction" && e.Value != null)
                    e.DisplayText = LanguageManager.GetEnumText((MarketplaceSyncDirection)e.Value);
                else if (e.Column.FieldName == "EntityType" && e.Value != null)
                    e.DisplayText = LanguageManager.GetEnumText((MarketplaceSyncEntityType)e.Value);
                else if (e.Column.FieldName == "Status" && e.Value != null)
                    e.DisplayText = LanguageManager.GetEnumText((MarketplaceSyncStatus)e.Value);
            };
        }

        /// <summary>
        /// Sets the caption and width of a column if it exists. A field name with no matching
        /// column is skipped without error.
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
    }
}
