/*
 * Builds the invoice form's three grids and fetches the exchange rate for a foreign-currency
 * invoice. The detail grid gets a fixed column layout, editors from GridHelper and event handlers.
 * Its new rows get a line number, an item type, a quantity and a VAT rate before totals are
 * recalculated. The expenses/discounts grid and the totals grid are smaller layouts: the first
 * recalculates totals on each edit or delete, and the second bolds its grand-total and net-amount
 * rows. FetchExchangeRate reads the currency combo and invoice date and writes only the
 * exchange-rate spin edit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelroRex.Localization;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Services;
using WelroRex.Helpers;

namespace WelroRex.Forms
{
    /// <summary>
    /// Fatura Kayıt Formu.
    /// </summary>
    public partial class InvoiceProcessForm : Base.BaseProcessForm
    {
        /// <summary>
        /// Dövizli faturada seçilen döviz ile şirket para birimi arasındaki kuru
        /// fatura tarihine göre çeker ve kur alanını günceller.
        /// </summary>
        private void FetchExchangeRate()
        {
            // The combo holds the currency's display name, not its code, so the lookup below
            // matches fixed definitions by Name. An empty or null selection exits before any
            // database work, and the rate field is left as it was.
            string selectedCurrencyName = ((DevExpress.XtraEditors.ComboBoxEdit)cmbCurrency).EditValue?.ToString();
            if (string.IsNullOrEmpty(selectedCurrencyName)) return;

            try
            {
                // One short-lived context serves every query in this method and is disposed before
                // the method returns, even on the early returns.
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    WelroRex.Core.Entities.Company company = context.companies.Find(MainForm.ActiveCompanyId);
                    // If no company row matches the active id, or it has no currency code, the
                    // base currency falls back to "TRY".
                    string baseCurrencyCode = company?.CurrencyCode ?? "TRY";

                    // Currencies are fixed definitions with Type 3. Only active, non-deleted rows
                    // count, so an inactive currency exits here without touching the rate.
                    WelroRex.Core.Entities.FixedDefinition currency = context.fixedDefinitions
                        .FirstOrDefault(fd => fd.Type == 3 && fd.Name == selectedCurrencyName && fd.IsActive && !fd.IsDeleted);
                    if (currency == null) return;

                    // The comparison ignores case, so "usd" and "USD" count as the company
                    // currency. In that case the rate field is not cleared; it keeps whatever
                    // value it had.
                    if (string.Equals(currency.Code, baseCurrencyCode, StringComparison.OrdinalIgnoreCase))
                        return; // Şirket para birimi; kur çekilmez

                    // The base currency is matched by Code, while the selected one was matched by
                    // Name. Both must exist as active Type 3 rows to get the two ids the rate
                    // service needs.
                    FixedDefinition baseC = context.fixedDefinitions.FirstOrDefault(fd => fd.Type == 3 && fd.Code == baseCurrencyCode && fd.IsActive && !fd.IsDeleted);
                    if (baseC == null) return;

                    var svc = new CurrencyService(MainForm.ConnectionString);
                    // An empty date editor yields DateTime.MinValue. That case falls back to
                    // today's date, so the service is never asked for a rate on year 1.
                    DateTime rateDate = dateInvoiceDate.DateTime.Date;
                    if (rateDate == DateTime.MinValue) rateDate = DateTime.Now.Date;
                    // The rate is asked for as selected currency to base currency on rateDate. A
                    // null result clears the spin edit instead of leaving an earlier rate in
                    // place.
                    decimal? rate = svc.GetRateOrLatest(currency.Id, baseC.Id, rateDate);
                    if (rate.HasValue)
                        ((DevExpress.XtraEditors.SpinEdit)_spnExchangeRate).EditValue = rate.Value;
                    else
                        ((DevExpress.XtraEditors.SpinEdit)_spnExchangeRate).EditValue = null;
                }
            }
            catch { }
        }

        /// <summary>
        /// The grid must be configured after gridControlDetails exists. It also needs the data
        /// source to expose InvoiceDetail rows, because InitNewRow casts rows to that type and
        /// reads detailsList.
        /// </summary>
        private void ConfigureDetailGrid()
        {
            // If the main view is not a GridView, nothing is configured and _unitList is not
            // loaded either.
            GridView view = gridControlDetails.MainView as GridView;
            if (view == null) return;

            using (var dbContext = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Active units are first projected to ID and Name in the query, and only then
                // turned into key/value pairs in memory. The result replaces any earlier _unitList
                // on every call.
                _unitList = dbContext.units.Where(x => x.IsActive).Select(x => new { x.ID, x.Name }).ToList()
                    .Select(x => new KeyValuePair<int, string>(x.ID, x.Name)).ToList();
            }

            // These handlers are removed before they are added again further down, so a repeated
            // call leaves each of them attached only once.
            view.CustomUnboundColumnData -= GridView_CustomUnboundColumnData;
            view.CustomColumnDisplayText -= GridView_CustomColumnDisplayText;
            view.CustomRowCellEdit -= GridView_CustomRowCellEdit;
            view.KeyDown -= GridViewDetails_KeyDown;
            view.ShownEditor -= GridViewDetails_ShownEditor;
            view.HiddenEditor -= GridViewDetails_HiddenEditor;
            view.MouseUp -= GridViewDetails_MouseUp;
            // Clearing the columns drops any layout from a previous call or from the designer.
            // Every column below is then rebuilt from scratch in a known order.
            view.Columns.Clear();

            // ID, InvoiceId and ProductId are kept as hidden columns, so their values stay
            // reachable through the view without being shown.
            view.Columns.AddField("ID").Visible = false;
            view.Columns.AddField("InvoiceId").Visible = false;
            view.Columns.AddField("ProductId").Visible = false;

            // ItemType (Kalem Türü)
            GridColumn colItemType = view.Columns.AddField("ItemType");
            colItemType.Caption = LanguageManager.T("Entity.Invoice.ItemType");
            colItemType.VisibleIndex = 0;
            colItemType.Width = 70;
            colItemType.OptionsColumn.FixedWidth = true;
            colItemType.OptionsColumn.AllowSort = global::DevExpress.Utils.DefaultBoolean.False;
            colItemType.OptionsFilter.AllowFilter = false;
            colItemType.AppearanceCell.TextOptions.HAlignment = global::DevExpress.Utils.HorzAlignment.Center;
            // The item-type editor reports its CloseUp to RepoItemType_CloseUp. It is registered
            // in the grid's repository before it is set as the column editor.
            _repoItemType = GridHelper.CreateItemTypeRepository(RepoItemType_CloseUp);
            gridControlDetails.RepositoryItems.Add(_repoItemType);
            colItemType.ColumnEdit = _repoItemType;


            // LineNr
            GridColumn colLineNr = view.Columns.AddField("LineNr");
            colLineNr.Caption = LanguageManager.T("Entity.Invoice.LineNr");
            colLineNr.VisibleIndex = 1;
            colLineNr.Width = 45;
            colLineNr.OptionsColumn.FixedWidth = true;
            // Line numbers are assigned in InitNewRow, so the column is read-only.
            colLineNr.OptionsColumn.AllowEdit = false;
            colLineNr.OptionsColumn.AllowSort = global::DevExpress.Utils.DefaultBoolean.False;
            colLineNr.OptionsFilter.AllowFilter = false; // Filter engelle
            colLineNr.AppearanceCell.TextOptions.HAlignment = global::DevExpress.Utils.HorzAlignment.Center;

            // ProductCode 
            GridColumn colProductCode = view.Columns.AddField("ProductCode");
            colProductCode.Caption = LanguageManager.T("Entity.Invoice.ItemCode");
            colProductCode.VisibleIndex = 2;
            colProductCode.Width = 80;
            colProductCode.OptionsColumn.FixedWidth = true;
            // With UnboundType set, the cell values for this column come through
            // GridView_CustomUnboundColumnData rather than straight from the row object.
            colProductCode.UnboundType = global::DevExpress.Data.UnboundColumnType.String;
            colProductCode.OptionsColumn.AllowSort = global::DevExpress.Utils.DefaultBoolean.False;
            colProductCode.OptionsFilter.AllowFilter = false;
            // Code and name share the same button-click and key handlers but have separate
            // validators. A typed code and a typed name can therefore be resolved differently.
            RepositoryItemButtonEdit repoBtnCode = GridHelper.CreateButtonEditRepository(
                RepoButtonEdit_ButtonClick, RepoButtonEdit_KeyDown, RepoButtonEditCode_Validating);
            gridControlDetails.RepositoryItems.Add(repoBtnCode);
            colProductCode.ColumnEdit = repoBtnCode;

            // ProductName
            GridColumn colProductName = view.Columns.AddField("ProductName");
            colProductName.Caption = LanguageManager.T("Entity.Invoice.ItemName");
            colProductName.VisibleIndex = 3;
            colProductName.Width = 340;
            colProductName.UnboundType = global::DevExpress.Data.UnboundColumnType.String;
            colProductName.OptionsColumn.AllowSort = global::DevExpress.Utils.DefaultBoolean.False;
            colProductName.OptionsFilter.AllowFilter = false;
            RepositoryItemButtonEdit repoBtnName = GridHelper.CreateButtonEditRepository(
                RepoButtonEdit_ButtonClick, RepoButtonEdit_KeyDown, RepoButtonEditName_Validating);
            gridControlDetails.RepositoryItems.Add(repoBtnName);
            colProductName.ColumnEdit = repoBtnName;

            // VariantCode 
            GridColumn colVariant = view.Columns.AddField("VariantCode");
            colVariant.Caption = LanguageManager.T("Entity.Invoice.Variant");
            colVariant.VisibleIndex = 4;
            colVariant.Width = 90;
            colVariant.OptionsColumn.FixedWidth = true;
            colVariant.UnboundType = global::DevExpress.Data.UnboundColumnType.String;
            // The variant is shown but can't be edited here.
            colVariant.OptionsColumn.AllowEdit = false;
            colVariant.OptionsColumn.AllowSort = global::DevExpress.Utils.DefaultBoolean.False;
            colVariant.OptionsFilter.AllowFilter = false;
            colVariant.AppearanceCell.TextOptions.HAlignment = global::DevExpress.Utils.HorzAlignment.Center;

            // Miktar
            GridColumn colQuantity = view.Columns.AddField("Quantity");
            colQuantity.Caption = LanguageManager.T("Entity.Invoice.Quantity");
            colQuantity.VisibleIndex = 5;
            colQuantity.Width = 90;
            colQuantity.OptionsColumn.AllowSort = global::DevExpress.Utils.DefaultBoolean.False;
            colQuantity.OptionsFilter.AllowFilter = false;
            colQuantity.DisplayFormat.FormatType = global::DevExpress.Utils.FormatType.Numeric;
            // "n2" shows two decimals, so a quantity of 3 appears as 3.00.
            colQuantity.DisplayFormat.FormatString = "n2";
            colQuantity.AppearanceCell.TextOptions.HAlignment = global::DevExpress.Utils.HorzAlignment.Far;

            // Birim 
            GridColumn colUnit = view.Columns.AddField("Unit");
            colUnit.Caption = LanguageManager.T("Entity.Invoice.Unit");
            colUnit.VisibleIndex = 6;
            colUnit.Width = 80;
            colUnit.OptionsColumn.FixedWidth = true;
            colUnit.OptionsColumn.AllowSort = global::DevExpress.Utils.DefaultBoolean.False;
            colUnit.OptionsFilter.AllowFilter = false;
            colUnit.AppearanceCell.TextOptions.HAlignment = global::DevExpress.Utils.HorzAlignment.Center;
            // repoUnitLookup is created by GridHelper without _unitList being passed to it here.
            repoUnitLookup = GridHelper.CreateUnitLookup();
            gridControlDetails.RepositoryItems.Add(repoUnitLookup);
            colUnit.ColumnEdit = repoUnitLookup;

            // Oran %
            _repoReadOnlyText = GridHelper.CreateReadOnlyTextRepo();
            gridControlDetails.RepositoryItems.Add(_repoReadOnlyText);

            GridColumn colAdjustmentRate = view.Columns.AddField("AdjustmentRate");
            colAdjustmentRate.Caption = "%";
            colAdjustmentRate.VisibleIndex = 7;
            colAdjustmentRate.Width = 70;
            // The percentage column is unbound decimal, filled through the unbound-data handler.
            // Unlike its neighbours, it keeps the default sort and filter options.
            colAdjustmentRate.UnboundType = global::DevExpress.Data.UnboundColumnType.Decimal;
            colAdjustmentRate.DisplayFormat.FormatType = global::DevExpress.Utils.FormatType.Numeric;
            colAdjustmentRate.DisplayFormat.FormatString = "n2";
            colAdjustmentRate.AppearanceCell.TextOptions.HAlignment = global::DevExpress.Utils.HorzAlignment.Far;

            // BirimFiyat (birim başına)
            GridColumn colUnitPrice = view.Columns.AddField("UnitPrice");
            colUnitPrice.Caption = LanguageManager.T("Entity.Invoice.UnitPrice");
            colUnitPrice.VisibleIndex = 8;
            colUnitPrice.Width = 120;
            colUnitPrice.OptionsColumn.AllowSort = global::DevExpress.Utils.DefaultBoolean.False;
            colUnitPrice.OptionsFilter.AllowFilter = false;
            colUnitPrice.DisplayFormat.FormatType = global::DevExpress.Utils.FormatType.Numeric;
            // Unit prices show four decimals ("n4"), so 12.5 appears as 12.5000, while amounts use
            // two.
            colUnitPrice.DisplayFormat.FormatString = "n4";
            colUnitPrice.AppearanceCell.TextOptions.HAlignment = global::DevExpress.Utils.HorzAlignment.Far;

            // KDV %
            GridColumn colVatRate = view.Columns.AddField("VatRate");
            colVatRate.Caption = LanguageManager.T("Entity.Invoice.VatRate");
            colVatRate.VisibleIndex = 9;
            colVatRate.Width = 65;
            colVatRate.OptionsColumn.FixedWidth = true;
            colVatRate.OptionsColumn.AllowSort = global::DevExpress.Utils.DefaultBoolean.False;
            colVatRate.OptionsFilter.AllowFilter = false;
            colVatRate.DisplayFormat.FormatType = global::DevExpress.Utils.FormatType.Numeric;
            // "n0" rounds the display only, so a stored 18 shows as 18 and a stored 8.5 would show
            // as 9.
            colVatRate.DisplayFormat.FormatString = "n0";
            colVatRate.AppearanceCell.TextOptions.HAlignment = global::DevExpress.Utils.HorzAlignment.Center;

            // Tutar 
            GridColumn colAmount = view.Columns.AddField("Amount");
            colAmount.Caption = LanguageManager.T("Common.Amount");
            colAmount.VisibleIndex = 10;
            colAmount.Width = 110;
            // Both amount columns are read-only decimals with tinted cells, which marks them as
            // computed rather than typed.
            colAmount.UnboundDataType = typeof(decimal);
            colAmount.OptionsColumn.AllowEdit = false;
            colAmount.OptionsColumn.AllowSort = global::DevExpress.Utils.DefaultBoolean.False;
            colAmount.OptionsFilter.AllowFilter = false;
            colAmount.DisplayFormat.FormatType = global::DevExpress.Utils.FormatType.Numeric;
            colAmount.DisplayFormat.FormatString = "n2";
            colAmount.AppearanceCell.TextOptions.HAlignment = global::DevExpress.Utils.HorzAlignment.Far;
            colAmount.AppearanceCell.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);

            // TutarKDV Dahil 
            GridColumn colAmountWithVat = view.Columns.AddField("AmountWithVat");
            colAmountWithVat.Caption = LanguageManager.T("Entity.Invoice.AmountWithVat");
            colAmountWithVat.VisibleIndex = 11;
            colAmountWithVat.Width = 110;
            colAmountWithVat.UnboundDataType = typeof(decimal);
            colAmountWithVat.OptionsColumn.AllowEdit = false;
            colAmountWithVat.OptionsColumn.AllowSort = global::DevExpress.Utils.DefaultBoolean.False;
            colAmountWithVat.OptionsFilter.AllowFilter = false;
            colAmountWithVat.DisplayFormat.FormatType = global::DevExpress.Utils.FormatType.Numeric;
            colAmountWithVat.DisplayFormat.FormatString = "n2";
            colAmountWithVat.AppearanceCell.TextOptions.HAlignment = global::DevExpress.Utils.HorzAlignment.Far;
            colAmountWithVat.AppearanceCell.BackColor = System.Drawing.Color.FromArgb(240, 248, 255);

            // Description
            GridColumn colDescription = view.Columns.AddField("Description");
            colDescription.Caption = LanguageManager.T("Common.Description");
            colDescription.VisibleIndex = 12;
            colDescription.Width = 220;
            colDescription.OptionsColumn.AllowSort = global::DevExpress.Utils.DefaultBoolean.False;
            colDescription.OptionsFilter.AllowFilter = false;

            // Seri/Lot kolonu
            AddSerialLotColumn(view);

            // GridHelper Config'ları

            view.CustomUnboundColumnData += GridView_CustomUnboundColumnData;
            view.CustomColumnDisplayText += GridView_CustomColumnDisplayText;
            view.CustomRowCellEdit += GridView_CustomRowCellEdit;
            // The unbound-data, display-text and editor handlers are attached before the base grid
            // options are applied. The focus style set just after overrides whatever
            // ConfigureBaseGrid chose for those two options.
            GridHelper.ConfigureBaseGrid(view);
            view.OptionsSelection.EnableAppearanceFocusedCell = true;
            view.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            view.CellValueChanged += GridView_CellValueChanged;
            // Deleting a detail row recalculates totals, just as a cell edit does through
            // GridView_CellValueChanged.
            view.RowDeleted += (s, e) => CalculateTotals();
            view.KeyDown += GridViewDetails_KeyDown;
            view.ShownEditor += GridViewDetails_ShownEditor;
            view.HiddenEditor += GridViewDetails_HiddenEditor;
            view.MouseUp += GridViewDetails_MouseUp;

            // Yeni satır varsayılanları
            view.InitNewRow += (s, e) =>
            {
                // InitNewRow fires when the new-item row starts a row. Rows whose object is not an
                // InvoiceDetail are only logged and then skipped.
                LogEvent($"InitNewRow RowHandle={e.RowHandle}");

                GridView gv = s as GridView;
                InvoiceDetail detail = gv != null ? gv.GetRow(e.RowHandle) as InvoiceDetail : null;
                if (detail == null) return;

                // LineNr: diğer satırların en büyük numarası + 1
                detail.LineNr = detailsList.Where(d => d != detail).Select(d => d.LineNr).DefaultIfEmpty(0).Max() + 1;

                if (detail.ItemType == 0)
                {
                    // _pendingNewRowItemType is a one-shot override: it is used for this row and
                    // then cleared. Later rows fall back to ProductOrService unless it is set
                    // again.
                    int resolvedItemType = _pendingNewRowItemType.HasValue ? _pendingNewRowItemType.Value : (int)ItemType.ProductOrService;
                    detail.ItemType = resolvedItemType;
                    _pendingNewRowItemType = null;
                }

                // Quantity varsayılan 1
                if (detail.Quantity == 0) detail.Quantity = 1;

                // KDV oranı varsayılan parametreden
                if (detail.VatRate == 0) detail.VatRate = WelroRex.Helpers.ParameterHelper.GetDefaultVatRate();

                LogEvent($"InitNewRow assigned LineNr={detail.LineNr} ItemType={detail.ItemType} Quantity={detail.Quantity} VatRate={detail.VatRate}");

                // A failure in CalculateTotals during row creation is caught here, so the new row
                // is still created.
                try { CalculateTotals(); } catch { }
            };

            // Yeni satır için varsayılan kalem türü
            view.SetRowCellValue(
                GridControl.NewItemRowHandle,
                colItemType,
                (int)ItemType.ProductOrService);
        }

        /// <summary>
        /// Unlike the detail grid, this method adds its two handlers without removing earlier ones
        /// first.
        /// </summary>
        private void ConfigureExpensesDiscountsGrid()
        {
            GridView view = gridControlExpensesDiscounts.MainView as GridView;
            if (view == null) return;

            // Columns are rebuilt from an empty set, in the order Type, Amount, Description.
            view.Columns.Clear();

            GridColumn colType = view.Columns.AddField("Type");
            colType.Caption = LanguageManager.T("Common.Type");
            colType.VisibleIndex = 0;
            colType.Width = 70;
            colType.OptionsColumn.FixedWidth = true;

            RepositoryItemComboBox repTypeCombo = new RepositoryItemComboBox();
            // Type holds the localized "Expense" or "Discount" text itself, so the stored value
            // depends on the current language.
            repTypeCombo.Items.AddRange(new string[] { LanguageManager.T("Form.Invoice.Expense"), LanguageManager.T("Form.Invoice.Discount") });
            // With the text editor disabled, Type can only be picked from the two list items,
            // never typed.
            repTypeCombo.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            gridControlExpensesDiscounts.RepositoryItems.Add(repTypeCombo);
            colType.ColumnEdit = repTypeCombo;

            GridColumn colAmount = view.Columns.AddField("Amount");
            colAmount.Caption = LanguageManager.T("Common.Amount");
            colAmount.VisibleIndex = 1;
            colAmount.Width = 110;
            colAmount.OptionsColumn.FixedWidth = true;
            colAmount.DisplayFormat.FormatType = global::DevExpress.Utils.FormatType.Numeric;
            colAmount.DisplayFormat.FormatString = "n2";
            colAmount.AppearanceCell.TextOptions.HAlignment = global::DevExpress.Utils.HorzAlignment.Far;

            GridColumn colDescription = view.Columns.AddField("Description");
            colDescription.Caption = LanguageManager.T("Common.Description");
            colDescription.VisibleIndex = 2;
            colDescription.Width = 280;

            view.OptionsView.ShowGroupPanel = false;
            view.OptionsView.ColumnAutoWidth = false;
            view.OptionsView.ShowFooter = false;
            view.OptionsBehavior.Editable = true;
            // Rows can be added at the bottom and deleted, and each edit or delete recalculates
            // the invoice totals.
            view.OptionsBehavior.AllowAddRows = DevExpress.Utils.DefaultBoolean.True;
            view.OptionsBehavior.AllowDeleteRows = DevExpress.Utils.DefaultBoolean.True;
            view.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Bottom;
            view.RowHeight = 25;

            view.CellValueChanged += (s, e) => CalculateTotals();
            view.RowDeleted += (s, e) => CalculateTotals();
        }

        /// <summary>
        /// The totals grid is display-only: it has no headers, indicator, footer or editing. Its
        /// rows come from totalsList, which CalculateTotals presumably fills.
        /// </summary>
        private void ConfigureTotalsGrid()
        {
            GridView view = gridControlTotals.MainView as GridView;
            if (view == null) return;

            view.Columns.Clear();

            GridColumn colLabel = view.Columns.AddField("Label");
            colLabel.Caption = LanguageManager.T("Common.Description");
            colLabel.VisibleIndex = 0;
            colLabel.Width = 240;

            GridColumn colValue = view.Columns.AddField("Amount");
            colValue.Caption = LanguageManager.T("Common.Amount");
            colValue.VisibleIndex = 1;
            colValue.Width = 150;
            colValue.OptionsColumn.FixedWidth = true;
            colValue.DisplayFormat.FormatType = global::DevExpress.Utils.FormatType.Numeric;
            colValue.DisplayFormat.FormatString = "n2";
            colValue.AppearanceCell.TextOptions.HAlignment = global::DevExpress.Utils.HorzAlignment.Far;

            view.OptionsView.ShowGroupPanel = false;
            view.OptionsView.ColumnAutoWidth = false;
            view.OptionsView.ShowFooter = false;
            view.OptionsView.ShowColumnHeaders = false;
            view.OptionsView.ShowIndicator = false;
            // Setting Editable to false turns the label and amount cells into plain display.
            view.OptionsBehavior.Editable = false;
            view.RowHeight = 25;

            view.RowStyle += (s, e) =>
            {
                // The bounds check skips negative handles and any handle beyond totalsList. Row
                // handles are used directly as list indices, which holds while the view is neither
                // sorted nor grouped.
                if (e.RowHandle >= 0 && e.RowHandle < totalsList.Count)
                {
                    var item = totalsList[e.RowHandle];
                    // Rows are highlighted by matching the localized grand-total or net-amount
                    // text anywhere in the label. A label that only contains one of those texts is
                    // highlighted too, and a null Label would throw.
                    if (item.Label.Contains(LanguageManager.T("Form.Invoice.GrandTotal")) || item.Label.Contains(LanguageManager.T("Form.Invoice.NetAmount")))
                    {
                        // A new bold 10pt Tahoma font is created on every RowStyle call for a
                        // matching row, along with a light grey background.
                        e.Appearance.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
                        e.Appearance.BackColor = System.Drawing.Color.FromArgb(240, 240, 240);
                    }
                }
            };
        }
    }
}
