/*
 * Fills the waybill form either from an order or from a saved waybill, and provides two helpers: a
 * per-product unit cache and a warehouse picker. LoadFromOrderAsync reads the order and its lines
 * through its own SuiteDbContext and maps each still-open line to a WaybillDetail.
 * LoadWaybillAsync gets the same data from _waybillService. Both paths replace detailsList and
 * rebind the grid, refill expensesDiscountsList, and load display caches while a context is still
 * open. Both finish with CalculateTotals. Exceptions from either load go to AppErrorHandler
 * instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Core.Interfaces;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Security;
using WelroRex.Services;

namespace WelroRex.Forms
{
    public partial class WaybillProcessForm : BaseProcessForm
    {
        /// <summary>
        /// Builds a new, unsaved waybill from order orderId. Field values come from the order,
        /// while the dates default to now. If the order does not exist, the user sees an error and
        /// the form closes.
        /// </summary>
        async Task LoadFromOrderAsync(int orderId)
        {
            try
            {
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // FirstOrDefaultAsync yields null when no order has this ID, which leads to
                    // the branch below.
                    var order = await context.orders.Where(o => o.ID == orderId).FirstOrDefaultAsync();
                    if (order == null)
                    {
                        XtraMessageBox.Show(
                            LanguageManager.T("Form.Waybill.SourceOrderNotFound"),
                            LanguageManager.T("MsgTitle.Error"),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                        // Returning right after Close keeps the rest of the method from filling
                        // fields for an order that was not found.
                        this.Close();
                        return;
                    }

                    // Links the new waybill to its order; LoadWaybillAsync restores the same field
                    // from the saved waybill.
                    _sourceOrderId = orderId;

                    // Set defaults for editable fields
                    dateWaybillDate.EditValue = DateTime.Now;
                    dateShipmentDate.EditValue = DateTime.Now;
                    // Array.IndexOf gives -1 when the order's DocumentType is not in
                    // _documentTypeValues, which leaves the combo with no selection.
                    cmbDocumentType.SelectedIndex = Array.IndexOf(_documentTypeValues, order.DocumentType);
                    // New waybills start at the first status entry, whereas LoadWaybillAsync casts
                    // the stored Status to an index, so the combo's item order must follow the
                    // status values.
                    cmbStatus.SelectedIndex = 0;
                    txtDocumentNumber.Text = order.DocumentNumber;
                    txtDescription.Text = LanguageManager.T("Entity.Order.OrderNumber") + ": " + order.OrderNumber + " - " + order.Description;

                    // FirmId
                    if (order.FirmId.HasValue)
                    {
                        // A firm-less order leaves the firm lookup as it was rather than clearing
                        // it.
                        lookUpFirmCode.SelectedId = order.FirmId;
                    }

                    // Warehouse
                    _selectedWarehouseId = order.WarehouseId;

                    // Currency
                    if (order.Currency.HasValue)
                    {
                        // Linear search by CurrencyItem.Id; if no item matches, the combo keeps
                        // its previous selection.
                        for (int i = 0; i < cmbCurrency.Properties.Items.Count; i++)
                        {
                            var item = cmbCurrency.Properties.Items[i] as CurrencyItem;
                            if (item != null && item.Id == order.Currency.Value)
                            {
                                cmbCurrency.SelectedIndex = i;
                                break;
                            }
                        }
                    }

                    // Load details
                    var orderDetails = (await context.orderDetails
                        .Where(d => d.OrderId == orderId)
                        .OrderBy(d => d.LineNr)
                        .ToListAsync())
                        .Where(od =>
                            IsAdjustment(od.ItemType) || (od.Quantity - od.ShippedQuantity) > 0
                        )
                        .Select(od => new WaybillDetail
                        {
                            LineNr = od.LineNr,
                            ItemType = od.ItemType,
                            ProductId = od.ProductId,
                            ServiceId = od.ServiceId,
                            Quantity = od.Quantity - od.ShippedQuantity,
                            Unit = od.Unit,
                            UnitPrice = od.UnitPrice,
                            VatRate = od.VatRate,
                            Description = od.Description,
                            VariantId = od.VariantId,
                            SourceOrderDetailId = od.ID
                        })
                        .ToList();

                    // The query keeps a line if its remaining quantity, Quantity minus
                    // ShippedQuantity, is positive, and always keeps adjustment lines. For
                    // example, 10 ordered with 4 shipped gives a row of 6, and 10 of 10 shipped
                    // drops the line. The filter runs in memory after ToListAsync because it calls
                    // the C# method IsAdjustment. LineNr is copied unchanged, so dropped lines
                    // leave gaps in the numbering.
                    detailsList = new BindingList<WaybillDetail>(orderDetails);
                    // Binding the BindingList means grid edits change detailsList directly.
                    gridControlDetails.DataSource = detailsList;

                    // Called inside the using block so the helper can still query through this
                    // context before it is disposed.
                    await LoadCachesForWaybillAsync(orderDetails, context);

                    // Load expenses and discounts from the Order as reference
                    var orderExpenses = await context.orderGeneralExpenses
                        .Where(ex => ex.OrderId == orderId)
                        .ToListAsync();
                    var orderDiscounts = await context.orderGeneralDiscounts
                        .Where(d => d.OrderId == orderId)
                        .ToListAsync();

                    // Clearing first keeps a repeated load from duplicating items. Expenses are
                    // added before discounts, so they are listed first.
                    expensesDiscountsList.Clear();
                    foreach (var expense in orderExpenses)
                    {
                        expensesDiscountsList.Add(new ExpenseDiscountItem
                        {
                            Type = LanguageManager.T("Common.Expense"),
                            Description = expense.Description,
                            Amount = expense.ExpenseAmount
                        });
                    }
                    foreach (var discount in orderDiscounts)
                    {
                        expensesDiscountsList.Add(new ExpenseDiscountItem
                        {
                            Type = LanguageManager.T("Common.Discount"),
                            Description = discount.Description,
                            Amount = discount.DiscountAmount
                        });
                    }

                    // Generate waybill number
                    GenerateWaybillNumber();

                    // Runs last so totals reflect the newly bound rows and the expense and
                    // discount list.
                    CalculateTotals();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including database errors, ends here and the form stays open with
                // whatever fields were already set.
                AppErrorHandler.Handle(ex, LanguageManager.T("Form.Waybill.LoadFromOrderError"));
            }
        }

        /// <summary>
        /// Shows the saved waybill WaybillID. The service call is synchronous and only the cache
        /// loads are awaited. If the service returns null, the user sees an error and the form
        /// closes.
        /// </summary>
        async Task LoadWaybillAsync()
        {
            try
            {
                var result = _waybillService.LoadWaybill(WaybillID);
                if (result == null)
                {
                    XtraMessageBox.Show(
                        LanguageManager.T("Form.Waybill.NotFound"),
                        LanguageManager.T("MsgTitle.Error"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    this.Close();
                    return;
                }

                Waybill crrnt = result.Waybill;
                // Keeps the order link so the waybill stays tied to its source order.
                _sourceOrderId = crrnt.SourceOrderId;

                txtWaybillNumber.Text = crrnt.WaybillNumber;
                txtDocumentNumber.Text = crrnt.DocumentNumber;
                dateWaybillDate.EditValue = crrnt.WaybillDate;
                dateShipmentDate.EditValue = crrnt.ShipmentDate;
                cmbDocumentType.SelectedIndex = Array.IndexOf(_documentTypeValues, crrnt.DocumentType);
                // Casting Status directly to an index assumes the status combo lists entries in
                // enum order.
                cmbStatus.SelectedIndex = (int)crrnt.Status;
                txtDescription.Text = crrnt.Description;
                txtShippingAddress.Text = crrnt.ShippingAddress;
                // Stored in a field rather than a control; GetOrAskWarehouseId can take it as the
                // current warehouse.
                _selectedWarehouseId = crrnt.WarehouseId;

                // FirmId
                if (crrnt.FirmId.HasValue)
                {
                    lookUpFirmCode.SelectedId = crrnt.FirmId;
                }

                // Representative
                if (_repHelper != null)
                    _repHelper.SelectedRepresentativeId = crrnt.RepresentativeId;

                // Currency
                if (crrnt.Currency.HasValue)
                {
                    for (int i = 0; i < cmbCurrency.Properties.Items.Count; i++)
                    {
                        var item = cmbCurrency.Properties.Items[i] as CurrencyItem;
                        if (item != null && item.Id == crrnt.Currency.Value)
                        {
                            cmbCurrency.SelectedIndex = i;
                            break;
                        }
                    }
                }

                if (crrnt.ExchangeRate.HasValue)
                {
                    // A rate of zero or less, or a missing spin editor, leaves the editor's
                    // current rate unchanged.
                    if (crrnt.ExchangeRate.Value > 0 && _spnExchangeRate != null)
                    {
                        _spnExchangeRate.EditValue = crrnt.ExchangeRate.Value;
                    }
                }

                // Load details
                var details = result.Details.OrderBy(d => d.LineNr).ToList();
                // Sorted by LineNr here instead of relying on the order the service returns.
                detailsList = new BindingList<WaybillDetail>(details);
                gridControlDetails.DataSource = detailsList;

                // Populate display cache and serial/lot data
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // Both loads share one context. Serial and lot data is read only on this path,
                    // because LoadFromOrderAsync does not call LoadExistingSerialLotDataAsync.
                    await LoadCachesForWaybillAsync(details, context);
                    await LoadExistingSerialLotDataAsync(details, context);
                }

                (gridControlDetails.MainView as GridView)?.RefreshData();

                // Load expenses and discounts from service result
                expensesDiscountsList.Clear();
                // Same mapping as in LoadFromOrderAsync, but the source lists come from the
                // service result, so the amounts are the waybill's own.
                foreach (var expense in result.Expenses)
                {
                    expensesDiscountsList.Add(new ExpenseDiscountItem
                    {
                        Type = LanguageManager.T("Common.Expense"),
                        Description = expense.Description,
                        Amount = expense.ExpenseAmount
                    });
                }
                foreach (var discount in result.Discounts)
                {
                    expensesDiscountsList.Add(new ExpenseDiscountItem
                    {
                        Type = LanguageManager.T("Common.Discount"),
                        Description = discount.Description,
                        Amount = discount.DiscountAmount
                    });
                }

                // Recomputed after the grid refresh so totals match the loaded rows and
                // adjustments.
                CalculateTotals();
            }
            catch (Exception ex)
            {
                AppErrorHandler.Handle(ex, LanguageManager.T("Form.Waybill.LoadError"));
            }
        }

        /// <summary>
        /// Caches the active units of productId as (UnitId, Name) pairs, with the base unit first
        /// and the rest ordered by name. For example, a base unit "Piece" plus "Box" and "Carton"
        /// gives Piece, Box, Carton. The join runs in the database; the KeyValuePair projection
        /// runs after ToList, because LINQ to Entities cannot call that constructor.
        /// </summary>
        private void LoadProductUnits(int productId)
        {
            try
            {
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var units = context.productUnits
                        .Where(x => x.ProductId == productId && x.IsActive)
                        .Join(context.units,
                            pu => pu.UnitId,
                            u => u.ID,
                            (pu, u) => new { pu.UnitId, u.Name, pu.IsBaseUnit })
                        .OrderByDescending(x => x.IsBaseUnit)
                        .ThenBy(x => x.Name)
                        .ToList()
                        .Select(x => new KeyValuePair<int, string>(x.UnitId, x.Name))
                        .ToList();

                    // The indexer overwrites any earlier entry for the product, so calling this
                    // again refreshes its list.
                    _productUnitsCache[productId] = units;
                }
            }
            catch
            {
                // On any error the exception is swallowed and an empty list is stored, so the
                // cache still holds an entry for this product.
                _productUnitsCache[productId] = new List<KeyValuePair<int, string>>();
            }
        }

        /// <summary>
        /// Picks the warehouse for an operation, or returns null. The checks run in this order: no
        /// active company gives null; no usable warehouse shows a warning and gives null; a
        /// still-valid current warehouse is returned without asking; a single warehouse is returned
        /// directly; otherwise a modal dialog asks the user.
        /// </summary>
        private int? GetOrAskWarehouseId(SuiteDbContext context, int? currentWarehouseId)
        {
            var companyId = MainForm.ActiveCompanyId;
            if (!companyId.HasValue)
                return null;

            // Load active warehouses for the current company.
            var rawList = context.warehouses
                .Where(w => !w.IsDeleted && w.IsActive && w.CompanyId == companyId.Value)
                .OrderBy(w => w.Name)
                .Select(w => new { w.ID, w.Code, w.Name })
                .ToList();

            // Code "W1" with Name "Main" displays as "W1 - Main", and a blank code shows only the
            // name. This formatting runs in memory after ToList.
            var warehousesList = rawList.Select(w => new WarehouseSelectionItem { ID = w.ID, DisplayText = string.IsNullOrWhiteSpace(w.Code) ? w.Name : w.Code + " - " + w.Name }).ToList();

            // Restrict to user's allowed warehouses
            var scope = MainForm.ActiveDataScope;
            // The list is filtered only when a scope exists, lacks full access, and lists some
            // warehouses. An empty AllowedWarehouseIds list leaves the list unfiltered.
            if (scope != null && !scope.HasFullAccess && scope.AllowedWarehouseIds.Count > 0)
            {
                warehousesList = warehousesList.Where(w => scope.AllowedWarehouseIds.Contains(w.ID)).ToList();
            }

            if (warehousesList.Count == 0)
            {
                XtraMessageBox.Show(
                    LanguageManager.T("Common.NoWarehouseFound"),
                    LanguageManager.T("Common.WarehouseRequired"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return null;
            }

            // A current warehouse that is deleted, inactive, in another company or outside the
            // scope is not in the list, so the method falls through to auto-pick or the dialog.
            if (currentWarehouseId.HasValue && warehousesList.Any(x => x.ID == currentWarehouseId.Value))
                return currentWarehouseId.Value;

            if (warehousesList.Count == 1)
                return warehousesList[0].ID;

            // The dialog is built in code and disposed by the using block. Its lookup is read
            // after ShowDialog returns but before disposal.
            using (var frm = new XtraForm())
            {
                frm.Text = LanguageManager.T("Common.WarehouseSelect");
                frm.FormBorderStyle = FormBorderStyle.FixedDialog;
                frm.StartPosition = FormStartPosition.CenterParent;
                frm.MinimizeBox = false;
                frm.MaximizeBox = false;
                frm.Width = 430;
                frm.Height = 180;

                var lbl = new Label
                {
                    Left = 20,
                    Top = 20,
                    Width = 360,
                    Text = LanguageManager.T("Common.SelectWarehouseForOperation")
                };

                var lookup = new LookUpEdit
                {
                    Left = 20,
                    Top = 50,
                    Width = 370
                };
                lookup.Properties.DataSource = warehousesList;
                lookup.Properties.DisplayMember = "DisplayText";
                lookup.Properties.ValueMember = "ID";
                lookup.Properties.NullText = LanguageManager.T("Common.SelectWarehouse");
                lookup.Properties.ShowHeader = false;
                lookup.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
                // Preselects the first warehouse by name, so pressing OK without a choice returns
                // it.
                lookup.EditValue = warehousesList.First().ID;

                // Setting DialogResult on the buttons makes a click close the dialog with that
                // result.
                var btnOk = new Button
                {
                    Text = LanguageManager.T("Common.OK"),
                    Left = 225,
                    Top = 95,
                    Width = 80,
                    DialogResult = DialogResult.OK
                };

                var btnCancel = new Button
                {
                    Text = LanguageManager.T("Common.Cancel"),
                    Left = 310,
                    Top = 95,
                    Width = 80,
                    DialogResult = DialogResult.Cancel
                };

                frm.Controls.Add(lbl);
                frm.Controls.Add(lookup);
                frm.Controls.Add(btnOk);
                frm.Controls.Add(btnCancel);

                // These settings map Enter to OK and Escape to Cancel.
                frm.AcceptButton = btnOk;
                frm.CancelButton = btnCancel;

                // Cancel, Escape or closing the window all give null.
                if (frm.ShowDialog(this) != DialogResult.OK)
                    return null;

                // A cleared or non-int EditValue gives null instead of throwing.
                return lookup.EditValue is int selectedId ? selectedId : (int?)null;
            }
        }
    }
}
