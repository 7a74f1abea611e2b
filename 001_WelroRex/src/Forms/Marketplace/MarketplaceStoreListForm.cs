/*
 * Shows the active company's marketplace stores in a read-only grid and opens a dialog to add or
 * edit a store. The constructor builds the grid, hands it to the base list form and sets the
 * toolbar flags. LoadData fills the base grid from the database, and ConfigureGridColumns hides
 * credential and audit fields and gives the rest captions. The record handlers call RefreshData
 * after a dialog returns OK or after a delete. Deleting only sets IsDeleted, and LoadData skips
 * such rows, so a deleted store leaves the list but stays in the table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.Data.ChartDataSources;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Business.Services;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Security;

namespace WelroRex.Forms.Marketplace
{
    /// <summary>
    /// Pazaryeri mağaza listesi formu.
    /// </summary>
    public class MarketplaceStoreListForm : BaseListForm
    {
        /// <summary>
        /// Both are null until InitializeStoreComponents creates them.
        /// </summary>
        DevExpress.XtraGrid.GridControl gridControl1;
        DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        /// <summary>
        /// Reports the Marketplace permission to the base class as this form's module.
        /// </summary>
        protected override AppPermission? FormModule => AppPermission.Marketplace;

        public MarketplaceStoreListForm()
        {
            // Must run before SetGridControl, since gridControl1 and gridView1 do not exist until
            // this call creates them.
            InitializeStoreComponents();

            // BaseListForm'un mainGridControl'ünü kullan
            SetGridControl(gridControl1, gridView1);

            // The base list form reads these flags; print is the only toolbar button turned off
            // here.
            FormTitle = "Pazaryeri Mağazaları";
            ShowAutoFilterRow = true;
            MultiSelect = false;
            ShowToolbar = true;
            ShowNewButton = true;
            ShowEditButton = true;
            ShowDeleteButton = true;
            ShowRefreshButton = true;
            ShowPrintButton = false;
        }

        private void InitializeStoreComponents()
        {
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            // Layout is suspended while docking and sizes are set and is resumed once at the end;
            // ResumeLayout(false) skips an immediate layout pass.
            this.SuspendLayout();

            // gridControl1
            this.gridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControl1.MainView = this.gridView1;
            this.gridControl1.Name = "gridControl1";
            // With DockStyle.Fill this size is only a starting value, and the grid is resized to
            // the free client area.
            this.gridControl1.Size = new System.Drawing.Size(1200, 540);
            this.gridControl1.TabIndex = 1;
            this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});

            // gridView1
            this.gridView1.GridControl = this.gridControl1;
            this.gridView1.Name = "gridView1";
            // Cells cannot be edited in place; changes go through the MarketplaceStoreForm dialog
            // opened by the new and edit handlers.
            this.gridView1.OptionsBehavior.Editable = false;
            this.gridView1.OptionsView.ShowGroupPanel = false;

            // MarketplaceStoreListForm
            this.ClientSize = new System.Drawing.Size(1200, 600);
            this.Controls.Add(this.gridControl1);
            // Index 0 puts the grid at the front of the z-order, and WinForms docks front controls
            // last, so the Fill grid takes whatever space other docked controls such as a toolbar
            // leave.
            this.Controls.SetChildIndex(this.gridControl1, 0);
            this.Name = "MarketplaceStoreListForm";
            this.Text = "Pazaryeri Mağazaları";
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.ResumeLayout(false);
        }

        protected override void LoadData()
        {
            // ActiveCompanyId boşsa liste gösterilmemeli
            if (!MainForm.ActiveCompanyId.HasValue)
            {
                // Binding an empty list, rather than keeping the old source, removes any rows
                // still shown from an earlier load.
                mainGridControl.DataSource = new BindingList<MarketplaceStore>(new List<MarketplaceStore>());
                ShowWarning("Lütfen önce bir şirket seçin.");
                return;
            }

            using (SuiteDbContext context = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Keeps only the active company's rows that are not soft-deleted and sorts them by
                // name, so stores "B" and "A" show as "A", "B". ToList runs the query before the
                // context is disposed at the end of the using block.
                var stores = context.marketplaceStores
                    .Where(s => s.CompanyId == MainForm.ActiveCompanyId.Value && !s.IsDeleted)
                    .OrderBy(s => s.StoreName)
                    .ToList();

                mainGridControl.DataSource = new BindingList<MarketplaceStore>(stores);
            }
        }

        protected override void ConfigureGridColumns()
        {
            // The base setup runs first. Each column lookup below is null-checked, so a field the
            // bound type lacks is skipped instead of throwing.
            base.ConfigureGridColumns();

            var columns = mainGridView.Columns;

            // Gizli alanlar
            foreach (var fieldName in new[] { "ID", "CompanyId", "ApiKey", "ApiSecret", "AdditionalCredential",
                                               "LastConnectionMessage", "CreatedDate", "CreatedBy", "ModifiedDate",
                                               "ModifiedBy", "IsDeleted", "DefaultWarehouseId", "RawJson" })
            {
                // ApiKey, ApiSecret, IDs and audit fields stay in the data source but are hidden
                // from the grid.
                var col = columns[fieldName];
                if (col != null) col.Visible = false;
            }

            // Görünür alanlar
            var marketplaceType = columns["MarketplaceType"];
            if (marketplaceType != null)
            {
                marketplaceType.Caption = "Pazaryeri";
                marketplaceType.Width = 120;
            }

            var storeName = columns["StoreName"];
            if (storeName != null)
            {
                storeName.Caption = "Mağaza Adı";
                storeName.Width = 200;
            }

            var sellerId = columns["SellerId"];
            if (sellerId != null)
            {
                sellerId.Caption = "Satıcı ID";
                sellerId.Width = 120;
            }

            var connectionStatus = columns["ConnectionStatus"];
            if (connectionStatus != null)
            {
                connectionStatus.Caption = "Durum";
                connectionStatus.Width = 100;
            }

            var isSandbox = columns["IsSandbox"];
            if (isSandbox != null)
            {
                isSandbox.Caption = "Test Modu";
                isSandbox.Width = 80;
            }

            var autoImport = columns["AutoImportOrders"];
            if (autoImport != null)
            {
                autoImport.Caption = "Oto. Sipariş";
                autoImport.Width = 90;
            }

            var autoSyncStock = columns["AutoSyncStock"];
            if (autoSyncStock != null)
            {
                autoSyncStock.Caption = "Oto. Stok";
                autoSyncStock.Width = 80;
            }

            var autoSyncPrice = columns["AutoSyncPrice"];
            if (autoSyncPrice != null)
            {
                autoSyncPrice.Caption = "Oto. Fiyat";
                autoSyncPrice.Width = 80;
            }

            var lastConnectionDate = columns["LastConnectionDate"];
            if (lastConnectionDate != null)
            {
                lastConnectionDate.Caption = "Son Bağlantı";
                lastConnectionDate.Width = 130;
                // Shows day.month.year and hours:minutes on a 24-hour clock.
                lastConnectionDate.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
                lastConnectionDate.DisplayFormat.FormatString = "dd.MM.yyyy HH:mm";
            }

            // Enum değerleri için özel formatlama
            mainGridView.CustomColumnDisplayText += (s, e) =>
            {
                // Cell values arrive boxed as the enum types, so they are cast back and replaced
                // with LanguageManager text; null cells keep the grid's default text.
                if (e.Column.FieldName == "MarketplaceType" && e.Value != null)
                {
                    e.DisplayText = LanguageManager.GetEnumText((MarketplaceType)e.Value);
                }
                else if (e.Column.FieldName == "ConnectionStatus" && e.Value != null)
                {
                    e.DisplayText = LanguageManager.GetEnumText((MarketplaceConnectionStatus)e.Value);
                }
            };
        }

        protected override void OnNewRecord()
        {
            var form = new MarketplaceStoreForm();
            // The list reloads only when the dialog returns OK; a cancelled dialog leaves the grid
            // as it was.
            if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                RefreshData();
            }
        }

        protected override void OnEditRecord()
        {
            // Nothing happens when no row is selected.
            var selected = GetSelectedRecord<MarketplaceStore>();
            if (selected == null)
                return;

            // The grid's object came from a context that is already disposed, so only its ID is
            // passed to the dialog.
            var form = new MarketplaceStoreForm(selected.ID);
            if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                RefreshData();
            }
        }

        protected override void OnDeleteRecord()
        {
            var store = GetSelectedRecord<MarketplaceStore>();
            if (store == null)
                return;

            // If the user declines, the handler ends without touching the database.
            if (!BravatixMessageBox.AskDelete($"'{store.StoreName}' mağazasını silmek istediğinize emin misiniz?"))
                return;

            // TryExecute receives the database work together with the error text for a failed
            // delete.
            TryExecute(() =>
            {
                using (SuiteDbContext context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // The row is loaded again by ID in a new context, because the selected object
                    // is not tracked by it. If no row has that ID, Find returns null and no
                    // message or refresh follows.
                    var dbStore = context.marketplaceStores.Find(store.ID);
                    if (dbStore != null)
                    {
                        // This is a soft delete: the row stays in the table, and after RefreshData
                        // the IsDeleted filter in LoadData drops it from the list.
                        dbStore.IsDeleted = true;
                        dbStore.ModifiedDate = DateTime.Now;
                        context.SaveChanges();

                        ShowInfo("Mağaza başarıyla silindi.");
                        RefreshData();
                    }
                }
            }, "Mağaza silinirken hata oluştu.");
        }
    }
}
