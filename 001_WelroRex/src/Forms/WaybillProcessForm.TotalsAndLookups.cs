/*
 * Keeps the waybill detail grid and its totals consistent. Lines form chains of a product or
 * service row (types 1 and 2) followed by adjustment rows (types 3 and 4). Each adjustment acts on
 * a running base that starts at the anchor row's quantity times price. Type 3 subtracts from that
 * base and type 4 adds to it. The same chain walk drives totals, the rate/amount sync in cell
 * edits, and single-line amounts. The form setup also fills combo boxes, pairs the firm code and
 * name lookups, builds the warehouse selector and draws the next waybill number.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using WelroRex.Controls.Lookup;
using WelroRex.Core.Entities;
using WelroRex.Core.Numbering;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;

namespace WelroRex.Forms
{
    public partial class WaybillProcessForm : BaseProcessForm
    {
        private void GridView_CellValueChanged(object sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
        {
            GridView view = sender as GridView;
            if (view == null) return;

            // A type change rebuilds the row. The type is clamped to a known value, orphan
            // adjustments are refused, and product, service, unit and source-order links are
            // cleared so no reference from the old type survives.
            if (e.Column.FieldName == "ItemType")
            {
                WaybillDetail detail = view.GetRow(e.RowHandle) as WaybillDetail;
                if (detail != null)
                {
                    detail.ItemType = NormalizeItemType(detail.ItemType);

                    // An adjustment needs a product or service row above it to act on. A negative
                    // anchor handle means there is none, so the row falls back to type 1 after the
                    // warning.
                    if (IsAdjustment(detail.ItemType) && FindAnchorRowHandle(view, e.RowHandle) < 0)
                    {
                        BravatixMessageBox.ShowWarning(LanguageManager.T("Common.AdjustmentNeedsAnchor"), null);
                        detail.ItemType = 1;
                    }

                    detail.ProductId = null;
                    detail.ServiceId = null;
                    detail.Unit = 0;
                    detail.SourceOrderDetailId = null;

                    // Adjustments carry no VAT of their own, because VAT is charged on the
                    // anchor's adjusted base in CalculateTotals. New product or service rows get a
                    // quantity of 1 and the default VAT rate when those are still zero.
                    if (IsAdjustment(detail.ItemType))
                    {
                        detail.VatRate = 0m;
                    }
                    else
                    {
                        if (detail.Quantity == 0) detail.Quantity = 1;
                        if (detail.VatRate == 0) detail.VatRate = ParameterHelper.GetDefaultVatRate();
                    }

                    view.RefreshRow(e.RowHandle);
                }
            }

            // The flag is set while this block writes the paired value, so any nested call into
            // this handler skips the sync instead of looping between rate and price.
            if (!_isSyncingAdjustment)
            {
                if (e.Column.FieldName == "AdjustmentRate" || e.Column.FieldName == "UnitPrice")
                {
                    WaybillDetail detail = view.GetRow(e.RowHandle) as WaybillDetail;
                    if (detail != null && IsAdjustment(detail.ItemType))
                    {
                        // The base is the anchor amount after the earlier adjustments in the same
                        // chain. A zero base means no anchor or an out-of-range row, and then
                        // nothing is synced, which also avoids dividing by zero.
                        decimal baseAmount = GetAdjustmentBaseAmount(view.GetDataSourceRowIndex(e.RowHandle));
                        if (baseAmount != 0m)
                        {
                            _isSyncingAdjustment = true;
                            try
                            {
                                if (e.Column.FieldName == "AdjustmentRate")
                                {
                                    // The percentage is read from Quantity and turned into a
                                    // price. With a base of 200 and Quantity 10, UnitPrice becomes
                                    // 20.
                                    detail.UnitPrice = (baseAmount * detail.Quantity) / 100m;
                                }
                                else if (e.Column.FieldName == "UnitPrice")
                                {
                                    // This is the reverse conversion. A price of 20 on a base of
                                    // 200 gives Quantity 10, stored as a percentage.
                                    detail.Quantity = (detail.UnitPrice / baseAmount) * 100m;
                                }
                            }
                            finally
                            {
                                _isSyncingAdjustment = false;
                            }
                        }
                    }
                }
            }

            if (e.Column.FieldName == "Quantity" || e.Column.FieldName == "UnitPrice" ||
                e.Column.FieldName == "VatRate" || e.Column.FieldName == "AdjustmentRate")
            {
                view.RefreshRow(e.RowHandle);
            }

            // Totals are recomputed after every edit, whatever column changed.
            CalculateTotals();
        }

        /// <summary>
        /// Chooses the editor for each cell. Fields that make no sense for a row's type get the
        /// read-only editor: unit, quantity, VAT, product code and product name on adjustments, and
        /// the rate on product or service rows.
        /// </summary>
        private void GridView_CustomRowCellEdit(object sender, CustomRowCellEditEventArgs e)
        {
            if (e.Column.FieldName == "Unit")
            {
                WaybillDetail detail = (sender as GridView)?.GetRow(e.RowHandle) as WaybillDetail;
                if (detail != null && IsAdjustment(detail.ItemType))
                {
                    e.RepositoryItem = _repoReadOnlyText;
                }
                else if (detail != null)
                {
                    // Units are loaded into the cache once per product, the first time a cell
                    // needs them. A fresh lookup editor is then built over the cached key/value
                    // list on each call. If the product has no units, the column's default editor
                    // stays.
                    if (detail.ProductId.HasValue)
                    {
                        int productId = detail.ProductId.Value;
                        if (!_productUnitsCache.ContainsKey(productId)) LoadProductUnits(productId);
                        if (_productUnitsCache.ContainsKey(productId) && _productUnitsCache[productId].Count > 0)
                        {
                            RepositoryItemLookUpEdit repoUnit = new RepositoryItemLookUpEdit
                            {
                                ValueMember = "Key",
                                DisplayMember = "Value",
                                DataSource = _productUnitsCache[productId],
                                NullText = "",
                                ShowHeader = false,
                                ShowFooter = false
                            };
                            e.RepositoryItem = repoUnit;
                        }
                    }
                }
            }

            if (e.Column.FieldName == "Quantity" || e.Column.FieldName == "VatRate")
            {
                WaybillDetail detail = (sender as GridView)?.GetRow(e.RowHandle) as WaybillDetail;
                if (detail != null && IsAdjustment(detail.ItemType))
                {
                    e.RepositoryItem = _repoReadOnlyText;
                }
            }

            if (e.Column.FieldName == "AdjustmentRate")
            {
                WaybillDetail detail = (sender as GridView)?.GetRow(e.RowHandle) as WaybillDetail;
                if (detail != null && !IsAdjustment(detail.ItemType))
                {
                    e.RepositoryItem = _repoReadOnlyText;
                }
            }

            if (e.Column.FieldName == "ProductCode" || e.Column.FieldName == "ProductName")
            {
                WaybillDetail detail = (sender as GridView)?.GetRow(e.RowHandle) as WaybillDetail;
                if (detail != null && IsAdjustment(detail.ItemType))
                {
                    e.RepositoryItem = _repoReadOnlyText;
                }
            }
        }

        /// <summary>
        /// Walks the list once. Each product or service row consumes the adjustment rows that
        /// follow it. Adjustment rows with no anchor before them are skipped by the type check and
        /// count toward nothing.
        /// </summary>
        private void CalculateTotals()
        {
            decimal subTotal = 0m;
            decimal vatTotal = 0m;
            decimal surchargeTotal = 0m;
            decimal discountTotal = 0m;

            for (int i = 0; i < detailsList.Count; i++)
            {
                WaybillDetail detail = detailsList[i];
                if (!IsProductOrService(detail.ItemType)) continue;

                decimal currentRowAmount = detail.Quantity * detail.UnitPrice;
                subTotal += currentRowAmount;
                // Later adjustments compound on the already-adjusted base. Example: 2 × 50 gives
                // 100. A discount with Quantity 10 takes off 10, leaving 90. A surcharge with
                // price 5 and Quantity 0 adds 5, giving 95.
                decimal adjustmentBase = currentRowAmount;

                int j = i + 1;
                while (j < detailsList.Count && IsAdjustment(detailsList[j].ItemType))
                {
                    WaybillDetail adjDetail = detailsList[j];
                    decimal adjVal = CalculateAdjustmentValue(adjustmentBase, adjDetail);

                    if (adjDetail.ItemType == 3)
                    {
                        discountTotal += adjVal;
                        adjustmentBase -= adjVal;
                    }
                    else
                    {
                        surchargeTotal += adjVal;
                        adjustmentBase += adjVal;
                    }
                    j++;
                }

                // VAT uses the anchor's rate on the fully adjusted base. Continuing the example at
                // 20%, that is 19, so the grand total is 100 + 19 + 5 − 10 = 114.
                vatTotal += (adjustmentBase * (detail.VatRate / 100m));
                // Setting i to j − 1 makes the loop's increment land on the first row after the
                // chain, so adjustment rows are not visited twice.
                i = j - 1;
            }

            decimal expTotal = 0m;
            decimal discTotal = 0m;
            // Expense and discount entries are told apart by comparing their Type text with the
            // localized labels. An entry whose text matches neither label is ignored.
            foreach (var item in expensesDiscountsList)
            {
                if (item.Type == LanguageManager.T("Common.Expense")) expTotal += item.Amount;
                else if (item.Type == LanguageManager.T("Common.Discount")) discTotal += item.Amount;
            }

            decimal finalSurcharge = surchargeTotal + expTotal;
            decimal finalDiscount = discountTotal + discTotal;
            decimal grandTotal = subTotal + vatTotal + finalSurcharge - finalDiscount;

            totalsList.Clear();
            totalsList.Add(new TotalItem { Label = LanguageManager.T("Common.SubTotal"), Amount = subTotal });
            totalsList.Add(new TotalItem { Label = LanguageManager.T("Common.VatTotal"), Amount = vatTotal });
            
            // The surcharge and discount rows appear only when positive. Discounts are shown as a
            // negative amount, while the grand total subtracts them directly.
            if (finalSurcharge > 0)
                totalsList.Add(new TotalItem { Label = LanguageManager.T("Common.ExpensesTotal"), Amount = finalSurcharge });
            
            if (finalDiscount > 0)
                totalsList.Add(new TotalItem { Label = LanguageManager.T("Common.DiscountsTotal"), Amount = -finalDiscount });
            
            totalsList.Add(new TotalItem { Label = LanguageManager.T("Common.GrandTotal"), Amount = grandTotal });

            gridControlTotals.RefreshDataSource();
        }

        private bool IsProductOrService(int itemType) => itemType == 1 || itemType == 2;

        private bool IsAdjustment(int itemType) => itemType == 3 || itemType == 4;

        /// <summary>
        /// Any value outside 1–4, such as 0 or 5, becomes 1, a product row.
        /// </summary>
        private int NormalizeItemType(int itemType)
        {
            return (itemType >= 1 && itemType <= 4)
                ? itemType
                : 1;
        }

        /// <summary>
        /// A product or service row is kept only with a product or service id and a positive
        /// quantity. An adjustment is kept when either its percentage or its fixed amount is
        /// nonzero. Null rows and any other type are rejected.
        /// </summary>
        private bool CanPersistDetail(WaybillDetail detail)
        {
            if (detail == null)
            {
                return false;
            }

            return IsProductOrService(detail.ItemType)
                ? ((detail.ProductId.HasValue || detail.ServiceId.HasValue) && detail.Quantity > 0m)
                : (IsAdjustment(detail.ItemType) && (detail.Quantity != 0m || detail.UnitPrice != 0m));
        }

        /// <summary>
        /// Renumbers lines from 1 in list order, so it must run after rows are inserted, removed or
        /// moved.
        /// </summary>
        private void ReorderLineNumbers()
        {
            for (int i = 0; i < detailsList.Count; i++)
            {
                detailsList[i].LineNr = i + 1;
            }
        }

        /// <summary>
        /// Negative inputs are clamped to zero. A positive quantity is a percentage of the base;
        /// otherwise the unit price is a fixed amount. For example, base 200 with quantity 5 gives
        /// 10, and quantity 0 with price 7 gives 7. The result is never negative, so callers apply
        /// the sign by type.
        /// </summary>
        private decimal CalculateAdjustmentValue(decimal baseAmount, WaybillDetail detail)
        {
            decimal quantity = detail.Quantity < 0 ? 0 : detail.Quantity;
            decimal unitPrice = detail.UnitPrice < 0 ? 0 : detail.UnitPrice;

            if (quantity > 0) return (baseAmount * quantity) / 100m;
            return unitPrice;
        }

        /// <summary>
        /// Returns the base an adjustment row applies to. That is the anchor amount adjusted by the
        /// chain's earlier adjustments, with the row itself excluded. For example, an anchor of 100
        /// followed by a 10% discount gives 90 for the next adjustment. The result is 0 for an
        /// out-of-range index, a non-adjustment row or a missing anchor.
        /// </summary>
        private decimal GetAdjustmentBaseAmount(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= detailsList.Count) return 0m;
            if (!IsAdjustment(detailsList[rowIndex].ItemType)) return 0m;

            int anchorIndex = rowIndex;
            // The search starts at the row itself. Since that row is an adjustment, it steps
            // upward past it and past any sibling adjustments to the nearest product or service
            // row.
            while (anchorIndex >= 0 && !IsProductOrService(detailsList[anchorIndex].ItemType))
            {
                anchorIndex--;
            }

            if (anchorIndex < 0) return 0m;

            decimal aggregatedBase = detailsList[anchorIndex].Quantity * detailsList[anchorIndex].UnitPrice;

            for (int j = anchorIndex + 1; j < rowIndex; j++)
            {
                WaybillDetail prevAdj = detailsList[j];
                if (!IsAdjustment(prevAdj.ItemType)) break;

                decimal prevVal = CalculateAdjustmentValue(aggregatedBase, prevAdj);
                if (prevAdj.ItemType == 3) aggregatedBase -= prevVal;
                else aggregatedBase += prevVal;
            }

            return aggregatedBase;
        }

        /// <summary>
        /// Null, DBNull and text that fails decimal.TryParse under the current culture all give 0
        /// instead of throwing.
        /// </summary>
        private decimal ToDecimal(object value)
        {
            if (value == null || value == DBNull.Value) return 0m;
            decimal result;
            return decimal.TryParse(value.ToString(), out result) ? result : 0m;
        }

        /// <summary>
        /// Product and service rows return quantity times price. An adjustment replays its chain,
        /// including itself, and returns its own value, negated for type 3. An orphan adjustment or
        /// any other type gives 0.
        /// </summary>
        private decimal GetSignedLineAmount(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= detailsList.Count) return 0m;

            WaybillDetail detail = detailsList[rowIndex];

            decimal amount = 0m;
            if (IsProductOrService(detail.ItemType))
            {
                amount = detail.Quantity * detail.UnitPrice;
                return amount;
            }
            else if (IsAdjustment(detail.ItemType))
            {
                int anchorIndex = rowIndex;
                while (anchorIndex >= 0 && !IsProductOrService(detailsList[anchorIndex].ItemType))
                {
                    anchorIndex--;
                }

                if (anchorIndex >= 0)
                {
                    decimal aggregatedBase = detailsList[anchorIndex].Quantity * detailsList[anchorIndex].UnitPrice;
                    // Unlike GetAdjustmentBaseAmount, this loop runs through rowIndex itself, so
                    // the target row's value is computed on the base left by its predecessors.
                    for (int j = anchorIndex + 1; j <= rowIndex; j++)
                    {
                        WaybillDetail currentAdj = detailsList[j];
                        if (!IsAdjustment(currentAdj.ItemType)) break;

                        decimal adjVal = CalculateAdjustmentValue(aggregatedBase, currentAdj);
                        if (currentAdj.ItemType == 3)
                        {
                            aggregatedBase -= adjVal;
                            if (j == rowIndex) return -adjVal;
                        }
                        else
                        {
                            aggregatedBase += adjVal;
                            if (j == rowIndex) return adjVal;
                        }
                    }
                }
            }

            return 0m;
        }

        private void LoadComboBoxes()
        {
            cmbDocumentType.Properties.Items.Clear();
            // The enum values are kept in the same order as the combo items, so a selected index
            // can be mapped back to its DocumentType.
            _documentTypeValues = (DocumentType[])Enum.GetValues(typeof(DocumentType));
            foreach (var type in _documentTypeValues)
                cmbDocumentType.Properties.Items.Add(LanguageManager.GetEnumText(type));

            cmbStatus.Properties.Items.Clear();
            foreach (WaybillStatus status in Enum.GetValues(typeof(WaybillStatus)))
            {
                // A status shows its Description attribute when it has one, and its enum name
                // otherwise.
                var field = status.GetType().GetField(status.ToString());
                var attr = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
                cmbStatus.Properties.Items.Add(attr?.Description ?? status.ToString());
            }

            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Only active, non-deleted definitions with Type 3 are listed, ordered by name.
                // Each item keeps its id so the selection can be matched and saved by id.
                var currencies = db.fixedDefinitions
                    .Where(fd => fd.Type == 3 && fd.IsActive && !fd.IsDeleted)
                    .OrderBy(fd => fd.Name)
                    .ToList();

                cmbCurrency.Properties.Items.Clear();
                foreach (var c in currencies)
                    cmbCurrency.Properties.Items.Add(new CurrencyItem { Id = c.Id, Name = c.Name, IsDefault = c.IsDefault });

                // The first definition flagged as default is preselected. With no default, the
                // current selection is left as it is.
                var defaultCurrency = currencies.FirstOrDefault(c => c.IsDefault);
                if (defaultCurrency != null)
                {
                    for (int i = 0; i < cmbCurrency.Properties.Items.Count; i++)
                    {
                        var item = cmbCurrency.Properties.Items[i] as CurrencyItem;
                        if (item != null && item.Id == defaultCurrency.Id) { cmbCurrency.SelectedIndex = i; break; }
                    }
                }
            }
        }

        /// <summary>
        /// Two lookups search the same firms, one by code and one by name, and are kept on the same
        /// firm. Setup errors are reported, and the sync handlers are still attached afterwards.
        /// </summary>
        private void InitializeFirmLookup()
        {
            try
            {
                lookUpFirmCode.DataSource = new FirmLookupDataSource(MainForm.ConnectionString, FirmSearchMode.Code, MainForm.ActiveCompanyId);
                lookUpFirmCode.DisplayMode = LookupDisplayMode.Code;

                lookUpFirmName.DataSource = new FirmLookupDataSource(MainForm.ConnectionString, FirmSearchMode.Name, MainForm.ActiveCompanyId);
                lookUpFirmName.DisplayMode = LookupDisplayMode.Name;
            }
            catch (Exception ex)
            {
                AppErrorHandler.Handle(ex, LanguageManager.T("Common.LookupInitError"));
            }

            lookUpFirmCode.SelectedValueChanged += (s, e) =>
            {
                // _isProcessing stops the mirrored assignment from bouncing back into the other
                // lookup's handler. Only a code-side change reloads the primary representative.
                // The null-conditional call skips that reload if the representative helper is not
                // built yet.
                if (!_isProcessing && lookUpFirmCode.SelectedId != lookUpFirmName.SelectedId)
                {
                    _isProcessing = true; lookUpFirmName.SelectedId = lookUpFirmCode.SelectedId; _isProcessing = false;
                }
                _repHelper?.LoadPrimaryRepresentativeForFirm(lookUpFirmCode.SelectedId);
            };
            lookUpFirmName.SelectedValueChanged += (s, e) =>
            {
                if (!_isProcessing && lookUpFirmName.SelectedId != lookUpFirmCode.SelectedId)
                {
                    _isProcessing = true; lookUpFirmCode.SelectedId = lookUpFirmName.SelectedId; _isProcessing = false;
                }
            };
        }

        /// <summary>
        /// The helper is stored so the firm code handler can reload the representative when the
        /// firm changes.
        /// </summary>
        private void InitializeRepresentativeLookup()
        {
            _repHelper = new RepresentativeLookupHelper(MainForm.ConnectionString);
            _repHelper.Initialize(lookUpRepresentative);
        }

        /// <summary>
        /// Nothing is built without the top panel or an active company. Warehouses are read for
        /// that company, active and not deleted, and are shown as "Code - Name", or just the name
        /// when the code is blank.
        /// </summary>
        private void InitializeWarehouseSelectorControl()
        {
            if (panelTop == null || !MainForm.ActiveCompanyId.HasValue)
                return;

            int companyId = MainForm.ActiveCompanyId.Value;

            List<WarehouseSelectionItem> warehouses;
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                warehouses = db.warehouses
                    .Where(w => !w.IsDeleted && w.IsActive && w.CompanyId == companyId)
                    .OrderBy(w => w.Name)
                    .Select(w => new { w.ID, w.Code, w.Name })
                    .ToList()
                    .Select(w => new WarehouseSelectionItem
                    {
                        ID = w.ID,
                        DisplayText = string.IsNullOrWhiteSpace(w.Code) ? w.Name : w.Code + " - " + w.Name
                    })
                    .ToList();
            }

            var scope = MainForm.ActiveDataScope;
            // The list is narrowed to the allowed ids only when the scope is limited and actually
            // lists ids. An empty allowed list leaves every warehouse in place.
            if (scope != null && !scope.HasFullAccess && scope.AllowedWarehouseIds.Count > 0)
            {
                warehouses = warehouses
                    .Where(w => scope.AllowedWarehouseIds.Contains(w.ID))
                    .ToList();
            }

            // The label and editor are created only on the first call, so later calls just rebind
            // the data.
            if (_lblWarehouse == null)
            {
                _lblWarehouse = new LabelControl
                {
                    Name = "lblWarehouse",
                    Text = LanguageManager.T("Common.Warehouse") + ":",
                    Location = new Point(850, 20)
                };

                panelTop.Controls.Add(_lblWarehouse);
                _lblWarehouse.BringToFront();
            }

            if (_lookUpWarehouse == null)
            {
                _lookUpWarehouse = new LookUpEdit
                {
                    Name = "lookUpWarehouse",
                    Location = new Point(890, 17),
                    Size = new Size(100, 20)
                };
                _lookUpWarehouse.Properties.NullText = LanguageManager.T("Common.SelectWarehouse");
                _lookUpWarehouse.Properties.ShowHeader = false;
                _lookUpWarehouse.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;

                panelTop.Controls.Add(_lookUpWarehouse);
                _lookUpWarehouse.BringToFront();
            }
            _lookUpWarehouse.EditValueChanged += (s, e) =>
            {
                object editValue = _lookUpWarehouse.EditValue;
                // A non-int edit value, such as a cleared editor, resets the stored selection to
                // null.
                _selectedWarehouseId = editValue is int
                    ? (int)editValue
                    : (int?)null;
            };

            _lookUpWarehouse.Properties.DataSource = warehouses;
            _lookUpWarehouse.Properties.DisplayMember = "DisplayText";
            _lookUpWarehouse.Properties.ValueMember = "ID";
            // With no warehouses the editor is disabled. Otherwise the first one becomes the
            // selection if none is set yet. That value reaches the editor only through
            // ApplySelectedWarehouseToUi.
            _lookUpWarehouse.Enabled = warehouses.Count > 0;

            if (!_selectedWarehouseId.HasValue && warehouses.Count > 0)
            {
                _selectedWarehouseId = warehouses[0].ID;
            }
        }

        private void ApplySelectedWarehouseToUi()
        {
            if (_lookUpWarehouse == null)
            {
                return;
            }

            if (_selectedWarehouseId.HasValue)
            {
                _lookUpWarehouse.EditValue = _selectedWarehouseId.Value;
            }
        }

        /// <summary>
        /// Asks the SQL Server numberator for the next number for this company, with a yearly reset
        /// keyed on the waybill date, falling back to the current time when no date is set. Without
        /// an active company the number box is left untouched. On any failure it is cleared and the
        /// error is reported.
        /// </summary>
        private void GenerateWaybillNumber()
        {
            try
            {
                if (!MainForm.ActiveCompanyId.HasValue)
                {
                    return;
                }

                const string documentKey = "WAYBILL";
                DateTime documentDate = dateWaybillDate.EditValue as DateTime? != null
                    ? (DateTime)dateWaybillDate.EditValue
                    : DateTime.Now;

                var numberator = new SqlServerDocumentNumberator();
                DocumentNumberResult result = numberator.GetNext(MainForm.ConnectionString,
                    new DocumentNumberRequest
                    {
                        DocumentKey = documentKey,
                        CompanyId = MainForm.ActiveCompanyId,
                        ScopeKey = "GLOBAL",
                        DocumentDate = documentDate,
                        ResetPolicy = DocumentNumberResetPolicy.Yearly,
                        DefaultTemplate = "IRS-{YYYY}-{SEQ:6}",
                        StartNumber = 1,
                        Step = 1
                    });

                txtWaybillNumber.Text = result.Number;
            }
            catch (Exception ex)
            {
                txtWaybillNumber.Text = string.Empty;
                AppErrorHandler.Handle(ex, ex.Message);
            }
        }
    }
}
