/*
 * Handles the order form's currency choice and its detail-line grid. A currency change decides
 * from the active company's base currency code whether the exchange-rate editors are shown, then
 * fills the rate for the order date through CurrencyService. ConfigureDetailGrid builds every
 * column, editor and handler and caches active units in _unitList. The grid handlers share state:
 * code, name and variant come from the display caches, and amounts come from GetSignedLineAmount.
 * For adjustment rows the percentage is kept in Quantity, and the rate and price are synced
 * against a base amount. After each cell edit the row is refreshed and CalculateTotals runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Services;

namespace WelroRex.Forms
{
    public partial class OrderProcessForm : BaseProcessForm
    {
        // =================================================================
        // PARA BİRİMİ DEĞİŞTİĞİNDE KUR ALANINI AÇ/KAPA
        // =================================================================

        private void CmbCurrency_SelectedIndexChanged(object sender, EventArgs e)
        {
            // With no currency item selected, the rate editors are hidden and the handler returns
            // before any database access.
            var selected = cmbCurrency.SelectedItem as CurrencyItem;
            if (selected == null)
            {
                _lblExchangeRate.Visible = false;
                _spnExchangeRate.Visible = false;
                return;
            }

            // A fresh context is opened for each selection change and disposed when the block
            // ends, including on the early returns inside it.
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                var company = context.companies.Find(MainForm.ActiveCompanyId);
                // If the active company is not found or has no currency code, "TRY" is used as the
                // base code.
                string baseCurrencyCode = company?.CurrencyCode ?? "TRY";

                // Baz para birimiyse kur alanı gizli (Type 3: para birimi tanımı)
                bool isBase = String.Equals(context.fixedDefinitions
                    .Where(fd => fd.Id == selected.Id && fd.Type == 3)
                    .Select(fd => fd.Code)
                    .FirstOrDefault(), baseCurrencyCode, StringComparison.OrdinalIgnoreCase);

                // The code comparison ignores case. If the selected id has no definition of that
                // type, FirstOrDefault yields null, which never equals the base code, so the rate
                // editors are shown.
                _lblExchangeRate.Visible = !isBase;
                _spnExchangeRate.Visible = !isBase;

                if (isBase)
                {
                    // For the base currency the rate is cleared so no value from an earlier
                    // selection stays behind.
                    _spnExchangeRate.EditValue = null;
                    return;
                }

                // Baz para birimi ID'sini bul
                var baseCurrency = context.fixedDefinitions
                    .FirstOrDefault(fd => fd.Type == 3 &&
                                          fd.Code == baseCurrencyCode &&
                                          fd.IsActive && !fd.IsDeleted);
                // The base currency must be active and not deleted. Without one the handler
                // returns with the editors visible and their previous value left unchanged.
                if (baseCurrency == null) return;

                // Sipariş tarihine göre kur çek
                var currencyService = new CurrencyService(MainForm.ConnectionString);
                // An empty date editor gives DateTime.MinValue, whose Date part is still MinValue,
                // so the lookup falls back to today's date.
                var orderDate = dateOrderDate.DateTime.Date;
                if (orderDate == DateTime.MinValue)
                    orderDate = DateTime.Now.Date;

                // The rate is fetched from the selected currency to the base currency for the
                // chosen date.
                decimal? rate = currencyService.GetRateOrLatest(selected.Id, baseCurrency.Id, orderDate);
                if (rate.HasValue)
                {
                    _spnExchangeRate.EditValue = rate.Value;
                }
                else
                {
                    // When no rate comes back, the field is blanked rather than keeping the rate
                    // of the previous currency.
                    _spnExchangeRate.EditValue = null;
                }
            }
        }
        private void ConfigureDetailGrid()
        {
            // If the main view is not a GridView, nothing is configured and _unitList stays unset,
            // so unit cells show their raw value.
            var view = gridControlDetails.MainView as GridView;
            if (view == null) return;

            // Birim kolonu için aktif birimlerin lookup sözlüğü
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                // The id/name pairs are loaded from the database first and turned into
                // KeyValuePair objects in memory. GridView_CustomColumnDisplayText uses this list
                // to turn unit ids into names.
                _unitList = context.units
                    .Where(x => x.IsActive)
                    .Select(x => new { x.ID, x.Name })
                    .ToList()
                    .Select(x => new KeyValuePair<int, string>(x.ID, x.Name))
                    .ToList();
            }

            // Handlers are attached with += on every call, so running this method again on the
            // same view would make each handler fire once more per event.
            GridHelper.ConfigureBaseGrid(view);
            view.OptionsBehavior.EditorShowMode = EditorShowMode.MouseDown;
            view.CustomUnboundColumnData += GridView_CustomUnboundColumnData;
            view.CustomColumnDisplayText += GridView_CustomColumnDisplayText;
            view.CellValueChanged += GridView_CellValueChanged;
            view.CustomRowCellEdit += GridView_CustomRowCellEdit;
            view.MouseUp += GridViewDetails_MouseUp;
            // Deleting a row does not raise CellValueChanged, so totals are recalculated here as
            // well.
            view.RowDeleted += (s, e) => { CalculateTotals(); };
            view.KeyDown += OrderGridView_KeyDown;

            // Existing columns are removed so that only the columns below appear. The hidden ID
            // and key columns stay bound so their values remain reachable from each row.
            view.Columns.Clear();

            view.Columns.AddField("ID").Visible = false;
            view.Columns.AddField("OrderId").Visible = false;
            view.Columns.AddField("ProductId").Visible = false;
            view.Columns.AddField("ServiceId").Visible = false;

            // Satır tipi (İş/Ürün/Eşya/Hizmet) — Cari/KAR/ZAR alanları bu seçimle değişir
            var colItemType = view.Columns.AddField("ItemType");
            colItemType.Caption = LanguageManager.T("Common.Type");
            colItemType.VisibleIndex = 0;
            colItemType.Width = 70;
            colItemType.OptionsColumn.FixedWidth = true;
            colItemType.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            var repoItemType = GridHelper.CreateItemTypeRepository(RepoItemType_CloseUp);
            gridControlDetails.RepositoryItems.Add(repoItemType);
            colItemType.ColumnEdit = repoItemType;
            _repoItemType = repoItemType;

            view.Columns.AddField("SourceQuoteDetailId").Visible = false;

            // Sıra No (grid line number)
            var colLineNr = view.Columns.AddField("LineNr");
            colLineNr.Caption = LanguageManager.T("Common.LineNr");
            colLineNr.VisibleIndex = 1;
            colLineNr.Width = 45;
            colLineNr.OptionsColumn.FixedWidth = true;
            colLineNr.OptionsColumn.AllowEdit = false;
            colLineNr.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;

            var colCode = view.Columns.AddField("ProductCode");
            colCode.Caption = LanguageManager.T("Common.ItemCode");
            colCode.VisibleIndex = 2;
            colCode.Width = 80;
            colCode.OptionsColumn.FixedWidth = true;
            // An UnboundType makes the column unbound. Its text comes from
            // GridView_CustomUnboundColumnData, which reads the product and service caches.
            colCode.UnboundType = DevExpress.Data.UnboundColumnType.String;

            // The code and name columns share the button click and key handlers and differ only in
            // their validating handler.
            var repoButtonCode = GridHelper.CreateButtonEditRepository(RepoButtonEdit_ButtonClick, RepoButtonEdit_KeyDown, RepoButtonEditCode_Validating);
            gridControlDetails.RepositoryItems.Add(repoButtonCode);
            colCode.ColumnEdit = repoButtonCode;

            var colName = view.Columns.AddField("ProductName");
            colName.Caption = LanguageManager.T("Common.Item");
            colName.VisibleIndex = 3;
            colName.Width = 250;
            colName.UnboundType = DevExpress.Data.UnboundColumnType.String;

            var repoButtonName = GridHelper.CreateButtonEditRepository(RepoButtonEdit_ButtonClick, RepoButtonEdit_KeyDown, RepoButtonEditName_Validating);
            gridControlDetails.RepositoryItems.Add(repoButtonName);
            colName.ColumnEdit = repoButtonName;

            // Varyant Kodu Kolonu
            var colVariant = view.Columns.AddField("VariantCode");
            colVariant.Caption = "Varyant";
            colVariant.VisibleIndex = 4;
            colVariant.Width = 90;
            colVariant.OptionsColumn.FixedWidth = true;
            colVariant.UnboundType = DevExpress.Data.UnboundColumnType.String;
            // The variant column is read-only and is filled from the variant cache by the
            // unbound-data handler.
            colVariant.OptionsColumn.AllowEdit = false;

            var colQuantity = view.Columns.AddField("Quantity");
            colQuantity.Caption = LanguageManager.T("Common.Quantity");
            colQuantity.VisibleIndex = 5;
            colQuantity.Width = 80;
            colQuantity.DisplayFormat.FormatType = FormatType.Numeric;
            colQuantity.DisplayFormat.FormatString = "n2";
            colQuantity.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;

            // Sevk Edilen kolonu — ShippedQuantity (sipariş sevk takibi için)
            var colShipped = view.Columns.AddField("ShippedQuantity");
            colShipped.Caption = LanguageManager.T("Entity.Order.ShippedQuantity");
            colShipped.VisibleIndex = 5;
            colShipped.Width = 80;
            colShipped.DisplayFormat.FormatType = FormatType.Numeric;
            colShipped.DisplayFormat.FormatString = "n2";
            colShipped.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;

            var colUnit = view.Columns.AddField("Unit");
            colUnit.Caption = LanguageManager.T("Common.Unit");
            colUnit.VisibleIndex = 6;
            colUnit.Width = 80;
            colUnit.OptionsColumn.FixedWidth = true;
            colUnit.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;

            // ValueMember and DisplayMember match the Key and Value properties of KeyValuePair,
            // the same shape as _unitList.
            _repoUnitLookup = new RepositoryItemLookUpEdit();
            _repoUnitLookup.ValueMember = "Key";
            _repoUnitLookup.DisplayMember = "Value";
            _repoUnitLookup.NullText = "";
            _repoUnitLookup.ShowHeader = false;
            _repoUnitLookup.ShowFooter = false;
            gridControlDetails.RepositoryItems.Add(_repoUnitLookup);
            colUnit.ColumnEdit = _repoUnitLookup;

            // Salt okunur hücreler için metin editörü
            _repoReadOnlyText = new RepositoryItemTextEdit();
            _repoReadOnlyText.ReadOnly = true;
            gridControlDetails.RepositoryItems.Add(_repoReadOnlyText);

            // Oran kolonu (unbound, decimal): Cari/KAR/ZAR satırlarında oran (%), diğer satırlarda 0
            var colRate = view.Columns.AddField("AdjustmentRate");
            colRate.Caption = "%";
            colRate.VisibleIndex = 7;
            colRate.Width = 70;
            // AdjustmentRate has no backing property of its own. Edits reach the row through the
            // IsSetData branch of the unbound-data handler, which stores them in Quantity.
            colRate.UnboundType = DevExpress.Data.UnboundColumnType.Decimal;
            colRate.DisplayFormat.FormatType = FormatType.Numeric;
            colRate.DisplayFormat.FormatString = "n2";
            colRate.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;

            // Fiyat (KDVsiz)
            var colUnitPrice = view.Columns.AddField("UnitPrice");
            colUnitPrice.Caption = LanguageManager.T("Common.UnitPrice");
            colUnitPrice.VisibleIndex = 8;
            colUnitPrice.Width = 100;
            colUnitPrice.DisplayFormat.FormatType = FormatType.Numeric;
            // The unit price shows four decimals while the amount columns show two.
            colUnitPrice.DisplayFormat.FormatString = "n4";
            colUnitPrice.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;

            var colVatRate = view.Columns.AddField("VatRate");
            colVatRate.Caption = "KDV %";
            colVatRate.VisibleIndex = 9;
            colVatRate.Width = 60;
            colVatRate.OptionsColumn.FixedWidth = true;
            colVatRate.DisplayFormat.FormatType = FormatType.Numeric;
            colVatRate.DisplayFormat.FormatString = "n0";
            colVatRate.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;

            // Tutar (KDV hariç) — CustomUnboundColumnData'da hesaplanır
            var colTotal = view.Columns.AddField("Amount");
            colTotal.Caption = LanguageManager.T("Common.Amount");
            colTotal.VisibleIndex = 10;
            colTotal.Width = 110;
            // A decimal UnboundDataType makes Amount a computed, non-editable column whose value
            // is requested from the unbound-data handler for each row.
            colTotal.UnboundDataType = typeof(decimal);
            colTotal.OptionsColumn.AllowEdit = false;
            colTotal.DisplayFormat.FormatType = FormatType.Numeric;
            colTotal.DisplayFormat.FormatString = "n2";
            colTotal.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colTotal.AppearanceCell.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);

            var colTotalWithVat = view.Columns.AddField("AmountWithVat");
            colTotalWithVat.Caption = LanguageManager.T("Common.AmountWithVat");
            colTotalWithVat.VisibleIndex = 11;
            colTotalWithVat.Width = 110;
            colTotalWithVat.UnboundDataType = typeof(decimal);
            colTotalWithVat.OptionsColumn.AllowEdit = false;
            colTotalWithVat.DisplayFormat.FormatType = FormatType.Numeric;
            colTotalWithVat.DisplayFormat.FormatString = "n2";
            colTotalWithVat.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colTotalWithVat.AppearanceCell.BackColor = System.Drawing.Color.FromArgb(240, 248, 255);

            var colDesc = view.Columns.AddField("Description");
            colDesc.Caption = LanguageManager.T("Common.Description");
            colDesc.VisibleIndex = 12;
            colDesc.Width = 150;

            // This runs for each row the user adds through the new-item row, before any of its
            // cells are edited.
            view.InitNewRow += (s, e) =>
            {
                var row = s as GridView;
                var detail = row?.GetRow(e.RowHandle) as OrderDetail;
                if (detail == null) return;

                // The new row is excluded because it may already be in detailsList. Rows numbered
                // 1, 2 and 5 give the new row number 6, and an empty list gives 1.
                var maxLine = detailsList.Where(d => d != detail).Select(d => d.LineNr).DefaultIfEmpty(0).Max();
                detail.LineNr = maxLine + 1;

                // Varsayılan satır tipi: İş (yeni kalem için)
                if (detail.ItemType == 0)
                {
                    // A pending item type is used once and then cleared, so later new rows fall
                    // back to type 1.
                    int newType = _pendingNewRowItemType.HasValue ? _pendingNewRowItemType.Value : 1;
                    detail.ItemType = newType;
                    _pendingNewRowItemType = null;
                }

                if (detail.Quantity == 0)
                    detail.Quantity = 1;
                if (detail.ShippedQuantity == 0)
                    detail.ShippedQuantity = 0; // Varsayılan olarak 0
                // Only zero values are replaced, so defaults never overwrite values that are
                // already set on the row.
                if (detail.VatRate == 0)
                    detail.VatRate = ParameterHelper.GetDefaultVatRate();
            };

            // Sets type 1 on the new-item row so the type column is not empty before a row is
            // started.
            view.SetRowCellValue(GridControl.NewItemRowHandle, "ItemType", 1); // Varsayılan: İş
        }

        // =================================================================
        // GRİD OLAYLARI
        // =================================================================

        private void GridView_CustomUnboundColumnData(object sender, CustomColumnDataEventArgs e)
        {
            // Rows that are not OrderDetail objects get no unbound values.
            var row = e.Row as OrderDetail;
            if (row == null) return;

            if (e.Column.FieldName == "ProductCode" || e.Column.FieldName == "ProductName")
            {
                // Ürün / Hizmet bilgisi (cache'ten)
                ProductDisplayInfo info;
                // The product cache is checked first. If a product id is set but not cached, the
                // service id is tried next, and with neither match e.Value is left unset and the
                // cell stays blank.
                if (row.ProductId.HasValue && _productDisplayCache.TryGetValue(row.ProductId.Value, out info))
                {
                    e.Value = e.Column.FieldName == "ProductCode" ? info.Code : info.Name;
                }
                else if (row.ServiceId.HasValue && _serviceDisplayCache.TryGetValue(row.ServiceId.Value, out info))
                {
                    e.Value = e.Column.FieldName == "ProductCode" ? info.Code : info.Name;
                }
            }
            else if (e.Column.FieldName == "VariantCode")
            {
                // Varyant (sadece ürünlerde cache'te tutulur)
                if (row.VariantId.HasValue && _variantDisplayCache.ContainsKey(row.VariantId.Value))
                {
                    // A variant id missing from the cache leaves the cell blank.
                    e.Value = _variantDisplayCache[row.VariantId.Value];
                }
            }
            else if (e.Column.FieldName == "Amount")
            {
                // Tutar: satırın işaretli tutarı
                e.Value = GetSignedLineAmount(e.ListSourceRowIndex);
            }
            else if (e.Column.FieldName == "AdjustmentRate")
            {
                // Oran kolonu: Cari/KAR/ZAR satırlarında oran Miktar alanında tutulur, diğer satırlarda 0 gösterilir.
                if (e.IsGetData)
                {
                    // For adjustment rows the percentage is the Quantity value, so a 5% row has
                    // Quantity 5. Other rows always show 0.
                    e.Value = IsAdjustment(row.ItemType) ? row.Quantity : 0m;
                }
                else if (e.IsSetData && IsAdjustment(row.ItemType))
                {
                    // Edits to the rate column on non-adjustment rows are discarded, which keeps
                    // their Quantity from being overwritten.
                    row.Quantity = ToDecimal(e.Value);
                }
            }
            else if (e.Column.FieldName == "AmountWithVat")
            {
                // KDV yalnızca ürün/hizmet satırlarında eklenir
                decimal lineAmt = GetSignedLineAmount(e.ListSourceRowIndex);
                // For example, an amount of 200 with VatRate 18 gives 36 VAT and 236 in total.
                // Adjustment rows show their signed amount unchanged.
                decimal vatAmt = IsProductOrService(row.ItemType)
                    ? lineAmt * row.VatRate / 100m
                    : 0m;

                e.Value = lineAmt + vatAmt;
            }
        }

        private void GridView_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {
            // Cari/KAR/ZAR satırlarında Miktar kolonu boş gösterilsin (oran, Oran kolonunda gösterilir).
            if (e.Column.FieldName == "Quantity" && e.ListSourceRowIndex >= 0)
            {
                // detailsList is indexed by list source index, so it must be the same list, in the
                // same order, as the grid's data source.
                var row = detailsList[e.ListSourceRowIndex];
                if (row != null && IsAdjustment(row.ItemType))
                {
                    e.DisplayText = "";
                    return;
                }
            }

            // Unit ID'den, grid lookup kaynağı sözlükten isim göster.
            if (e.Column.FieldName == "Unit" && e.Value != null && e.Value != DBNull.Value)
            {
                // An int is used directly and other types are parsed from their text. A value that
                // cannot be parsed leaves unitId at 0 and the default text is shown.
                int unitId = 0;
                if (e.Value is int intVal)
                {
                    unitId = intVal;
                }
                else if (int.TryParse(e.Value.ToString(), out int parsedValue))
                {
                    unitId = parsedValue;
                }

                if (unitId > 0 && _unitList != null)
                {
                    // With no match, FirstOrDefault returns a default KeyValuePair whose Value is
                    // null, so the check below keeps the grid's own text.
                    var unitEntry = _unitList.FirstOrDefault(x => x.Key == unitId);
                    if (!string.IsNullOrEmpty(unitEntry.Value))
                    {
                        e.DisplayText = unitEntry.Value;
                    }
                }
            }
        }

        private void GridView_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            var view = sender as GridView;
            if (view == null) return;

            // Satır tipi: Ürün / Hizmet / Cari / KAR / ZAR
            if (e.Column.FieldName == "ItemType")
            {
                var row = view.GetRow(e.RowHandle) as OrderDetail;
                if (row != null)
                {
                    row.ItemType = NormalizeItemType(row.ItemType);

                    // Cari/KAR/ZAR satırı için öncesinde bir bağlantı satırı olması gerekir
                    if (IsAdjustment(row.ItemType) && FindAnchorRowHandle(view, e.RowHandle) < 0)
                    {
                        // A negative handle means no anchor row exists before this row. The user
                        // is warned and the row reverts to type 1.
                        WelroRex.Helpers.BravatixMessageBox.ShowWarning(LanguageManager.T("Common.AdjustmentNeedsAnchor"), null);
                        row.ItemType = 1; // İş
                    }

                    // Ürün/Hizmet bağlantısı ve birim temizlenir
                    row.ProductId = null;
                    // Any change of item type drops the product or service link and the unit, so
                    // the code and name cells become blank until a new item is chosen.
                    row.ServiceId = null;
                    row.Unit = 0;

                    // Adjustment rows keep no shipped quantity or VAT. Their Quantity is left
                    // alone because it now holds the percentage.
                    if (IsAdjustment(row.ItemType))
                    {
                        // Cari/KAR/ZAR'da Sevk Edilen ve KDV boş
                        row.ShippedQuantity = 0;
                        row.VatRate = 0;
                    }
                    else
                    {
                        // For item rows a zero quantity becomes 1 and a zero VAT rate gets the
                        // default, mirroring InitNewRow.
                        if (row.Quantity == 0)
                            row.Quantity = 1;

                        if (row.VatRate == 0)
                            row.VatRate = ParameterHelper.GetDefaultVatRate();
                    }
                    // The row is refreshed so the unbound columns show the cleared link and the
                    // new type.
                    view.RefreshRow(e.RowHandle);
                }
            }

            // Cari/KAR/ZAR satırında Oran veya Fiyat değişince diğerini baz tutara göre eşitle;
            // _isSyncingAdjustment guard'ı karşılıklı tetiklenmeyi engeller.
            if (!_isSyncingAdjustment && (e.Column.FieldName == "AdjustmentRate" || e.Column.FieldName == "UnitPrice"))
            {
                var adjRow = view.GetRow(e.RowHandle) as OrderDetail;
                if (adjRow != null && IsAdjustment(adjRow.ItemType))
                {
                    // The base amount is taken for this row's data source index. A zero base skips
                    // the sync, which also avoids dividing by zero below.
                    var orderTotal = GetAdjustmentBaseAmount(view.GetDataSourceRowIndex(e.RowHandle));
                    if (orderTotal != 0)
                    {
                        // The guard is set before either property is written and is reset in
                        // finally, even if an assignment throws.
                        _isSyncingAdjustment = true;
                        try
                        {
                            // With a base of 1000, a rate of 5 gives a price of 50, and a price of
                            // 30 gives a rate of 3.
                            if (e.Column.FieldName == "AdjustmentRate")
                            {
                                // Fiyat = Baz Tutar × Oran / 100
                                adjRow.UnitPrice = orderTotal * adjRow.Quantity / 100m;
                            }
                            else if (e.Column.FieldName == "UnitPrice")
                            {
                                // Oran = Fiyat / Baz Tutar × 100
                                adjRow.Quantity = adjRow.UnitPrice / orderTotal * 100m;
                            }
                        }
                        finally { _isSyncingAdjustment = false; }
                    }
                }
            }

            // Miktar, Fiyat, KDV Oranı veya Oran değişince satırı yenile; Tutar kolonları yeniden hesaplanır.
            if (e.Column.FieldName == "Quantity" || e.Column.FieldName == "UnitPrice"
                || e.Column.FieldName == "VatRate" || e.Column.FieldName == "AdjustmentRate")
            {
                // Refreshing makes the grid request Amount and AmountWithVat again from the
                // unbound-data handler.
                view.RefreshRow(e.RowHandle);
            }

            // Totals are recalculated after every cell change, whichever column was edited.
            CalculateTotals();
        }
    }
}
