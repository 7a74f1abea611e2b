/*
 * Drives the invoice detail grid and its totals panel. Key handlers let Shift+Delete remove rows
 * after a confirmation, and swallow a plain Delete, whether it reaches the grid or an open cell
 * editor. Lines form chains: each product or service line is an anchor, and the expense and
 * discount lines right below it apply in order to its running amount. The unbound-column,
 * cell-editor and cell-change handlers work from that chain, and so does CalculateTotals.
 * CalculateTotals runs after every cell change and rebuilds totalsList from detailsList. For an
 * adjustment line, Quantity holds a percentage rate and UnitPrice holds a fixed amount.
 */
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Business.Services;
using WelroRex.Core.Entities;
using WelroRex.Core.Interfaces;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;

namespace WelroRex.Forms
{
    public partial class InvoiceProcessForm : BaseProcessForm
    {
        private void GridViewDetails_ShownEditor(object sender, EventArgs e)
        {
            try
            {
                // Logging sits in its own try block, so a failure while reading the editor state
                // is only logged and never stops the editor tracking below.
                var logView = sender as GridView;
                string focCol = logView?.FocusedColumn?.FieldName ?? "<null>";
                string editorText = logView?.ActiveEditor?.Text ?? "<null>";
                LogEvent($"GridViewDetails_ShownEditor Handle={logView?.FocusedRowHandle} Col={focCol} EditorText={editorText}");
            }
            catch { LogEvent("GridViewDetails_ShownEditor (logging failed)"); }

            if (!(sender is GridView gridView)) return;

            // Only one editor is tracked at a time. The previous editor is unhooked first, so a
            // reused editor never gets DetailsActiveEditor_KeyDown attached twice.
            if (_detailsActiveEditor != null)
            {
                _detailsActiveEditor.KeyDown -= DetailsActiveEditor_KeyDown;
                _detailsActiveEditor = null;
            }

            // Hooking the live editor is needed because key presses go to the in-cell editor while
            // it is open. Without it, Delete inside a cell would bypass the rule enforced by
            // GridViewDetails_KeyDown.
            _detailsActiveEditor = gridView.ActiveEditor;
            if (_detailsActiveEditor != null)
            {
                _detailsActiveEditor.KeyDown += DetailsActiveEditor_KeyDown;
            }
        }

        private void GridViewDetails_HiddenEditor(object sender, EventArgs e)
        {
            LogEvent("GridViewDetails_HiddenEditor");
            // Unhooking here pairs with GridViewDetails_ShownEditor, so a closed editor keeps no
            // handler and the field is null while no cell is being edited.
            if (_detailsActiveEditor != null)
            {
                _detailsActiveEditor.KeyDown -= DetailsActiveEditor_KeyDown;
                _detailsActiveEditor = null;
            }
        }

        private void GridViewDetails_KeyDown(object sender, KeyEventArgs e)
        {
            LogEvent($"GridViewDetails_KeyDown Key={e.KeyCode} Shift={e.Shift}");
            try
            {
                if (e.KeyCode != Keys.Delete)
                    return;

                // A plain Delete is consumed and does nothing, so rows are only removed with
                // Shift+Delete.
                if (!e.Shift)
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    return;
                }

                var gridView = sender as GridView;
                if (gridView == null) return;

                // The pending edit is committed first, so the focused row holds its final values
                // before the new-item check and the delete.
                gridView.CloseEditor();
                gridView.UpdateCurrentRow();

                // The new-item row is not a real line yet, so Shift+Delete there is left to the
                // grid.
                if (gridView.FocusedRowHandle == GridControl.NewItemRowHandle) return;

                if (TryDeleteDetailRows(gridView))
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                AppErrorHandler.Handle(ex, LanguageManager.T("Form.Invoice.ErrorDeletingRow"));
            }
        }

        private void DetailsActiveEditor_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.KeyCode != Keys.Delete)
                    return;

                if (!e.Shift)
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    return;
                }

                // The sender here is the editor, not the view, so the grid's main view is fetched
                // from the control.
                var gridView = gridControlDetails.MainView as GridView;
                if (gridView == null) return;

                // Both Handled and SuppressKeyPress are set, so the editor does not also treat the
                // key as text input.
                if (TryDeleteDetailRows(gridView))
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
            }
            catch (Exception ex)
            {
                AppErrorHandler.Handle(ex, LanguageManager.T("Form.Invoice.ErrorDeletingRow"));
            }
        }

        private bool TryDeleteDetailRows(GridView view)
        {
            if (view == null) return false;

            // The editor is closed and the row committed before the selection is read.
            // Handle-based deletion then acts on committed data.
            view.CloseEditor();
            view.UpdateCurrentRow();

            // Only non-negative handles are kept, so group rows and the new-item row, which have
            // negative handles, are never counted or deleted.
            var selectedRows = view.GetSelectedRows().Where(h => h >= 0).ToList();
            int selectedCount = selectedRows.Count;

            // With no real selection, the focused row is used instead. The count becomes 1 and the
            // single-row prompt is shown.
            if (selectedCount == 0)
            {
                if (view.FocusedRowHandle < 0) return false;
                if (view.FocusedRowHandle == GridControl.NewItemRowHandle) return false;
                selectedCount = 1;
            }

            // The message count follows the selection. For example, 3 selected rows produce the
            // multiple-row text formatted with 3.
            string message = selectedCount == 1
                ? LanguageManager.T("Form.Invoice.DeleteRowConfirmSingle")
                : string.Format(LanguageManager.T("Form.Invoice.DeleteRowConfirmMultiple"), selectedCount);

            // Declining the prompt returns false, which leaves the key event unhandled.
            if (!BravatixMessageBox.AskDelete(message)) return false;

            // selectedRows.Count, not selectedCount, decides the path. When selectedCount was
            // forced to 1 by the focused-row fallback, the focused row is deleted by handle.
            if (selectedRows.Count > 0) view.DeleteSelectedRows();
            else view.DeleteRow(view.FocusedRowHandle);

            return true;
        }

        private void GridView_CustomUnboundColumnData(object sender, DevExpress.XtraGrid.Views.Base.CustomColumnDataEventArgs e)
        {
            LogEvent($"GridView_CustomUnboundColumnData Column={e.Column?.FieldName} RowIndex={e.ListSourceRowIndex}");
            var detail = e.Row as InvoiceDetail;
            if (detail == null) return;

            // The product cache is tried first. If a product id is set but not cached, the lookup
            // falls through to the service cache, and if nothing matches the cell stays empty.
            if (e.Column.FieldName == "ProductCode" || e.Column.FieldName == "ProductName")
            {
                ProductDisplayInfo info;
                if (detail.ProductId.HasValue)
                {
                    if (_productDisplayCache.TryGetValue(detail.ProductId.Value, out info))
                    {
                        e.Value = e.Column.FieldName == "ProductCode" ? info.Code : info.Name;
                        return;
                    }
                }
                if (detail.ServiceId.HasValue)
                {
                    ProductDisplayInfo serviceInfo;
                    if (_serviceDisplayCache.TryGetValue(detail.ServiceId.Value, out serviceInfo))
                    {
                        e.Value = e.Column.FieldName == "ProductCode" ? serviceInfo.Code : serviceInfo.Name;
                    }
                }
            }
            else if (e.Column.FieldName == "VariantCode")
            {
                if (detail.VariantId.HasValue)
                {
                    string variantCode;
                    if (_variantDisplayCache.TryGetValue(detail.VariantId.Value, out variantCode))
                    {
                        e.Value = variantCode;
                    }
                }
            }
            else if (e.Column.FieldName == "Amount")
            {
                // The value is signed: negative for a discount line. See GetSignedLineAmount.
                e.Value = GetSignedLineAmount(e.ListSourceRowIndex);
            }
            else if (e.Column.FieldName == "AdjustmentRate")
            {
                // AdjustmentRate is a view of Quantity. Reading shows the rate only for expense or
                // discount lines and 0 otherwise. Writing is accepted only for those lines, so a
                // product quantity is never overwritten through this column.
                if (e.IsGetData)
                {
                    e.Value = IsAdjustment(detail.ItemType) ? detail.Quantity : 0m;
                }
                else if (e.IsSetData && IsAdjustment(detail.ItemType))
                {
                    detail.Quantity = ToDecimal(e.Value);
                }
            }
            else if (e.Column.FieldName == "AmountWithVat")
            {
                decimal amount = GetSignedLineAmount(e.ListSourceRowIndex);
                // Only anchor lines add VAT, so an adjustment line shows just its signed amount.
                // For example, an amount of 200 at VatRate 18 gives 200 + 36 = 236.
                decimal vatAmount = IsProductOrService(detail.ItemType) ? amount * detail.VatRate / 100m : 0m;
                e.Value = amount + vatAmount;
            }
        }

        private void GridView_CustomColumnDisplayText(object sender, DevExpress.XtraGrid.Views.Base.CustomColumnDisplayTextEventArgs e)
        {
            // On adjustment lines Quantity stores a rate, so it is blanked here to avoid showing
            // it as a quantity.
            if (e.Column.FieldName == "Quantity" && e.ListSourceRowIndex >= 0)
            {
                // The list-source index is used directly on detailsList, so this relies on
                // detailsList being the grid's data source in the same order.
                var detail = detailsList[e.ListSourceRowIndex];
                if (detail != null && IsAdjustment(detail.ItemType))
                {
                    e.DisplayText = string.Empty;
                    return;
                }
            }

            // The unit value may arrive as an int or as text. Anything unparsable or not positive
            // leaves the default display text.
            if (e.Column.FieldName == "Unit" && e.Value != null && e.Value != DBNull.Value)
            {
                int unitId = 0;
                if (e.Value is int) unitId = (int)e.Value;
                else if (int.TryParse(e.Value.ToString(), out int parsedId)) unitId = parsedId;

                if (unitId > 0 && _unitList != null)
                {
                    var unit = _unitList.FirstOrDefault(x => x.Key == unitId);
                    // An entry with empty text also leaves the cell showing its raw value.
                    if (!string.IsNullOrEmpty(unit.Value))
                    {
                        e.DisplayText = unit.Value;
                    }
                }
            }
        }

        private void GridView_CustomRowCellEdit(object sender, DevExpress.XtraGrid.Views.Grid.CustomRowCellEditEventArgs e)
        {
            LogEvent($"GridView_CustomRowCellEdit Column={e.Column?.FieldName} Row={e.RowHandle}");
            if (e.Column.FieldName == "Unit")
            {
                var detail = (sender as GridView)?.GetRow(e.RowHandle) as InvoiceDetail;
                if (detail != null && IsAdjustment(detail.ItemType))
                {
                    // Adjustment lines carry no unit, so the cell gets the read-only editor.
                    e.RepositoryItem = _repoReadOnlyText;
                    return;
                }

                if (detail != null && detail.ProductId.HasValue)
                {
                    int productId = detail.ProductId.Value;
                    // Units are loaded for each product on first use and kept in
                    // _productUnitsCache for later cells.
                    if (!_productUnitsCache.ContainsKey(productId))
                    {
                        LoadProductUnits(productId);
                    }

                    // A new lookup editor is built on every call, bound to that product's own unit
                    // list. If the product has no units, the column's default editor is used.
                    if (_productUnitsCache.ContainsKey(productId) && _productUnitsCache[productId].Count > 0)
                    {
                        RepositoryItemLookUpEdit repoLookUp = new RepositoryItemLookUpEdit();
                        repoLookUp.ValueMember = "Key";
                        repoLookUp.DisplayMember = "Value";
                        repoLookUp.DataSource = _productUnitsCache[productId];
                        repoLookUp.NullText = "";
                        repoLookUp.ShowHeader = false;
                        repoLookUp.ShowFooter = false;
                        repoLookUp.DropDownRows = 10;
                        repoLookUp.BestFitMode = BestFitMode.BestFitResizePopup;
                        e.RepositoryItem = repoLookUp;
                    }
                }
            }

            if (e.Column.FieldName == "ProductCode" || e.Column.FieldName == "ProductName")
            {
                var detail = (sender as GridView)?.GetRow(e.RowHandle) as InvoiceDetail;
                // Adjustment lines have no product, so the code and name cells are read-only.
                if (detail != null && IsAdjustment(detail.ItemType)) e.RepositoryItem = _repoReadOnlyText;
            }

            if (e.Column.FieldName == "Quantity" || e.Column.FieldName == "VatRate")
            {
                var detail = (sender as GridView)?.GetRow(e.RowHandle) as InvoiceDetail;
                // Quantity and VatRate are locked on adjustment lines: the rate is edited through
                // AdjustmentRate, and VAT is applied only to the anchor line.
                if (detail != null && IsAdjustment(detail.ItemType)) e.RepositoryItem = _repoReadOnlyText;
            }

            if (e.Column.FieldName == "AdjustmentRate")
            {
                var detail = (sender as GridView)?.GetRow(e.RowHandle) as InvoiceDetail;
                // The reverse rule: AdjustmentRate is read-only on product and service lines.
                if (detail != null && !IsAdjustment(detail.ItemType)) e.RepositoryItem = _repoReadOnlyText;
            }
        }

        private void GridView_CellValueChanged(object sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
        {
            LogEvent($"GridView_CellValueChanged Column={e.Column?.FieldName} Row={e.RowHandle}");
            var view = sender as GridView;
            if (view == null) return;

            if (e.Column.FieldName == "ItemType")
            {
                var detail = view.GetRow(e.RowHandle) as InvoiceDetail;
                if (detail != null)
                {
                    // Unknown type values become ProductOrService before any rule below looks at
                    // them.
                    detail.ItemType = NormalizeItemType(detail.ItemType);
                    // An expense or discount needs an anchor row above it. Without one, the user
                    // is warned and the line goes back to ProductOrService.
                    if (IsAdjustment(detail.ItemType) && FindAnchorRowHandle(view, e.RowHandle) < 0)
                    {
                        BravatixMessageBox.ShowWarning(LanguageManager.T("Validation.DiscountNeedsParent"));
                        detail.ItemType = (int)ItemType.ProductOrService;
                    }

                    // Any type change clears the product, service, unit and waybill links, so no
                    // stale reference from the old type is kept.
                    detail.ProductId = null;
                    detail.ServiceId = null;
                    detail.Unit = null;
                    detail.SourceWaybillDetailId = null;
                    if (IsAdjustment(detail.ItemType))
                    {
                        detail.VatRate = 0m;
                    }
                    else
                    {
                        // A line that becomes a product gets quantity 1 and the default VAT rate,
                        // but only where those values are still zero.
                        if (detail.Quantity == 0) detail.Quantity = 1m;
                        if (detail.VatRate == 0) detail.VatRate = ParameterHelper.GetDefaultVatRate();
                    }

                    view.RefreshRow(e.RowHandle);
                }
            }

            // The rate and the fixed amount are kept in step in both directions. The flag blocks
            // re-entry in case an assignment raises this event again.
            if (!_isSyncingAdjustment && (e.Column.FieldName == "AdjustmentRate" || e.Column.FieldName == "UnitPrice"))
            {
                var detail = view.GetRow(e.RowHandle) as InvoiceDetail;
                if (detail != null && IsAdjustment(detail.ItemType))
                {
                    // The data-source index is passed because GetAdjustmentBaseAmount indexes
                    // detailsList.
                    decimal baseAmount = GetAdjustmentBaseAmount(view.GetDataSourceRowIndex(e.RowHandle));
                    // A zero base is skipped, which also keeps the UnitPrice-to-rate division
                    // below from dividing by zero.
                    if (baseAmount != 0m)
                    {
                        _isSyncingAdjustment = true;
                        try
                        {
                            if (e.Column.FieldName == "AdjustmentRate")
                            {
                                // Rate to amount. For example, a base of 1000 with rate 5 gives a
                                // UnitPrice of 50.
                                detail.UnitPrice = baseAmount * detail.Quantity / 100m;
                            }
                            else if (e.Column.FieldName == "UnitPrice")
                            {
                                // Amount to rate. For example, a UnitPrice of 30 on a base of 1000
                                // gives a rate (Quantity) of 3.
                                detail.Quantity = detail.UnitPrice / baseAmount * 100m;
                            }
                        }
                        finally
                        {
                            _isSyncingAdjustment = false;
                        }
                    }
                }
            }

            // Refreshing the row updates the unbound Amount, AmountWithVat and AdjustmentRate
            // cells after any value that feeds them changes.
            if (e.Column.FieldName == "Quantity" || e.Column.FieldName == "UnitPrice" || e.Column.FieldName == "VatRate" || e.Column.FieldName == "AdjustmentRate")
            {
                view.RefreshRow(e.RowHandle);
            }

            CalculateTotals();
        }

        private void RepoItemType_CloseUp(object sender, DevExpress.XtraEditors.Controls.CloseUpEventArgs e)
        {
            try
            {
                var view = gridControlDetails.MainView as GridView;
                if (view == null) return;
                if (view.FocusedColumn == null || view.FocusedColumn.FieldName != "ItemType") return;
                int newType;
                // A value that cannot be converted makes the close-up do nothing. Any other
                // failure is ignored by the outer catch.
                try { newType = Convert.ToInt32(e.Value); } catch { return; }
                // On the new-item row the chosen type is also kept in _pendingNewRowItemType,
                // since that row is not yet in the list.
                if (view.FocusedRowHandle == GridControl.NewItemRowHandle) _pendingNewRowItemType = newType;
                // Writing the value when the dropdown closes, not when the editor closes, lets the
                // type rules in GridView_CellValueChanged run at once.
                view.SetRowCellValue(view.FocusedRowHandle, "ItemType", newType);
                view.RefreshRow(view.FocusedRowHandle);
            }
            catch { }
        }

        private void CalculateTotals()
        {
            decimal goodsTotal = 0;
            decimal vatTotal = 0;
            decimal expenseTotal = 0;
            decimal discountTotal = 0;

            // Only anchor lines start a chain. An adjustment line with no anchor above it is never
            // counted.
            for (int i = 0; i < detailsList.Count; i++)
            {
                var detail = detailsList[i];
                if (IsProductOrService(detail.ItemType))
                {
                    var lineAmount = detail.Quantity * detail.UnitPrice;
                    goodsTotal += lineAmount;

                    var lineAdjustedAmount = lineAmount;
                    var j = i + 1;
                    // Each consecutive adjustment applies to the amount left after the previous
                    // ones. For example: 1000; a 10% discount gives 100, leaving 900; a fixed 50
                    // expense gives 950; VAT at 18% is then 171.
                    while (j < detailsList.Count && IsAdjustment(detailsList[j].ItemType))
                    {
                        var adj = detailsList[j];
                        var adjustmentValue = CalculateAdjustmentValue(lineAdjustedAmount, adj);
                        if (adj.ItemType == (int)ItemType.Discount)
                        {
                            discountTotal += adjustmentValue;
                            lineAdjustedAmount -= adjustmentValue;
                        }
                        else
                        {
                            expenseTotal += adjustmentValue;
                            lineAdjustedAmount += adjustmentValue;
                        }
                        j++;
                    }

                    // VAT is taken on the adjusted amount, at the anchor line's rate.
                    vatTotal += lineAdjustedAmount * (detail.VatRate / 100m);
                    // Setting i to j - 1 makes the loop's increment land on the first row after
                    // the chain, so no adjustment is processed twice.
                    i = j - 1;
                }
            }

            decimal expenseFromDialog = 0;
            decimal discountFromDialog = 0;
            foreach (var item in expensesDiscountsList)
            {
                // Dialog entries are grouped by comparing their Type text with the localized
                // labels, so entries with any other text are left out of both sums.
                if (item.Type == LanguageManager.T("Form.Invoice.Expense"))
                    expenseFromDialog += item.Amount;
                else if (item.Type == LanguageManager.T("Form.Invoice.Discount"))
                    discountFromDialog += item.Amount;
            }

            decimal expensesTotal = expenseTotal + expenseFromDialog;
            decimal discountsTotal = discountTotal + discountFromDialog;
            decimal grandTotal = goodsTotal + vatTotal + expensesTotal - discountsTotal;

            totalsList.Clear();
            totalsList.Add(new TotalItem { Label = LanguageManager.T("Form.Invoice.SubTotal"), Amount = goodsTotal });
            totalsList.Add(new TotalItem { Label = LanguageManager.T("Form.Invoice.VatTotal"), Amount = vatTotal });

            // The expense and discount rows appear only when their totals are positive. Discounts
            // are shown negated, while the grand total subtracts the positive sum.
            if (expensesTotal > 0)
                totalsList.Add(new TotalItem { Label = LanguageManager.T("Form.Invoice.ExpensesTotal"), Amount = expensesTotal });

            if (discountsTotal > 0)
                totalsList.Add(new TotalItem { Label = LanguageManager.T("Form.Invoice.DiscountsTotal"), Amount = -discountsTotal });

            totalsList.Add(new TotalItem { Label = LanguageManager.T("Form.Invoice.GrandTotal"), Amount = grandTotal });

            gridControlTotals.RefreshDataSource();
        }

        private decimal GetSignedLineAmount(int rowIndex)
        {
            // An out-of-range index returns 0 instead of throwing, so unbound reads for rows
            // outside detailsList are harmless.
            if (rowIndex < 0 || rowIndex >= detailsList.Count)
                return 0m;

            var detail = detailsList[rowIndex];
            if (IsProductOrService(detail.ItemType))
                return detail.Quantity * detail.UnitPrice;

            if (!IsAdjustment(detail.ItemType))
                return 0m;

            // The loop walks up to the nearest anchor. An adjustment line with no anchor above it
            // gets 0.
            var anchorIndex = rowIndex;
            while (anchorIndex >= 0 && !IsProductOrService(detailsList[anchorIndex].ItemType))
                anchorIndex--;

            if (anchorIndex < 0)
                return 0m;

            var runningAmount = detailsList[anchorIndex].Quantity * detailsList[anchorIndex].UnitPrice;
            // The chain is replayed up to the requested row, because a rate applies to the amount
            // left by the earlier adjustments. For example: anchor 1000, a 10% discount returns
            // -100, then a 5% expense on 900 returns 45.
            for (var idx = anchorIndex + 1; idx <= rowIndex; idx++)
            {
                var item = detailsList[idx];
                // A row that is neither anchor nor adjustment ends the chain, and the result is 0.
                if (!IsAdjustment(item.ItemType))
                    break;

                var adjustmentValue = CalculateAdjustmentValue(runningAmount, item);
                if (item.ItemType == (int)ItemType.Discount)
                {
                    runningAmount -= adjustmentValue;
                    if (idx == rowIndex)
                        return -adjustmentValue;
                }
                else
                {
                    runningAmount += adjustmentValue;
                    if (idx == rowIndex)
                        return adjustmentValue;
                }
            }

            return 0m;
        }

        private decimal CalculateAdjustmentValue(decimal baseAmount, InvoiceDetail detail)
        {
            // Negative inputs are clamped to 0. A positive rate takes precedence over the fixed
            // amount, so rate 0 with UnitPrice 50 yields 50.
            var rate = detail.Quantity < 0 ? 0m : detail.Quantity;
            var given = detail.UnitPrice < 0 ? 0m : detail.UnitPrice;
            if (rate > 0m)
                return baseAmount * rate / 100m;
            return given;
        }

        /// <summary>
        /// Gives the running amount that the adjustment at rowIndex applies to, using the same
        /// chain walk as GetSignedLineAmount but stopping before the row itself. It returns 0 for
        /// non-adjustment rows and for rows with no anchor, and GridView_CellValueChanged treats 0
        /// as "skip syncing".
        /// </summary>
        private decimal GetAdjustmentBaseAmount(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= detailsList.Count)
                return 0m;

            if (!IsAdjustment(detailsList[rowIndex].ItemType))
                return 0m;

            var anchorIndex = rowIndex;
            while (anchorIndex >= 0 && !IsProductOrService(detailsList[anchorIndex].ItemType))
                anchorIndex--;

            if (anchorIndex < 0)
                return 0m;

            var runningAmount = detailsList[anchorIndex].Quantity * detailsList[anchorIndex].UnitPrice;
            // The loop bound is strict (idx < rowIndex), so the row's own adjustment is not
            // included in its base.
            for (var idx = anchorIndex + 1; idx < rowIndex; idx++)
            {
                var item = detailsList[idx];
                if (!IsAdjustment(item.ItemType))
                    break;

                var adjustmentValue = CalculateAdjustmentValue(runningAmount, item);
                if (item.ItemType == (int)ItemType.Discount)
                    runningAmount -= adjustmentValue;
                else
                    runningAmount += adjustmentValue;
            }

            return runningAmount;
        }

        private bool IsProductOrService(int itemType)
        {
            // Service counts as an anchor line just like ProductOrService.
            return itemType == (int)ItemType.ProductOrService || itemType == (int)ItemType.Service;
        }

        private bool IsAdjustment(int itemType)
        {
            return itemType == (int)ItemType.Expense || itemType == (int)ItemType.Discount;
        }

        /// <summary>
        /// Maps any value outside the four known types to ProductOrService, so every later check
        /// sees a known type.
        /// </summary>
        private int NormalizeItemType(int itemType)
        {
            if (itemType == (int)ItemType.ProductOrService ||
                itemType == (int)ItemType.Service ||
                itemType == (int)ItemType.Expense ||
                itemType == (int)ItemType.Discount)
            {
                return itemType;
            }

            return (int)ItemType.ProductOrService;
        }

        /// <summary>
        /// An anchor line is kept only if it references a product or service. An adjustment line is
        /// kept only if it has a non-zero rate or amount. Any other type returns false.
        /// </summary>
        private bool CanPersistDetail(InvoiceDetail detail)
        {
            if (detail == null) return false;

            if (IsProductOrService(detail.ItemType))
                return detail.ProductId.HasValue || detail.ServiceId.HasValue;

            return IsAdjustment(detail.ItemType) && (detail.Quantity != 0m || detail.UnitPrice != 0m);
        }

        private decimal ToDecimal(object value)
        {
            if (value == null || value == DBNull.Value) return 0m;
            // The value is parsed from its string form with the current culture. Unparsable text
            // becomes 0 instead of an error.
            if (decimal.TryParse(value.ToString(), out decimal result)) return result;
            return 0m;
        }

        /// <summary>
        /// Numbers start at 1 in list order. Because adjustments attach to the line above them by
        /// position, this order also defines the chains.
        /// </summary>
        private void ReorderLineNumbers()
        {
            for (int i = 0; i < detailsList.Count; i++)
                detailsList[i].LineNr = i + 1;
        }

        protected override void ApplyLocalization()
        {
            // The base localization runs first, so the form-specific texts set below take
            // precedence.
            base.ApplyLocalization();
            this.Text = LanguageManager.T("Form.Invoice.ProcessTitle");

            layoutControlItem1.Text = LanguageManager.T("Form.Invoice.SlipNo");
            layoutControlItemDocumentNumber.Text = LanguageManager.T("Form.Document.DocumentNo");
            layoutControlItem2.Text = LanguageManager.T("Form.Invoice.InvoiceDate");
            layoutControlItem3.Text = LanguageManager.T("Form.Invoice.InvoiceType");
            layoutControlItem4.Text = LanguageManager.T("Form.Invoice.FirmCode");
            layoutControlItem5.Text = LanguageManager.T("Form.Invoice.FirmName");
            layoutControlItem6.Text = LanguageManager.T("Common.Currency");
            layoutControlItemPaymentMethod.Text = LanguageManager.T("Form.Invoice.PaymentMethod");
            layoutControlItemPaymentDueDays.Text = LanguageManager.T("Form.Invoice.PaymentDueDays");
            layoutControlItem7.Text = LanguageManager.T("Common.Description");
            _layoutWarehouseItem.Text = LanguageManager.T("Form.Invoice.WarehouseLabel");
            layoutControlItemRepresentative.Text = LanguageManager.T("Form.Representative.Representative");
            layoutControlItem19.Text = LanguageManager.T("Form.Invoice.SubTotal");
            layoutControlItem20.Text = LanguageManager.T("Form.Invoice.VatTotal");
            layoutControlItem21.Text = LanguageManager.T("Form.Invoice.GrandTotal");

            btnRemoveDetail.Text = LanguageManager.T("Common.Delete");
        }
    }
}
