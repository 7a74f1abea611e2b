/*
 * Loads and saves the product editor's data. DataLoad fills the category lookup and the
 * user-defined-info (UDI) lookup, then copies a stored product into the editors, or sets defaults
 * for a new one. The UDI grid uses two lists: _udiLookupList holds every selectable entry, and
 * _udiItems holds the rows assigned to this product. LoadUdiAssignments resolves saved ids against
 * _udiLookupList, so that list must be loaded first. Separate loaders bind the unit, conversion
 * and barcode grids, and show stock and turnover figures. SaveProductCategories and
 * SaveUdiAssignments write the selections back for the current ID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using DevExpress.Utils;
using WelroRex.Core.Entities;
using WelroRex.Core.Interfaces;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using DevExpress.Data;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraLayout.Utils;

namespace WelroRex
{
    public partial class ProductProcessForm : BaseProcessForm
    {
        /// <summary>
        /// Syncs mappings by difference: it deletes rows whose category is no longer selected, adds
        /// the newly selected ones and leaves the rest. For example, existing {1,2} and selected
        /// {2,3} delete 1, add 3 and keep 2. An empty selection deletes every mapping. Everything
        /// is written by the single SaveChanges at the end.
        /// </summary>
        private void SaveProductCategories()
        {
            List<int> selectedIds = GetSelectedCategoryIds();

            using (SuiteDbContext context = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Existing mappings are filtered by ProductId only. CompanyId is set on new rows
                // but is not part of this filter.
                List<ProductCategory> existingMappings = context.productCategories.Where(pc => pc.ProductId == ID).ToList();

                List<ProductCategory> toDelete = existingMappings.Where(e => !selectedIds.Contains(e.CategoryId)).ToList();
                context.productCategories.RemoveRange(toDelete);

                var existingCatIds = existingMappings.Select(e => e.CategoryId).ToHashSet();
                foreach (int catId in selectedIds)
                {
                    if (!existingCatIds.Contains(catId))
                    {
                        context.productCategories.Add(new ProductCategory
                        {
                            ProductId = ID,
                            CategoryId = catId,
                            CompanyId = MainForm.ActiveCompanyId
                        });
                    }
                }

                context.SaveChanges();
            }
        }

        /// <summary>
        /// The order of the items sets the index contract that GetSelectedTrackingType and
        /// SetTrackingTypeCombo rely on: 0 is none, 1 is serial, 2 is lot.
        /// </summary>
        private void InitTrackingTypeCombo()
        {
            cmbTrackingType.Properties.Items.Clear();
            cmbTrackingType.Properties.Items.Add(LanguageManager.T("Form.Product.TrackingNone"));
            cmbTrackingType.Properties.Items.Add(LanguageManager.T("Form.Product.TrackingSerial"));
            cmbTrackingType.Properties.Items.Add(LanguageManager.T("Form.Product.TrackingLot"));
            cmbTrackingType.SelectedIndex = 0;
        }

        /// <summary>
        /// Any index other than 1 or 2, including -1 when nothing is selected, maps to None.
        /// </summary>
        private ProductTrackingType GetSelectedTrackingType()
        {
            switch (cmbTrackingType.SelectedIndex)
            {
                case 1: return ProductTrackingType.Serial;
                case 2: return ProductTrackingType.Lot;
                default: return ProductTrackingType.None;
            }
        }

        /// <summary>
        /// Casts the enum straight to an index, so the enum's numeric values must match the combo
        /// order built in InitTrackingTypeCombo.
        /// </summary>
        private void SetTrackingTypeCombo(ProductTrackingType type)
        {
            cmbTrackingType.SelectedIndex = (int)type;
        }

        /// <summary>
        /// Asks the SQL Server numberator for the next number under the PRODUCT key in the GLOBAL
        /// scope with no reset policy. The template, start and step values are passed in with the
        /// request, and the returned Number string is used as the code.
        /// </summary>
        private string GenerateProductCode()
        {
            var numberator = new WelroRex.Core.Numbering.SqlServerDocumentNumberator();
            var request = new WelroRex.Core.Numbering.DocumentNumberRequest
            {
                DocumentKey = "PRODUCT",
                CompanyId = MainForm.ActiveCompanyId,
                ScopeKey = "GLOBAL",
                DocumentDate = DateTime.Now,
                ResetPolicy = WelroRex.Core.Numbering.DocumentNumberResetPolicy.None,
                DefaultTemplate = "URN-{SEQ:6}",
                StartNumber = 1,
                Step = 1
            };
            var result = numberator.GetNext(MainForm.ConnectionString, request);
            return result.Number;
        }

        /// <summary>
        /// Binds the category lookup before any product values are assigned. Both branches leave
        /// product non-null, so the stock and grid code that follows can read it.
        /// </summary>
        private void DataLoad()
        {
            Stopwatch sw = Stopwatch.StartNew();

            // Kategori listesini önce yükle, sonra header'a atama yap
            categories = _productService.GetCategories();
            sw.Restart();

            this.lookUpEditCategory.Properties.DataSource = categories;
            this.lookUpEditCategory.Properties.DisplayMember = "Name";
            this.lookUpEditCategory.Properties.ValueMember = "ID";

            sw.Restart();

            // The firms layout item is hidden on every load.
            layoutItemFirms.Visibility = LayoutVisibility.Never;

            // Must run before LoadUdiAssignments below, because assignments whose id is not in
            // this list are dropped.
            LoadUdiLookupData();

            // ID > 0 means an existing product is being edited. Otherwise the form creates a new
            // one.
            if (ID > 0)
            {
                ProductLoadResult loadResult = _productService.LoadProduct(ID);

                // If the service returns null, the form falls back to an empty Product with the
                // status switched on, and the other editors are left untouched.
                if (loadResult != null)
                {
                    product = loadResult.Product;
                    teProductCode.Text = product.Code;
                    teProductName.Text = product.Name;

                    LoadProductCategories();
                    toggleSwitchStatus.EditValue = product.Status;

                    // Null stock and cost values appear as 0 through GetValueOrDefault.
                    spMinimumStock.EditValue = product.MinimumStock.GetValueOrDefault();
                    spMaximumStock.EditValue = product.MaximumStock.GetValueOrDefault();
                    spReorderPoint.EditValue = product.ReorderPoint.GetValueOrDefault();
                    spAverageCost.EditValue = product.AverageCost.GetValueOrDefault();

                    txtSalesAccountCode.Text = product.SalesAccountCode;
                    txtPurchaseAccountCode.Text = product.PurchaseAccountCode;
                    txtInventoryAccountCode.Text = product.InventoryAccountCode;
                    SetTrackingTypeCombo(product.TrackingType);

                    chkHasVariants.Checked = product.HasVariants;

                    if (cmbTaxClass != null)
                        cmbTaxClass.EditValue = product.TaxClassId;

                    LoadUdiAssignments();
                }
                else
                {
                    this.product = new Product();
                    toggleSwitchStatus.EditValue = true;
                }
            }
            else
            {
                // A new product starts active. A non-blank initial name is trimmed and put into
                // the name field, and blank or whitespace names are ignored.
                product = new Product { Status = true };
                toggleSwitchStatus.EditValue = true;

                if (!string.IsNullOrWhiteSpace(_initialProductName))
                    teProductName.Text = _initialProductName.Trim();
            }
        }

        /// <summary>
        /// The code column gets a button editor that opens the selector on a click or on the
        /// handled keys, and the description column is read-only. Grid-level Delete handling is
        /// wired separately.
        /// </summary>
        private void SetupUdiGrid()
        {
            RepositoryItemButtonEdit udiRepo = GridHelper.CreateButtonEditRepository(
                (s, e) => UdiRepoButtonEdit_ButtonClick(s, e),
                UdiRepoButtonEdit_KeyDown);
            gridControlUdi.RepositoryItems.Add(udiRepo);
            colUdiCode.ColumnEdit = udiRepo;

            RepositoryItemTextEdit udiDescRepo = GridHelper.CreateReadOnlyTextRepo();
            gridControlUdi.RepositoryItems.Add(udiDescRepo);
            colUdiDescription.ColumnEdit = udiDescRepo;

            gridViewUdi.KeyDown += UdiGridView_KeyDown;
        }

        /// <summary>
        /// Ids already used on other rows are left out of the choices, so one entry cannot be
        /// assigned twice. The current row's own id stays available. Cancelling on a row that still
        /// has id 0 removes it, so no blank rows remain. The 2 passed to the form is the same value
        /// used as EntityType in the queries below.
        /// </summary>
        private void UdiRepoButtonEdit_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            GridHelper.EnsureRealRow(gridControlUdi, gridViewUdi, _udiItems, i => new UdiGridItem());
            var row = gridViewUdi.GetFocusedRow() as UdiGridItem;
            if (row == null) return;
            // Closes the in-place editor before the modal dialog opens and the row's fields are
            // overwritten.
            gridViewUdi.CloseEditor();
            var existingIds = _udiItems.Where(x => x != row && x.UserDefinedInfoId > 0)
                                       .Select(x => x.UserDefinedInfoId).ToHashSet();
            var available = _udiLookupList.Where(x => !existingIds.Contains(x.Id)).ToList();
            using (var form = new UdiSelectForm(available, 2))
            {
                if (form.ShowDialog(this) == System.Windows.Forms.DialogResult.OK && form.SelectedItem != null)
                {
                    row.UserDefinedInfoId = form.SelectedItem.Id;
                    row.Code = form.SelectedItem.Code;
                    row.Description = form.SelectedItem.Description;
                    gridViewUdi.RefreshRow(gridViewUdi.FocusedRowHandle);
                    gridViewUdi.UpdateCurrentRow();
                    // Merges the dialog's item list into _udiLookupList, so entries created in the
                    // dialog become selectable on later rows.
                    SyncUdiLookupList(form.Items);
                }
                else if (row.UserDefinedInfoId == 0)
                {
                    _udiItems.Remove(row);
                }
            }
        }

        /// <summary>
        /// F3, Enter and F4 behave like the button. Null event args are safe here because the click
        /// handler never reads them.
        /// </summary>
        private void UdiRepoButtonEdit_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.F3 ||
                e.KeyCode == System.Windows.Forms.Keys.Return ||
                e.KeyCode == System.Windows.Forms.Keys.F4)
            {
                UdiRepoButtonEdit_ButtonClick(sender, null);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Plain Delete is swallowed so it cannot clear the row. Only Shift+Delete removes a row,
        /// and only after confirmation. The editor is committed first, and the new-item row is
        /// ignored.
        /// </summary>
        private void UdiGridView_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.Delete)
            {
                if (!e.Shift) { e.Handled = true; e.SuppressKeyPress = true; return; }
                var view = sender as GridView;
                if (view == null) return;
                view.CloseEditor();
                view.UpdateCurrentRow();
                if (view.FocusedRowHandle == GridControl.NewItemRowHandle) return;
                var row = view.GetFocusedRow() as UdiGridItem;
                if (row == null) return;
                if (!BravatixMessageBox.AskDelete(LanguageManager.T("Common.DeleteRowConfirm"))) return;
                _udiItems.Remove(row);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Loads only entity type 2 entries that are active and not deleted, ordered by code, as
        /// lightweight lookup items. The list is materialised before the context is disposed.
        /// </summary>
        private void LoadUdiLookupData()
        {
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                _udiLookupList = context.userDefinedInfos
                    .Where(x => x.EntityType == 2 &&
                                !x.IsDeleted && x.IsActive)
                    .OrderBy(x => x.Code)
                    .Select(x => new UdiLookupItem { Id = x.Id, Code = x.Code, Description = x.Description })
                    .ToList();
            }
        }

        /// <summary>
        /// Rebuilds _udiItems from scratch. Assigned ids with no match in _udiLookupList, such as
        /// entries that are now inactive or deleted, are skipped without notice.
        /// </summary>
        private void LoadUdiAssignments()
        {
            _udiItems.Clear();
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                var assignedIds = context.userDefinedInfoAssignments
                    .Where(x => x.EntityType == 2 && x.EntityId == ID)
                    .Select(x => x.UserDefinedInfoId).ToList();
                foreach (var id in assignedIds)
                {
                    var udi = _udiLookupList.FirstOrDefault(x => x.Id == id);
                    if (udi != null)
                        _udiItems.Add(new UdiGridItem { UserDefinedInfoId = udi.Id, Code = udi.Code, Description = udi.Description });
                }
            }
        }

        /// <summary>
        /// Replace-all save: every stored assignment for this product and entity type 2 is deleted.
        /// Then one row is added for each grid item with an id above 0. Rows where nothing was
        /// picked are not saved, and a single SaveChanges applies both steps.
        /// </summary>
        private void SaveUdiAssignments()
        {
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                var existing = context.userDefinedInfoAssignments
                    .Where(x => x.EntityType == 2 && x.EntityId == ID).ToList();
                context.userDefinedInfoAssignments.RemoveRange(existing);
                foreach (var item in _udiItems.Where(x => x.UserDefinedInfoId > 0))
                {
                    context.userDefinedInfoAssignments.Add(new UserDefinedInfoAssignment
                    {
                        EntityType = 2,
                        EntityId = ID,
                        UserDefinedInfoId = item.UserDefinedInfoId,
                        CreatedDate = DateTime.Now
                    });
                }
                context.SaveChanges();
            }
        }

        // Sub-form'da yeni oluşturulan UDI'leri lookup listesine ekler.
        private void SyncUdiLookupList(List<UdiLookupItem> formItems)
        {
            // Adds only items whose Id is missing from the list. Entries already present are not
            // updated from the dialog's copy.
            foreach (var item in formItems)
            {
                if (!_udiLookupList.Any(x => x.Id == item.Id))
                    _udiLookupList.Add(item);
            }
        }

        /// <summary>
        /// An unsaved product (ID &lt;= 0) shows dashes. The minimum stock is checked before the
        /// reorder point, so stock at or below the minimum is red even when the reorder point is
        /// higher. For example, total 15, minimum 10 and reorder point 20 gives OrangeRed.
        /// </summary>
        private void LoadCurrentStock()
        {
            if (ID <= 0)
            {
                lblCurrentStockValue.Text = "—";
                lblTurnoverValue.Text = "—";
                return;
            }
            try
            {
                // Loads the balances for the whole active company, then sums this product's share
                // through GetTotalStock.
                var allBalances = StockHelper.GetStockBalances(MainForm.ConnectionString, MainForm.ActiveCompanyId);
                decimal total = StockHelper.GetTotalStock(ID, allBalances);
                lblCurrentStockValue.Text = total.ToString("N2");

                // Renk uyarısı: minimum stok veya yeniden sipariş noktası altındaysa uyarı renkleri
                if (product.MinimumStock.HasValue && total <= product.MinimumStock.Value)
                    lblCurrentStockValue.Appearance.ForeColor = System.Drawing.Color.Red;
                else if (product.ReorderPoint.HasValue && total <= product.ReorderPoint.Value)
                    lblCurrentStockValue.Appearance.ForeColor = System.Drawing.Color.OrangeRed;
                else
                    lblCurrentStockValue.Appearance.ForeColor = System.Drawing.Color.Green;

                // Stok Devir Hızı
                decimal annualQty = StockHelper.GetAnnualSalesQty(
                    MainForm.ConnectionString, MainForm.ActiveCompanyId, ID);
                // Turns = annual quantity / stock, and cover days = stock / annual quantity × 365.
                // For example, annual 120 and stock 30 give 4.0x and (30/120)×365 = 91.25, shown
                // as 91 days. Four turns falls in the 2 to 6 band, so it shows DarkGoldenrod.
                if (total > 0 && annualQty > 0)
                {
                    decimal turns = annualQty / total;
                    decimal daysCover = (total / annualQty) * 365m;
                    lblTurnoverValue.Text =
                        $"{turns:N1}x  ({daysCover:N0} {LanguageManager.T("StockTurnover.Days")})";
                    if (turns < 2)
                        lblTurnoverValue.Appearance.ForeColor = System.Drawing.Color.OrangeRed;
                    else if (turns < 6)
                        lblTurnoverValue.Appearance.ForeColor = System.Drawing.Color.DarkGoldenrod;
                    else
                        lblTurnoverValue.Appearance.ForeColor = System.Drawing.Color.Green;
                }
                else if (total > 0 && annualQty <= 0)
                {
                    lblTurnoverValue.Text = LanguageManager.T("StockTurnover.StatusDead");
                    lblTurnoverValue.Appearance.ForeColor = System.Drawing.Color.Red;
                }
                else
                {
                    lblTurnoverValue.Text = "—";
                }
            }
            catch
            {
                lblCurrentStockValue.Text = "—";
                lblTurnoverValue.Text = "—";
            }
        }

        /// <summary>
        /// One materialised list of active units, ordered by name, feeds all four unit lookups, so
        /// they show the same choices.
        /// </summary>
        private void LoadUnitsData()
        {
            using (SuiteDbContext context = new SuiteDbContext(MainForm.ConnectionString))
            {
                var items = context.units.Where(u => u.IsActive).OrderBy(u => u.Name).ToList();

                repositoryItemLookUpEditUnit.DataSource = items;
                repositoryItemLookUpEditUnit.DisplayMember = "Name";
                repositoryItemLookUpEditUnit.ValueMember = "ID";

                repositoryItemLookUpEditFromUnit.DataSource = items;
                repositoryItemLookUpEditFromUnit.DisplayMember = "Name";
                repositoryItemLookUpEditFromUnit.ValueMember = "ID";

                repositoryItemLookUpEditToUnit.DataSource = items;
                repositoryItemLookUpEditToUnit.DisplayMember = "Name";
                repositoryItemLookUpEditToUnit.ValueMember = "ID";

                repositoryItemLookUpEditBarcodeUnit.DataSource = items;
                repositoryItemLookUpEditBarcodeUnit.DisplayMember = "Name";
                repositoryItemLookUpEditBarcodeUnit.ValueMember = "ID";
            }
        }

        /// <summary>
        /// Each unit name is looked up with its own FirstOrDefault query on the still-open context,
        /// and an unknown unit gives a null name. On any failure an empty list is bound, so the
        /// grid always has a data source.
        /// </summary>
        private void LoadProductUnits()
        {
            try
            {
                using (SuiteDbContext context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var units = context.productUnits.Where(pu => pu.ProductId == ID && pu.IsActive).ToList();

                    productUnits = new BindingList<ProductUnitViewModel>(units.Select(pu => new ProductUnitViewModel
                    {
                        ID = pu.ID,
                        UnitId = pu.UnitId,
                        UnitName = context.units.FirstOrDefault(u => u.ID == pu.UnitId)?.Name,
                        IsBaseUnit = pu.IsBaseUnit
                    }).ToList());
                }
            }
            catch
            {
                productUnits = new BindingList<ProductUnitViewModel>();
            }

            gridControlUnits.DataSource = productUnits;
        }

        /// <summary>
        /// Rows with a null description are kept. As with units, the from and to names are each
        /// looked up per row, and any failure binds an empty list.
        /// </summary>
        private void LoadProductConversions()
        {
            try
            {
                using (SuiteDbContext context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // "(Ters)" (reverse) olarak işaretlenmiş kayıtlar grid'de gösterilmez
                    var conversions = context.productUnitConversions
                        .Where(pc => pc.ProductId == ID && pc.IsActive && (pc.Description == null || !pc.Description.Contains("(Ters)")))
                        .ToList();

                    productConversions = new BindingList<ProductUnitConversionViewModel>(conversions.Select(pc => new ProductUnitConversionViewModel
                    {
                        ID = pc.ID,
                        FromUnitId = pc.FromUnitId,
                        FromUnitName = context.units.FirstOrDefault(u => u.ID == pc.FromUnitId)?.Name,
                        ToUnitId = pc.ToUnitId,
                        ToUnitName = context.units.FirstOrDefault(u => u.ID == pc.ToUnitId)?.Name,
                        ConversionRate = pc.ConversionRate,
                        Description = pc.Description
                    }).ToList());
                }
            }
            catch
            {
                productConversions = new BindingList<ProductUnitConversionViewModel>();
            }

            gridControlConversions.DataSource = productConversions;
        }

        /// <summary>
        /// Loads only active barcodes for this product and resolves each unit name per row. On any
        /// failure the grid is bound to an empty list.
        /// </summary>
        private void LoadProductBarcodes()
        {
            try
            {
                using (SuiteDbContext context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var barcodes = context.productBarcodes.Where(pb => pb.ProductId == ID && pb.IsActive).ToList();

                    productBarcodes = new BindingList<ProductBarcodeViewModel>(barcodes.Select(pb => new ProductBarcodeViewModel
                    {
                        ID = pb.ID,
                        UnitId = pb.UnitId,
                        UnitName = context.units.FirstOrDefault(u => u.ID == pb.UnitId)?.Name,
                        Barcode = pb.Barcode
                    }).ToList());
                }
            }
            catch
            {
                productBarcodes = new BindingList<ProductBarcodeViewModel>();
            }

            gridControlBarcodes.DataSource = productBarcodes;
        }
    }
}
