/*
 * Handles the product form's units, unit conversions, barcodes, serial or lot records and
 * category-driven attributes. Units, conversions and barcodes are edited in memory as BindingLists
 * through the add and delete buttons. They reach the database only when SaveProductUnits or
 * SaveProductBarcodes replace every stored row for the product with the list contents. Serial and
 * lot records work differently: a dialog writes them, deleting marks them inactive at once, and
 * LoadSerialLotData re-reads the active rows into the grid. Attribute rows are rebuilt from the
 * selected categories, keeping values already typed when the category changes. Each database step
 * opens its own SuiteDbContext from MainForm.ConnectionString.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using WelroRex.Business.Services;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;

namespace WelroRex
{
    public partial class ProductProcessForm : BaseProcessForm
    {
        #region Ürün Birimi & Dönüşüm & Barkod & Nitelikler CRUD

        // Ürün Birimlerini kaydet (Mevcut olanları temizle, yeni olanları ekle)
        private void SaveProductUnits()
        {
            // An unsaved product (ID 0) has no key to attach units to, so nothing is written and
            // no message is shown.
            if (ID == 0) return;
            try
            {
                using (var context = new Data.SuiteDbContext(MainForm.ConnectionString))
                {
                    // Mevcut ürün birimlerini temizle
                    var existingUnits = context.productUnits.Where(pu => pu.ProductId == ID).ToList();
                    // Stored units are removed and the new ones added in the same context, so the
                    // single SaveChanges at the end commits removal and insertion together.
                    context.productUnits.RemoveRange(existingUnits);

                    // Yeni birimleri kaydet
                    if (productUnits != null)
                    {
                        // Every row in the list is written, including rows added with UnitId 0 and
                        // never filled in; unlike the barcode save, no row is filtered out here.
                        foreach (var unit in productUnits)
                        {
                            // View model IDs are not copied, so each saved unit becomes a new row
                            // with a fresh CreatedDate.
                            var productUnit = new Core.Entities.ProductUnit
                            {
                                ProductId = ID,
                                UnitId = unit.UnitId,
                                IsBaseUnit = unit.IsBaseUnit,
                                IsActive = true,
                                CreatedDate = DateTime.Now
                            };

                            context.productUnits.Add(productUnit);
                        }
                    }

                    // Mevcut birim dönüşümlerini temizle
                    var existingConversions = context.productUnitConversions.Where(pc => pc.ProductId == ID).ToList();
                    // Conversions follow the same replace-all pattern as units and are committed
                    // in the same SaveChanges.
                    context.productUnitConversions.RemoveRange(existingConversions);

                    // Yeni birim dönüşümlerini kaydet - tekrar kontrolü ile
                    if (productConversions != null)
                    {
                        // DataSource'tan gelen tüm conversion'ları al
                        var validConversions = productConversions
                            .GroupBy(c => new { c.FromUnitId, c.ToUnitId })
                            .Select(g => g.First()) // Duplicate'leri temizle
                            .ToList();

                        // Tekrar kontrolü için HashSet kullan
                        var addedConversions = new HashSet<string>();

                        // The grouping above keeps only the first row for each (FromUnitId,
                        // ToUnitId) pair, so a second row for the same direction loses its rate.
                        // Each kept row then produces up to two records: itself and its inverse.
                        foreach (var conversion in validConversions)
                        {
                            // Keys are "from-to" text; units 3 and 5 give "3-5" and reverse "5-3".
                            // Trace: rows 3→5 at rate 12, then 5→3 at rate 0.1. The first row adds
                            // 3-5 at 12 and 5-3 at 1/12. For the second row both keys already
                            // exist, so it adds nothing and its 0.1 rate is not saved.
                            string key = $"{conversion.FromUnitId}-{conversion.ToUnitId}";
                            string reverseKey = $"{conversion.ToUnitId}-{conversion.FromUnitId}";

                            // Aynı conversion daha önce eklenmemişse ekle
                            if (!addedConversions.Contains(key))
                            {
                                var productConversion = new Core.Entities.ProductUnitConversion
                                {
                                    ProductId = ID,
                                    FromUnitId = conversion.FromUnitId,
                                    ToUnitId = conversion.ToUnitId,
                                    ConversionRate = conversion.ConversionRate,
                                    Description = conversion.Description,
                                    IsActive = true,
                                    CreatedDate = DateTime.Now
                                };

                                context.productUnitConversions.Add(productConversion);
                                addedConversions.Add(key);
                            }

                            // Ters conversion için de kontrol et (eğer aynı kombinasyon zaten yoksa)
                            if (!addedConversions.Contains(reverseKey))
                            {
                                // The inverse record takes the reciprocal rate, for example 12
                                // becomes 1/12 (about 0.0833). Its description is the original
                                // text with a suffix appended.
                                var reverseConversion = new Core.Entities.ProductUnitConversion
                                {
                                    ProductId = ID,
                                    FromUnitId = conversion.ToUnitId,
                                    ToUnitId = conversion.FromUnitId,
                                    ConversionRate = 1 / conversion.ConversionRate, // Ters oran
                                    Description = $"{conversion.Description} (Ters)",
                                    IsActive = true,
                                    CreatedDate = DateTime.Now
                                };

                                context.productUnitConversions.Add(reverseConversion);
                                // Recording the reverse key stops a later row for the opposite
                                // direction from adding a second record for that pair.
                                addedConversions.Add(reverseKey);
                            }
                        }
                    }

                    context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                // Failures are shown to the user and not rethrown, so the caller carries on. Each
                // nested inner exception is appended with a running number; an exception with two
                // nested levels yields entries 1 and 2.
                string detay = LanguageManager.T("Validation.UnitSaveError") + ": " + ex.Message;
                if (ex.InnerException != null)
                {
                    detay += $"\n\n[Detay 1]: {ex.InnerException.Message}";
                    var inner = ex.InnerException.InnerException;
                    int counter = 2;
                    while (inner != null)
                    {
                        detay += $"\n\n[Detay {counter}]: {inner.Message}";
                        inner = inner.InnerException;
                        counter++;
                    }
                }
                BravatixMessageBox.Show(detay, LanguageManager.T("MsgTitle.Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        // Ürün Barkodlarını kaydet (Mevcut olanları temizle, yeni olanları ekle)
        private void SaveProductBarcodes()
        {
            // Without a saved product ID there is nothing to attach barcodes to, so the method
            // returns silently.
            if (ID == 0) return;
            try
            {
                using (var context = new Data.SuiteDbContext(MainForm.ConnectionString))
                {
                    // Mevcut barkodları temizle
                    var existingBarcodes = context.productBarcodes.Where(pb => pb.ProductId == ID).ToList();
                    // Barcodes use the same delete-then-reinsert pattern as units, committed by
                    // one SaveChanges.
                    context.productBarcodes.RemoveRange(existingBarcodes);

                    // Yeni barkodları kaydet
                    if (productBarcodes != null)
                    {
                        foreach (var barcode in productBarcodes)
                        {
                            // Blank or whitespace-only barcodes, such as rows added by the add
                            // button and left empty, are skipped. Others are stored trimmed, so "
                            // ABC " becomes "ABC".
                            if (!string.IsNullOrWhiteSpace(barcode.Barcode))
                            {
                                var productBarcode = new Core.Entities.ProductBarcode
                                {
                                    ProductId = ID,
                                    UnitId = barcode.UnitId,
                                    Barcode = barcode.Barcode.Trim(),
                                    IsActive = true,
                                    CreatedDate = DateTime.Now
                                };

                                context.productBarcodes.Add(productBarcode);
                            }
                        }
                    }

                    context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                // The message is built by the same inner-exception walk as in the unit save.
                string detay = LanguageManager.T("Validation.BarcodeSaveError") + ": " + ex.Message;
                if (ex.InnerException != null)
                {
                    detay += $"\n\n[Detay 1]: {ex.InnerException.Message}";
                    var inner = ex.InnerException.InnerException;
                    int counter = 2;
                    while (inner != null)
                    {
                        detay += $"\n\n[Detay {counter}]: {inner.Message}";
                        inner = inner.InnerException;
                        counter++;
                    }
                }
                BravatixMessageBox.Show(detay, LanguageManager.T("MsgTitle.Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        // Butona tıklandığında birim yönetim formunu açar
        private void btnManageUnits_Click(object sender, EventArgs e)
        {
            // The management form is keyed by ProductId, so it cannot be opened before the product
            // has been saved.
            if (ID == 0)
            {
                BravatixMessageBox.Show(LanguageManager.T("Validation.SaveFirstRequired"), LanguageManager.T("MsgTitle.Warning"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return;
            }
            // The dialog is modal and is disposed when it closes; nothing here reloads the units
            // afterwards.
            using (Forms.ProductUnitManagementForm form = new Forms.ProductUnitManagementForm())
            {
                form.ProductId = ID;
                form.ShowDialog(this);
            }
        }

        // BİRİMLER (Units) İÇİN EKLEME BUTONU
        private void btnAddUnit_Click(object sender, EventArgs e)
        {
            // The list is created on first use if none was loaded. The new row has UnitId 0 until
            // the user picks a unit.
            if (productUnits == null)
                productUnits = new BindingList<ProductUnitViewModel>();
            // Yeni boş bir ViewModel ekle
            productUnits.Add(new ProductUnitViewModel { ID = 0, UnitId = 0, IsBaseUnit = false });
        }
        private void btnDeleteUnit_Click(object sender, EventArgs e)
        {
            // A negative handle means no data row is focused, so nothing is removed. Deleting only
            // changes the in-memory list; the stored row goes when SaveProductUnits replaces all
            // units.
            if (gridViewUnits.FocusedRowHandle >= 0)
            {
                var item = gridViewUnits.GetFocusedRow() as ProductUnitViewModel;
                if (item != null)
                {
                    productUnits.Remove(item);
                }
            }
        }

        // DÖNÜŞÜMLER (Conversions) İÇİN EKLEME BUTONU
        private void btnAddConversion_Click(object sender, EventArgs e)
        {
            if (productConversions == null)
                productConversions = new BindingList<ProductUnitConversionViewModel>();
            // New conversions start with both units 0 and rate 1. Rate 1 keeps the reciprocal
            // taken at save time equal to 1.
            productConversions.Add(new ProductUnitConversionViewModel
            {
                ID = 0,
                FromUnitId = 0,
                ToUnitId = 0,
                ConversionRate = 1,
                Description = ""
            });
        }
        private void btnDeleteConversion_Click(object sender, EventArgs e)
        {
            // This only removes the row from the list; stored conversions change when
            // SaveProductUnits rewrites them.
            if (gridViewConversions.FocusedRowHandle >= 0)
            {
                var item = gridViewConversions.GetFocusedRow() as ProductUnitConversionViewModel;
                if (item != null)
                {
                    productConversions.Remove(item);
                }
            }
        }

        // BARKODLAR İÇİN EKLEME BUTONU
        private void btnAddBarcode_Click(object sender, EventArgs e)
        {
            if (productBarcodes == null)
                productBarcodes = new BindingList<ProductBarcodeViewModel>();
            // This empty barcode is dropped at save unless the user types a value.
            productBarcodes.Add(new ProductBarcodeViewModel
            {
                ID = 0,
                UnitId = 0,
                Barcode = ""
            });
        }
        private void btnDeleteBarcode_Click(object sender, EventArgs e)
        {
            // The row is removed only from memory; SaveProductBarcodes applies the change to the
            // database.
            if (gridViewBarcodes.FocusedRowHandle >= 0)
            {
                var item = gridViewBarcodes.GetFocusedRow() as ProductBarcodeViewModel;
                if (item != null)
                {
                    productBarcodes.Remove(item);
                }
            }
        }

        #endregion

        #region Seri/Lot Yönetimi

        /// <summary>
        /// The layout follows the tracking type currently picked on the form, not the stored
        /// product's value.
        /// </summary>
        private void UpdateSerialLotTabVisibility()
        {
            var trackingType = GetSelectedTrackingType();

            // The tab is hidden for untracked products. For Serial and Lot, the captions below
            // switch between serial and lot wording.
            xtraTabPageSerialLot.PageVisible = trackingType != ProductTrackingType.None;

            if (trackingType == ProductTrackingType.Serial)
            {
                xtraTabPageSerialLot.Text = LanguageManager.T("Form.Product.TabSerials");
                colSerialLotNumber.Caption = LanguageManager.T("Form.Product.ColSerialNumber");
                btnAddSerialLot.Text = LanguageManager.T("Form.Product.AddSerial");
                btnDeleteSerialLot.Text = LanguageManager.T("Form.Product.DeleteSerial");
                // Serial rows carry no expiry, so the expiry column is shown only for lots.
                colSerialLotExpiry.Visible = false;
            }
            else if (trackingType == ProductTrackingType.Lot)
            {
                xtraTabPageSerialLot.Text = LanguageManager.T("Form.Product.TabLots");
                colSerialLotNumber.Caption = LanguageManager.T("Form.Product.ColLotNumber");
                btnAddSerialLot.Text = LanguageManager.T("Form.Product.AddLot");
                btnDeleteSerialLot.Text = LanguageManager.T("Form.Product.DeleteLot");
                colSerialLotExpiry.Visible = true;
            }
        }

        private void LoadSerialLotData()
        {
            // New products (ID 0 or below) get an empty bound list, so the grid shows no rows.
            if (ID <= 0)
            {
                serialLotItems = new BindingList<SerialLotViewModel>();
                gridControlSerialLot.DataSource = serialLotItems;
                return;
            }

            try
            {
                using (var context = new Data.SuiteDbContext(MainForm.ConnectionString))
                {
                    // Önce depo sözlüğünü oluştur
                    var warehouses = context.warehouses.ToDictionary(w => w.ID, w => w.Name);

                    // The warehouse ID-to-name map is loaded once, so each serial row's name is a
                    // dictionary lookup rather than a query. The table to read is chosen by the
                    // stored product's TrackingType.
                    if (product.TrackingType == ProductTrackingType.Serial)
                    {
                        var serials = context.productSerialNumbers
                            .Where(s => s.ProductId == ID && s.IsActive)
                            .ToList();
                        // Only active serials are listed, so rows deactivated by the delete button
                        // disappear on reload. A missing or unknown warehouse shows as an empty
                        // name.
                        serialLotItems = new BindingList<SerialLotViewModel>(
                            serials.Select(s => new SerialLotViewModel
                            {
                                ID = s.ID,
                                Number = s.SerialNumber,
                                StatusText = GetSerialStatusText(s.Status),
                                WarehouseName = s.WarehouseId.HasValue && warehouses.ContainsKey(s.WarehouseId.Value) ? warehouses[s.WarehouseId.Value] : "",
                                Description = s.Description
                            }).ToList());
                    }
                    else if (product.TrackingType == ProductTrackingType.Lot)
                    {
                        var lots = context.productLots
                            .Where(l => l.ProductId == ID && l.IsActive)
                            .ToList();
                        // Lots carry an expiry date but no warehouse name. Their status is always
                        // the localized active text, since inactive lots are filtered out.
                        serialLotItems = new BindingList<SerialLotViewModel>(
                            lots.Select(l => new SerialLotViewModel
                            {
                                ID = l.ID,
                                Number = l.LotNumber,
                                StatusText = LanguageManager.T("Common.Active"),
                                ExpiryDate = l.ExpiryDate,
                                Description = l.Description
                            }).ToList());
                    }
                    else
                    {
                        serialLotItems = new BindingList<SerialLotViewModel>();
                    }
                }
            }
            catch
            {
                // Any load error is swallowed and the grid is bound to an empty list.
                serialLotItems = new BindingList<SerialLotViewModel>();
            }

            // Binding happens after the try, so every branch, including the catch, rebinds the
            // grid.
            gridControlSerialLot.DataSource = serialLotItems;
        }

        /// <summary>
        /// Status names are fixed Turkish literals rather than LanguageManager keys. Any status not
        /// listed gives an empty string.
        /// </summary>
        private static string GetSerialStatusText(SerialNumberStatus status)
        {
            switch (status)
            {
                case SerialNumberStatus.InStock: return "Depoda";
                case SerialNumberStatus.Sold: return "Satıldı";
                case SerialNumberStatus.Reserved: return "Rezerve";
                case SerialNumberStatus.Returned: return "İade";
                case SerialNumberStatus.Scrapped: return "Hurda";
                default: return "";
            }
        }

        private void btnAddSerialLot_Click(object sender, EventArgs e)
        {
            if (ID == 0)
            {
                BravatixMessageBox.Show(LanguageManager.T("Validation.SaveFirstRequired"), LanguageManager.T("MsgTitle.Warning"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return;
            }

            // The dialog gets the product ID and the selected tracking type. The grid is reloaded
            // only when the dialog returns OK.
            var trackingType = GetSelectedTrackingType();
            using (SerialLotEntryForm form = new SerialLotEntryForm(ID, trackingType))
            {
                if (form.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                {
                    LoadSerialLotData();
                }
            }
        }

        private void btnDeleteSerialLot_Click(object sender, EventArgs e)
        {
            // This runs only with a focused data row and after the user answers Yes.
            if (gridViewSerialLot.FocusedRowHandle < 0) return;

            SerialLotViewModel item = gridViewSerialLot.GetFocusedRow() as SerialLotViewModel;
            if (item == null) return;

            var confirm = BravatixMessageBox.Show(LanguageManager.T("Common.DeleteConfirmMsg"), LanguageManager.T("MsgTitle.Warning"),
                System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning);
            if (confirm != System.Windows.Forms.DialogResult.Yes) return;

            try
            {
                using (var context = new Data.SuiteDbContext(MainForm.ConnectionString))
                {
                    var trackingType = GetSelectedTrackingType();
                    if (trackingType == ProductTrackingType.Serial)
                    {
                        // Rows are not deleted; IsActive is set to false, and the reload below
                        // drops them because the loader reads only active rows. The table is
                        // chosen by the form's selected tracking type, and a row that Find does
                        // not return is skipped silently.
                        var serial = context.productSerialNumbers.Find(item.ID);
                        if (serial != null)
                        {
                            serial.IsActive = false;
                            context.SaveChanges();
                        }
                    }
                    else if (trackingType == ProductTrackingType.Lot)
                    {
                        var lot = context.productLots.Find(item.ID);
                        if (lot != null)
                        {
                            lot.IsActive = false;
                            context.SaveChanges();
                        }
                    }
                }
                // The reload runs after this context is disposed, so it reads the committed change
                // in its own context.
                LoadSerialLotData();
            }
            catch (Exception ex)
            {
                BravatixMessageBox.Show(LanguageManager.T("Common.ErrorDuringOperation") + ": " + ex.Message, LanguageManager.T("MsgTitle.Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        #endregion

        #region Dinamik Nitelikler (Attributes)

        /// <summary>
        /// Call this once, since each call adds another handler to both events.
        /// </summary>
        private void SetupAttributesGrid()
        {
            // Veri tipine göre value alanında uygun editörü göster
            gridViewAttributes.CustomRowCellEdit += GridViewAttributes_CustomRowCellEdit;

            // Kategori değiştiğinde nitelikleri otomatik güncelle
            lookUpEditCategory.EditValueChanged += (s, e) =>
            {
                if (productAttributes != null)
                {
                    // PostEditor commits a cell still being edited, so its value is included in
                    // the snapshot taken next.
                    gridViewAttributes.PostEditor();
                    // The snapshot maps AttributeId to value. After the reload replaces
                    // productAttributes, values are copied back onto attributes present in both
                    // lists. For example, "Red" on attribute 7 survives if 7 is general or belongs
                    // to the new categories. An attribute that drops out loses its value, and an
                    // entered null overrides a stored value.
                    var enteredValues = productAttributes.ToDictionary(a => a.AttributeId, a => a.Value);
                    LoadAttributesForCategory();
                    foreach (var attr in productAttributes)
                    {
                        if (enteredValues.ContainsKey(attr.AttributeId))
                            attr.Value = enteredValues[attr.AttributeId];
                    }
                    // This repaints the grid so it shows the values copied back onto the rows
                    // after binding.
                    gridViewAttributes.RefreshData();
                }
            };
        }

        /// <summary>
        /// Runs for each cell to choose its editor; cells in other columns keep their column's
        /// default editor.
        /// </summary>
        private void GridViewAttributes_CustomRowCellEdit(object sender, CustomRowCellEditEventArgs e)
        {
            // Sadece Value sütunu için özel editor
            if (e.Column != colAttrValue) return;

            // CustomRowCellEditEventArgs'ta GetRow yok, BaseView'dan alıyoruz
            var row = gridViewAttributes.GetRow(e.RowHandle) as ProductAttributeViewModel;
            if (row == null) return;

            // Veri tipine göre özel editör ver
            switch (row.DataType)
            {
                case AttributeDataType.Boolean:
                    e.RepositoryItem = repositoryItemCheckEditAttrBool;
                    break;

                case AttributeDataType.Date:
                    e.RepositoryItem = repositoryItemDateEditAttr;
                    break;

                // Number and Decimal share one spin editor.
                case AttributeDataType.Number:
                case AttributeDataType.Decimal:
                    e.RepositoryItem = repositoryItemSpinEditAttr;
                    break;

                case AttributeDataType.List:
                    // Dropdown seçenekleri varsa ComboBox oluştur
                    var repoCombo = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
                    if (row.Options != null)
                    {
                        foreach (var opt in row.Options)
                            repoCombo.Items.Add(opt);
                    }
                    e.RepositoryItem = repoCombo;
                    break;

                default: // Text, Color
                    e.RepositoryItem = repositoryItemTextEditAttr;
                    break;
            }
        }
        /// <summary>
        /// Loading product attributes is the same as loading for the current categories, which also
        /// fills in stored values when ID is above 0.
        /// </summary>
        private void LoadProductAttributes()
        {
            LoadAttributesForCategory();
        }

        private void LoadAttributesForCategory()
        {
            try
            {
                // Attributes with no CategoryId are general and appear for any selection; the
                // others appear only when their category is selected. Results are ordered by
                // SortOrder, then by name.
                var categoryIds = GetSelectedCategoryIds();

                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // Tüm aktif nitelikleri getir (Genel olanları da kapsa)
                    var allAttributes = context.productAttributes
                        .Where(a => a.IsActive && (a.CategoryId == null || categoryIds.Contains(a.CategoryId.Value)))
                        .OrderBy(a => a.SortOrder)
                        .ThenBy(a => a.Name)
                        .ToList();

                    // Stored values exist only for a saved product; a new one starts with every
                    // value null. ToDictionary expects one stored value per attribute; a duplicate
                    // throws and ends in the catch below, which leaves an empty grid.
                    var existingValues = ID > 0
                        ? context.productAttributeValues.Where(v => v.ProductId == ID).ToDictionary(v => v.AttributeId, v => v.Value)
                        : new Dictionary<int, string>();

                    // Dropdown seçenekleri
                    var attrIds = allAttributes.Select(a => a.ID).ToList();
                    var allOptions = context.productAttributeOptions
                        .Where(o => attrIds.Contains(o.AttributeId) && o.IsActive)
                        .OrderBy(o => o.SortOrder)
                        .ToList();
                    // GroupBy keeps input order within each group, so each option list stays in
                    // SortOrder. Attributes with no active options get null Options, which the
                    // editor handler checks for.
                    var optionMap = allOptions
                        .GroupBy(o => o.AttributeId)
                        .ToDictionary(g => g.Key, g => g.Select(o => o.Value).ToList());

                    var attributeViewModels = allAttributes.Select(a => new ProductAttributeViewModel
                    {
                        AttributeId = a.ID,
                        AttributeName = a.Name,
                        DataType = a.DataType,
                        DataTypeName = GetDataTypeName(a.DataType),
                        IsRequired = a.IsRequired,
                        Value = existingValues.ContainsKey(a.ID) ? existingValues[a.ID] : null,
                        Options = optionMap.ContainsKey(a.ID) ? optionMap[a.ID] : null
                    }).ToList();

                    // The list object is replaced rather than updated, so code holding the old
                    // list, like the category handler, must read productAttributes again.
                    productAttributes = new BindingList<ProductAttributeViewModel>(attributeViewModels);
                    gridControlAttributes.DataSource = productAttributes;
                }
            }
            catch
            {
                // On any failure the grid is bound to an empty list and no message is shown.
                productAttributes = new BindingList<ProductAttributeViewModel>();
                gridControlAttributes.DataSource = productAttributes;
            }
        }
        #endregion
    }
}
