/*
 * Sets up the waybill form's three grids and keeps the exchange-rate editors in step with the
 * chosen currency. The detail grid loads active units once into _unitList, which the display-text
 * handler later uses to turn unit ids into names. Its product, service and variant columns have no
 * backing field; their values are read from display caches keyed by the row's ids. The amount
 * columns are computed from GetSignedLineAmount, and adjustment rows keep their rate in Quantity,
 * so several handlers here share that convention. The expenses grid and the totals grid read
 * totalsList and call CalculateTotals when edited, while the currency handler asks the database
 * for the active company's base currency each time it runs.
 */
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Services;
using WelroRex.Localization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace WelroRex.Forms
{
    public partial class WaybillProcessForm : BaseProcessForm
    {
        /// <summary>
        /// Shows the exchange-rate label and spin editor only when the selected currency is not the
        /// company's base currency. In that case it fills the spin editor with a rate for the
        /// waybill date. Each selection change opens its own database context.
        /// </summary>
        private void CmbCurrency_SelectedIndexChanged(object sender, EventArgs e)

                {

                  var selected = cmbCurrency.SelectedItem as CurrencyItem;

                  // With no currency selected, both rate editors are hidden and no database query
                  // runs.
                  if (selected == null)

                  {

                    _lblExchangeRate.Visible = false;

                    _spnExchangeRate.Visible = false;

                    return;

                  }



                  using (var db = new WelroRex.Data.SuiteDbContext(MainForm.ConnectionString))

                  {

                    var company = db.companies.Find(MainForm.ActiveCompanyId);

                    // If the active company is not found or has no currency code, "TRY" is used as
                    // the base code.
                    string baseCurrencyCode = company?.CurrencyCode ?? "TRY";

                    // Looks up the code of the selected currency definition and compares it with
                    // the base code, ignoring case. If no matching definition exists,
                    // FirstOrDefault yields null, string.Equals returns false, and the currency is
                    // treated as foreign.
                    bool isBaseCurrency =

                      string.Equals(

                        db.fixedDefinitions

                          .Where(fd => fd.Id == selected.Id && fd.Type == (int)FixedDefinitionType.Currency)

                          .Select(fd => fd.Code)

                          .FirstOrDefault(),

                        baseCurrencyCode,

                        StringComparison.OrdinalIgnoreCase);



                    _lblExchangeRate.Visible = !isBaseCurrency;

                    _spnExchangeRate.Visible = !isBaseCurrency;



                    // Clearing the value keeps a rate fetched for an earlier foreign currency from
                    // staying in the hidden editor.
                    if (isBaseCurrency)

                    {

                      _spnExchangeRate.EditValue = null;

                      return;

                    }



                    // The base currency row must be active, not deleted and carry exactly the base
                    // code. If none is found the method returns with the editors visible and their
                    // previous value unchanged.
                    var baseCurrency = db.fixedDefinitions

                      .FirstOrDefault(fd => fd.Type == (int)FixedDefinitionType.Currency && fd.Code == baseCurrencyCode && fd.IsActive && !fd.IsDeleted);



                    if (baseCurrency == null)

                      return;



                    var currencyService = new WelroRex.Services.CurrencyService(MainForm.ConnectionString);

                    // An empty date editor reports DateTime.MinValue, so in that case today's date
                    // is used for the rate lookup.
                    var baseDate = this.dateWaybillDate.DateTime.Date;

                    if (baseDate == DateTime.MinValue)

                    {

                      baseDate = DateTime.Now.Date;

                    }



                    // When the service finds no rate, the editor is cleared rather than keeping a
                    // rate from another currency.
                    decimal? rate = currencyService.GetRateOrLatest(selected.Id, baseCurrency.Id, baseDate);

                    if (rate.HasValue)

                    {

                      _spnExchangeRate.EditValue = rate.Value;

                    }

                    else

                    {

                      _spnExchangeRate.EditValue = null;

                    }

                  }

                }

        /// <summary>
        /// Rebuilds the detail grid's columns and wires its events. Nothing happens unless MainView
        /// is a GridView. The unit list loaded first is what GridView_CustomColumnDisplayText uses
        /// to show unit names.
        /// </summary>
        private void ConfigureDetailGrid()
        {
            var view = gridControlDetails.MainView as DevExpress.XtraGrid.Views.Grid.GridView;
            if (view == null) return;

            using (var db = new WelroRex.Data.SuiteDbContext(MainForm.ConnectionString))
            {
                // The anonymous projection runs in the database query. The KeyValuePair objects
                // are built in memory after the first ToList, because the pair type has no
                // parameterless constructor for the query provider to use.
                _unitList = db.units.Where(x => x.IsActive).Select(x => new { x.ID, x.Name })
                                    .ToList().Select(x => new KeyValuePair<int, string>(x.ID, x.Name)).ToList();
            }

            GridHelper.ConfigureBaseGrid(view);
            // MouseDown opens a cell's editor on the first click instead of on a second click.
            view.OptionsBehavior.EditorShowMode = DevExpress.Utils.EditorShowMode.MouseDown;

            // --- OLAYLAR ---
            view.CustomUnboundColumnData += GridView_CustomUnboundColumnData;
            view.CustomColumnDisplayText += GridView_CustomColumnDisplayText;
            view.CellValueChanged += GridView_CellValueChanged;
            view.CustomRowCellEdit += GridView_CustomRowCellEdit;
            view.MouseUp += GridViewDetails_MouseUp;
            view.RowDeleted += (s, e) => CalculateTotals();

            // Klavye kısayolları (F6 ve F8)
            view.KeyDown += WaybillGridView_KeyDown;

            // Clearing first ensures that only the columns defined below exist, whatever the
            // designer created.
            view.Columns.Clear();

            // Gizli kolonlar
            view.Columns.AddField("ID").Visible = false;
            // Hidden id fields remain bound columns, so the rows keep these values even though
            // users never see them.
            view.Columns.AddField("WaybillId").Visible = false;
            view.Columns.AddField("ProductId").Visible = false;
            view.Columns.AddField("ServiceId").Visible = false;

            // Tür kolonu (ItemType)
            var colItemType = view.Columns.AddField("ItemType");
            colItemType.Caption = WelroRex.Localization.LanguageManager.T("Common.Type");
            colItemType.VisibleIndex = 0;
            colItemType.Width = 70;
            colItemType.OptionsColumn.FixedWidth = true;
            colItemType.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;

            // The repository is kept in a field so other handlers can use the same editor
            // instance.
            _repoItemType = GridHelper.CreateItemTypeRepository(this.RepoItemType_CloseUp);
            this.gridControlDetails.RepositoryItems.Add(_repoItemType);
            colItemType.ColumnEdit = _repoItemType;

            view.Columns.AddField("SourceOrderDetailId").Visible = false;

            // Sıra No (LineNr) - Düzenlenemez
            var colLineNr = view.Columns.AddField("LineNr");
            colLineNr.Caption = WelroRex.Localization.LanguageManager.T("Common.LineNr");
            colLineNr.VisibleIndex = 1;
            colLineNr.Width = 45;
            colLineNr.OptionsColumn.FixedWidth = true;
            colLineNr.OptionsColumn.AllowEdit = false; // Elle değiştirilemez
            colLineNr.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;

            // Ürün Kodu (ProductCode) - UnBound (Kod üzerinden aranır)
            var colCode = view.Columns.AddField("ProductCode");
            colCode.Caption = LanguageManager.T("Common.ItemCode");
            colCode.VisibleIndex = 2;
            colCode.Width = 80;
            colCode.OptionsColumn.FixedWidth = true;
            // Unbound string column: its cell values come from GridView_CustomUnboundColumnData
            // through the product and service caches.
            colCode.UnboundType = UnboundColumnType.String;
            // Code and name columns get separate button-edit repositories that share the button
            // and key handlers. Only the validating handler differs, so each column can search by
            // its own text.
            var repoButtonCode = GridHelper.CreateButtonEditRepository(this.RepoButtonEdit_ButtonClick, this.RepoButtonEdit_KeyDown, RepoButtonEditCode_Validating);
            this.gridControlDetails.RepositoryItems.Add(repoButtonCode);
            colCode.ColumnEdit = repoButtonCode;

            // Ürün Adı (ProductName) - UnBound (Ad üzerinden aranır)
            var colName = view.Columns.AddField("ProductName");
            colName.Caption = WelroRex.Localization.LanguageManager.T("Common.Item");
            colName.VisibleIndex = 3;
            colName.Width = 250;
            colName.UnboundType = UnboundColumnType.String;
            var repoButtonName = GridHelper.CreateButtonEditRepository(this.RepoButtonEdit_ButtonClick, this.RepoButtonEdit_KeyDown, RepoButtonEditName_Validating);
            this.gridControlDetails.RepositoryItems.Add(repoButtonName);
            colName.ColumnEdit = repoButtonName;

            // Varyant Kodu (VariantCode) - UnBound, düzenlenemez
            var colVariantCode = view.Columns.AddField("VariantCode");
            colVariantCode.Caption = "Varyant";
            colVariantCode.VisibleIndex = 4;
            colVariantCode.Width = 90;
            colVariantCode.OptionsColumn.FixedWidth = true;
            colVariantCode.UnboundType = UnboundColumnType.String;
            // The variant code is only displayed from the variant cache and cannot be typed into.
            colVariantCode.OptionsColumn.AllowEdit = false;

            // Miktar (Quantity)
            var colQty = view.Columns.AddField("Quantity");
            colQty.Caption = WelroRex.Localization.LanguageManager.T("Common.Quantity");
            colQty.VisibleIndex = 5;
            colQty.Width = 80;
            colQty.DisplayFormat.FormatType = FormatType.Numeric;
            colQty.DisplayFormat.FormatString = "n2";
            colQty.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;

            // Birim (Unit)
            var colUnit = view.Columns.AddField("Unit");
            colUnit.Caption = WelroRex.Localization.LanguageManager.T("Common.Unit");
            colUnit.VisibleIndex = 5;
            colUnit.Width = 80;
            colUnit.OptionsColumn.FixedWidth = true;
            colUnit.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Center;

            // The unit lookup stores unit ids. GridView_CustomColumnDisplayText turns those ids
            // into names from _unitList.
            _repoUnitLookup = GridHelper.CreateUnitLookup();
            this.gridControlDetails.RepositoryItems.Add(_repoUnitLookup);
            colUnit.ColumnEdit = _repoUnitLookup;

            // Salt okunur
            _repoReadOnlyText = GridHelper.CreateReadOnlyTextRepo();
            this.gridControlDetails.RepositoryItems.Add(_repoReadOnlyText);


            // Katsayı/Oran (AdjustmentRate) -düzenlenebilir alan
            var colRatio = view.Columns.AddField("AdjustmentRate");
            colRatio.Caption = "%";
            colRatio.VisibleIndex = 6;
            colRatio.Width = 70;
            colRatio.UnboundType = UnboundColumnType.Decimal;
            colRatio.DisplayFormat.FormatType = FormatType.Numeric;
            colRatio.DisplayFormat.FormatString = "n2";
            colRatio.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;

            // Birim Fiyat (UnitPrice)
            var colPrice = view.Columns.AddField("UnitPrice");
            colPrice.Caption = WelroRex.Localization.LanguageManager.T("Common.UnitPrice");
            colPrice.VisibleIndex = 7;
            colPrice.Width = 100;
            colPrice.DisplayFormat.FormatType = FormatType.Numeric;
            // Unit price shows four decimals, finer than the two used for amounts.
            colPrice.DisplayFormat.FormatString = "n4";
            colPrice.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;

            // KDV (VatRate)
            var colVat = view.Columns.AddField("VatRate");
            colVat.Caption = WelroRex.Localization.LanguageManager.T("Common.VatRate");
            colVat.VisibleIndex = 8;
            colVat.Width = 60;
            colVat.OptionsColumn.FixedWidth = true;
            colVat.DisplayFormat.FormatType = FormatType.Numeric;
            colVat.DisplayFormat.FormatString = "n0"; // 18 görünsün
            colVat.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Center;

            // Tutar
            var colAmount = view.Columns.AddField("Amount");
            colAmount.Caption = WelroRex.Localization.LanguageManager.T("Common.Amount");
            colAmount.VisibleIndex = 9;
            colAmount.Width = 110;
            colAmount.UnboundDataType = typeof(decimal);
            colAmount.OptionsColumn.AllowEdit = false;
            colAmount.DisplayFormat.FormatType = FormatType.Numeric;
            colAmount.DisplayFormat.FormatString = "n2";
            colAmount.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
            // The grey background marks the column as calculated.
            colAmount.AppearanceCell.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);

            // Tutar (KDV Dahil) - Sadece bilgilendirme amaçlı.
            var colAmountWithVat = view.Columns.AddField("AmountWithVat");
            colAmountWithVat.Caption = WelroRex.Localization.LanguageManager.T("Common.AmountWithVat");
            colAmountWithVat.VisibleIndex = 10;
            colAmountWithVat.Width = 110;
            // Like Amount, this is computed and read-only, adding VAT only for product or service
            // rows.
            colAmountWithVat.UnboundDataType = typeof(decimal);
            colAmountWithVat.OptionsColumn.AllowEdit = false;
            colAmountWithVat.DisplayFormat.FormatType = FormatType.Numeric;
            colAmountWithVat.DisplayFormat.FormatString = "n2";
            colAmountWithVat.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
            colAmountWithVat.AppearanceCell.BackColor = System.Drawing.Color.FromArgb(240, 248, 255);

            var colDesc = view.Columns.AddField("Description");
            colDesc.Caption = WelroRex.Localization.LanguageManager.T("Common.Description");
            colDesc.VisibleIndex = 11;
            colDesc.Width = 150;
            // The serial/lot column is added after the fixed layout so it follows the description
            // column.
            AddSerialLotColumn(view);

            // Yeni satır girilince sıra no ver ve ItemType default 1
            view.InitNewRow += (s, e) =>
            {
                var gridView = s as GridView;
                var detail = gridView?.GetRow(e.RowHandle) as WaybillDetail;
                if (detail == null) return;

                // The new row itself is excluded in case it is already in detailsList. Example:
                // existing line numbers 1, 2 and 5 give 6, and an empty list gives 0 + 1 = 1.
                int maxLineNr = detailsList.Where(d => d != detail).Select(d => d.LineNr).DefaultIfEmpty(0).Max();
                detail.LineNr = maxLineNr + 1;
                // An ItemType of 0 means unset. A pending type chosen before the row was created
                // is used once and then cleared, so later rows fall back to ProductOrService.
                if (detail.ItemType == 0)
                {
                    int newItemType = _pendingNewRowItemType.HasValue ? (int)_pendingNewRowItemType.Value : (int)ItemType.ProductOrService;
                    detail.ItemType = newItemType;
                    _pendingNewRowItemType = null;
                }

                // Quantity 1 and the default VAT rate are applied only to zero values, so values
                // already set are kept.
                if (detail.Quantity == 0) detail.Quantity = 1;
                if (detail.VatRate == 0) detail.VatRate = ParameterHelper.GetDefaultVatRate();
            };

            // Presets the type on the new-item row so it shows a type before any row is created.
            view.SetRowCellValue(GridControl.NewItemRowHandle, "ItemType", (int)ItemType.ProductOrService);
        }

        #region Totals and Expenses Grids

        /// <summary>
        /// Sets up the editable grid of expense and discount lines. Any cell edit or row deletion
        /// triggers CalculateTotals.
        /// </summary>
        private void ConfigureExpensesDiscountsGrid()
        {
            var view = gridControlExpensesDiscounts.MainView as DevExpress.XtraGrid.Views.Grid.GridView;
            if (view == null) return;

            view.Columns.Clear();

            // Type column with combobox  
            var typeCol = view.Columns.AddField("Type");
            typeCol.Caption = WelroRex.Localization.LanguageManager.T("Common.Type");
            typeCol.VisibleIndex = 0;
            typeCol.Width = 70;
            typeCol.OptionsColumn.FixedWidth = true;

            // The combo stores the localized text itself, so the Type value saved on a row is the
            // translated word. With the text editor disabled, only these two entries can be
            // chosen.
            var repoType = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            repoType.Items.AddRange(new[] { WelroRex.Localization.LanguageManager.T("Common.Expense"), WelroRex.Localization.LanguageManager.T("Common.Discount") });
            repoType.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            gridControlExpensesDiscounts.RepositoryItems.Add(repoType);
            typeCol.ColumnEdit = repoType;

            // Amount
            var amountCol = view.Columns.AddField("Amount");
            amountCol.Caption = WelroRex.Localization.LanguageManager.T("Common.Amount");
            amountCol.VisibleIndex = 1;
            amountCol.Width = 110;
            amountCol.OptionsColumn.FixedWidth = true;
            amountCol.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            amountCol.DisplayFormat.FormatString = "n2";
            amountCol.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;

            // Description
            var descCol = view.Columns.AddField("Description");
            descCol.Caption = WelroRex.Localization.LanguageManager.T("Common.Description");
            descCol.VisibleIndex = 2;
            descCol.Width = 280;

            // Grid behavior settings
            view.OptionsView.ShowGroupPanel = false;
            view.OptionsView.ColumnAutoWidth = false;
            view.OptionsView.ShowFooter = false;
            view.OptionsBehavior.Editable = true;
            view.OptionsBehavior.AllowAddRows = DefaultBoolean.True;
            view.OptionsBehavior.AllowDeleteRows = DefaultBoolean.True;
            // The empty new-item row sits at the bottom, so lines are added after existing ones.
            view.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Bottom;
            view.RowHeight = 25;

            // Calculate totals when data changes
            view.CellValueChanged += (s, e) => CalculateTotals();
            view.RowDeleted += (s, e) => CalculateTotals();
        }

        /// <summary>
        /// Sets up the read-only totals grid, which has no headers or indicator. Highlighted rows
        /// are picked by their label text.
        /// </summary>
        private void ConfigureTotalsGrid()
        {
            var view = gridControlTotals.MainView as DevExpress.XtraGrid.Views.Grid.GridView;
            if (view == null) return;

            view.Columns.Clear();

            var labelCol = view.Columns.AddField("Label");
            labelCol.Caption = WelroRex.Localization.LanguageManager.T("Common.Description");
            labelCol.VisibleIndex = 0;
            labelCol.Width = 240;

            var amountCol = view.Columns.AddField("Amount");
            amountCol.Caption = WelroRex.Localization.LanguageManager.T("Common.Amount");
            amountCol.VisibleIndex = 1;
            amountCol.Width = 150;
            amountCol.OptionsColumn.FixedWidth = true;
            amountCol.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            amountCol.DisplayFormat.FormatString = "n2";
            amountCol.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;

            view.OptionsView.ShowGroupPanel = false;
            view.OptionsView.ColumnAutoWidth = false;
            view.OptionsView.ShowFooter = false;
            view.OptionsView.ShowColumnHeaders = false;
            view.OptionsView.ShowIndicator = false;
            view.OptionsBehavior.Editable = false;
            view.RowHeight = 25;

            // Style special rows
            view.RowStyle += (s, e) =>
            {
                // The row handle is used directly as an index into totalsList, which assumes rows
                // appear in list order. The bounds check skips negative handles and any handle
                // past the list.
                if (e.RowHandle >= 0 && e.RowHandle < totalsList.Count)
                {
                    var item = totalsList[e.RowHandle];
                    // Rows are matched by a substring of the localized grand-total or net-amount
                    // text, so changing those translations changes which rows are bold.
                    if (item.Label.Contains(WelroRex.Localization.LanguageManager.T("Common.GrandTotal")) || item.Label.Contains(WelroRex.Localization.LanguageManager.T("Common.NetAmount")))
                    {
                        e.Appearance.Font = new System.Drawing.Font("Tahoma", 10f, System.Drawing.FontStyle.Bold);
                        e.Appearance.BackColor = System.Drawing.Color.FromArgb(240, 240, 240);
                    }
                }
            };
        }

        #endregion

        /// <summary>
        /// Supplies values for the unbound detail columns. The product and variant columns read
        /// display caches, and the amount columns use GetSignedLineAmount on the row's data-source
        /// index.
        /// </summary>
        private void GridView_CustomUnboundColumnData(object sender, CustomColumnDataEventArgs e)
        {
            var row = e.Row as Core.Entities.WaybillDetail;
            if (row == null) return;

            // Ürün / Hizmet Kodu
            if (e.Column.FieldName == "ProductCode" || e.Column.FieldName == "ProductName")
            {
                ProductDisplayInfo info;
                // The product cache is tried first. If the row has no product id, or the id is not
                // cached, the service cache is tried. If both fail, e.Value is left unset and the
                // cell stays empty.
                if (row.ProductId.HasValue && _productDisplayCache.TryGetValue(row.ProductId.Value, out info))
                {
                    e.Value = e.Column.FieldName == "ProductCode" ? info.Code : info.Name;
                }
                else if (row.ServiceId.HasValue && _serviceDisplayCache.TryGetValue(row.ServiceId.Value, out info))
                {
                    e.Value = e.Column.FieldName == "ProductCode" ? info.Code : info.Name;
                }
            }
            // Varyant Kodu
            else if (e.Column.FieldName == "VariantCode")
            {
                string variantCode;
                if (row.VariantId.HasValue && _variantDisplayCache.TryGetValue(row.VariantId.Value, out variantCode))
                {
                    e.Value = variantCode;
                }
            }
            // Tutar hesaplama
            else if (e.Column.FieldName == "Amount")
            {
                // ListSourceRowIndex is the row's position in the data source, not its visible
                // position, so sorting does not change which line is computed.
                e.Value = GetSignedLineAmount(e.ListSourceRowIndex);
            }
            else if (e.Column.FieldName == "AdjustmentRate")
            {
                // Düzeltme satırlarında oran Quantity alanında tutulur
                if (e.IsGetData)
                {
                    e.Value = IsAdjustment(row.ItemType) ? row.Quantity : 0m;
                }
                else if (e.IsSetData && IsAdjustment(row.ItemType))
                {
                    // Writes are applied only to adjustment rows. Edits on other rows are dropped
                    // and the column keeps showing 0.
                    row.Quantity = ToDecimal(e.Value);
                }
            }
            // Tutar (KDV Dahil)
            else if (e.Column.FieldName == "AmountWithVat")
            {
                decimal amount = GetSignedLineAmount(e.ListSourceRowIndex);
                // VAT is added only for product or service rows. Example: an amount of 100 at rate
                // 18 gives 100 + 18 = 118, while an adjustment row shows its amount unchanged.
                decimal vat = IsProductOrService(row.ItemType) ? ((amount * row.VatRate) / 100) : 0;
                e.Value = amount + vat;
            }
        }

        /// <summary>
        /// Changes only the text shown in Quantity and Unit cells, not the stored values.
        /// </summary>
        private void GridView_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {
            // Düzeltme + Artma satırlarında sadece oran gösterilsin, miktar gizlensin
            if (e.Column.FieldName == "Quantity" && e.ListSourceRowIndex >= 0)
            {
                // detailsList is indexed by the data-source index, so it must be the grid's data
                // source in the same order.
                var row = detailsList[e.ListSourceRowIndex];
                if (row != null && IsAdjustment(row.ItemType))
                {
                    // The quantity is hidden for adjustment rows because the same value already
                    // appears as the rate in the % column.
                    e.DisplayText = string.Empty;
                    return;
                }
            }

            // Birim ID'sini metne çevir
            if (e.Column.FieldName == "Unit")
            {
                // The unit value may arrive as an int or as text, so both forms are turned into an
                // id.
                if (e.Value != null && e.Value != DBNull.Value)
                {
                    int unitId = 0;
                    if (e.Value is int) unitId = (int)e.Value;
                    else if (int.TryParse(e.Value.ToString(), out int res)) unitId = res;

                    // A zero id or a unit list that was never loaded leaves the grid's default
                    // text.
                    if (unitId > 0 && _unitList != null)
                    {
                        // When no unit matches, FirstOrDefault returns a default pair whose Value
                        // is null, so the raw id stays displayed.
                        var unit = _unitList.FirstOrDefault(x => x.Key == unitId);
                        if (!string.IsNullOrEmpty(unit.Value))
                        {
                            e.DisplayText = unit.Value;
                        }
                    }
                }
            }
        }
    }
}
