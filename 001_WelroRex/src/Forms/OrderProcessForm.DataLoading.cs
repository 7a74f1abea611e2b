/*
 * Populates the order form either from a stored order (through _orderService) or by copying a
 * quote into a new order. Each path fills the header controls, binds the sorted detail lines to
 * the grid, rebuilds the expense/discount list and then recomputes totals. Both paths batch-fill
 * the product/service display caches and per-product unit lists, which are the same dictionaries
 * that LoadProductUnits and the FillDetail methods write when a single line changes.
 * GetOrAskWarehouseId picks a warehouse for the active company, narrows the choice by the user's
 * data scope, and shows a dialog only when more than one option is left. Load errors go to
 * AppErrorHandler instead of propagating, so awaiting callers complete normally.
 */
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Core.Interfaces;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Security;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace WelroRex.Forms
{
    public partial class OrderProcessForm : BaseProcessForm
    {
        /// <summary>
        /// Reads the order for OrderID through the service, copies its header into controls and
        /// fields, binds the details, fills the display caches, and then rebuilds expenses,
        /// discounts and totals in that order.
        /// </summary>
        private async Task LoadOrderAsync()
        {
            try
            {
                var data = _orderService.LoadOrder(OrderID);

                // A null result means no order exists for this id; the form reports it and closes,
                // and the return keeps the code below from dereferencing a null order.
                if (data == null)
                {
                    XtraMessageBox.Show(
                        LanguageManager.T("Form.Order.NotFound"),
                        LanguageManager.T("MsgTitle.Error"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    Close();
                    return;
                }

                var order = data.Order;

                _sourceQuoteId = order.SourceQuoteId;
                txtOrderNumber.Text = order.OrderNumber;
                txtDocumentNumber.Text = order.DocumentNumber;
                dateOrderDate.EditValue = order.OrderDate;
                dateDeliveryDate.EditValue = order.DeliveryDate;
                // Array.IndexOf returns -1 when the stored document type is not in
                // _documentTypeValues, which leaves the combo with no selection.
                cmbDocumentType.SelectedIndex = Array.IndexOf(_documentTypeValues, order.DocumentType);
                // The status combo is selected by the enum's integer value, so its items must
                // follow the enum order starting at zero.
                cmbStatus.SelectedIndex = (int)order.Status;
                txtDescription.Text = order.Description;
                // The warehouse is kept only in this field; no control on this path displays it.
                _selectedWarehouseId = order.WarehouseId;

                // When the order has no firm, the firm lookup keeps whatever it already showed.
                if (order.FirmId.HasValue)
                {
                    lookUpFirmCode.SelectedId = order.FirmId;
                }

                if (_repHelper != null)
                    _repHelper.SelectedRepresentativeId = order.RepresentativeId;

                // Currency items are matched by CurrencyItem.Id, not by position; if no item
                // matches, the current selection is left unchanged.
                if (order.Currency.HasValue)
                {
                    for (int i = 0; i < cmbCurrency.Properties.Items.Count; i++)
                    {
                        if (cmbCurrency.Properties.Items[i] is CurrencyItem ci &&
                            ci.Id == order.Currency.Value)
                        {
                            cmbCurrency.SelectedIndex = i;
                            break;
                        }
                    }
                }

                if (order.ExchangeRate.HasValue)
                {
                    // Only a positive rate is written, and only when the exchange-rate editor
                    // exists; zero or negative stored rates leave the editor as it was.
                    if (order.ExchangeRate.Value > 0 && _spnExchangeRate != null)
                    {
                        _spnExchangeRate.EditValue = order.ExchangeRate.Value;
                    }
                }

                // Sorting by LineNr makes the grid show lines in line order whatever order the
                // service returned them in.
                var details = data.Details.OrderBy(d => d.LineNr).ToList();

                // The grid is bound to a BindingList so additions and removals on detailsList show
                // up in the grid.
                detailsList = new BindingList<OrderDetail>(details);
                gridControlDetails.DataSource = detailsList;

                // A short-lived context is opened just for the cache lookups and disposed once the
                // batch fill has finished.
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    await BatchPopulateDisplayCacheAsync(details, context);
                }

                // The list is cleared first so a reload does not duplicate entries; expenses are
                // added before discounts, and each is tagged by its localized Type text.
                expensesDiscountsList.Clear();

                foreach (var exp in data.Expenses)
                {
                    expensesDiscountsList.Add(new ExpenseDiscountItem
                    {
                        Type = LanguageManager.T("Common.Expense"),
                        Description = exp.Description,
                        Amount = exp.ExpenseAmount
                    });
                }

                foreach (var disc in data.Discounts)
                {
                    expensesDiscountsList.Add(new ExpenseDiscountItem
                    {
                        Type = LanguageManager.T("Common.Discount"),
                        Description = disc.Description,
                        Amount = disc.DiscountAmount
                    });
                }

                // Totals are computed only after both the detail list and the expense/discount
                // list are complete.
                CalculateTotals();
            }
            catch (Exception ex)
            {
                AppErrorHandler.Handle(ex, LanguageManager.T("Form.Order.LoadError"));
            }
        }

        /// <summary>
        /// Builds a new order from a quote: copies header fields, converts each quote line to an
        /// OrderDetail, copies the quote's general expenses and discounts, generates an order
        /// number and computes totals. One context stays open for the whole copy and is shared with
        /// the cache fill.
        /// </summary>
        private async Task LoadFromQuoteAsync(int quoteId)
        {
            try
            {
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // FindAsync looks the quote up by primary key; a missing quote is handled like
                    // a missing order, with an error and closing the form.
                    var quote = await context.quotes.FindAsync(quoteId);

                    if (quote == null)
                    {
                        XtraMessageBox.Show(
                            LanguageManager.T("Form.Order.SourceQuoteNotFound"),
                            LanguageManager.T("MsgTitle.Error"),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                        Close();
                        return;
                    }

                    _sourceQuoteId = quoteId;

                    // The order date is the current moment and delivery defaults to seven days
                    // later, so a load on a Monday gives the following Monday.
                    dateOrderDate.EditValue = DateTime.Now;
                    dateDeliveryDate.EditValue = DateTime.Now.AddDays(7);
                    cmbDocumentType.SelectedIndex = Array.IndexOf(_documentTypeValues, quote.DocumentType);
                    // Status is reset to the first entry instead of being taken from the quote.
                    cmbStatus.SelectedIndex = 0;
                    // The description combines a fixed prefix, the quote number and the quote's
                    // description; a null description becomes empty in the concatenation.
                    txtDescription.Text = "Teklif No: " + quote.QuoteNumber + " - " + quote.Description;

                    if (quote.FirmId.HasValue)
                    {
                        lookUpFirmCode.SelectedId = quote.FirmId;
                    }

                    if (_repHelper != null)
                        _repHelper.SelectedRepresentativeId = quote.RepresentativeId;

                    if (quote.Currency.HasValue)
                    {
                        for (int i = 0; i < cmbCurrency.Properties.Items.Count; i++)
                        {
                            if (cmbCurrency.Properties.Items[i] is CurrencyItem ci &&
                                ci.Id == quote.Currency.Value)
                            {
                                cmbCurrency.SelectedIndex = i;
                                break;
                            }
                        }
                    }

                    // Quote lines are fetched in LineNr order and then projected in memory after
                    // ToListAsync. Each copy keeps its line number, item, quantity, unit, price
                    // and VAT, starts with zero shipped quantity, and records the quote line's ID
                    // in SourceQuoteDetailId.
                    var details = (await context.quoteDetails
                        .Where(d => d.QuoteId == quoteId)
                        .OrderBy(d => d.LineNr)
                        .ToListAsync())
                        .Select(qd => new OrderDetail
                        {
                            LineNr = qd.LineNr,
                            ItemType = qd.ItemType,
                            ProductId = qd.ProductId,
                            ServiceId = qd.ServiceId,
                            Quantity = qd.Quantity,
                            ShippedQuantity = 0,
                            Unit = qd.Unit,
                            UnitPrice = qd.UnitPrice,
                            VatRate = qd.VatRate,
                            Description = qd.Description,
                            VariantId = qd.VariantId,
                            SourceQuoteDetailId = qd.ID
                        })
                        .ToList();

                    detailsList = new BindingList<OrderDetail>(details);
                    gridControlDetails.DataSource = detailsList;

                    // The same open context is reused to fill the display and unit caches for the
                    // copied lines.
                    await BatchPopulateDisplayCacheAsync(details, context);

                    var quoteExpenses = await context.quoteGeneralExpenses
                        .Where(ex => ex.QuoteId == quoteId)
                        .ToListAsync();

                    var quoteDiscounts = await context.quoteGeneralDiscounts
                        .Where(d => d.QuoteId == quoteId)
                        .ToListAsync();

                    expensesDiscountsList.Clear();

                    foreach (var exp in quoteExpenses)
                    {
                        expensesDiscountsList.Add(new ExpenseDiscountItem
                        {
                            Type = LanguageManager.T("Common.Expense"),
                            Description = exp.Description,
                            Amount = exp.ExpenseAmount
                        });
                    }

                    foreach (var disc in quoteDiscounts)
                    {
                        expensesDiscountsList.Add(new ExpenseDiscountItem
                        {
                            Type = LanguageManager.T("Common.Discount"),
                            Description = disc.Description,
                            Amount = disc.DiscountAmount
                        });
                    }

                    // A new order number is generated for the copy; totals are then computed from
                    // the copied lines, expenses and discounts.
                    GenerateOrderNumber();
                    CalculateTotals();
                }
            }
            catch (Exception ex)
            {
                AppErrorHandler.Handle(ex, LanguageManager.T("Form.Order.LoadFromQuoteError"));
            }
        }

        /// <summary>
        /// Caches one product's active units as id/name pairs, with the base unit first and the
        /// rest ordered by name. After ToList, the pair projection runs in memory.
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

                    _productUnitsCache[productId] = units;
                }
            }
            catch
            {
                // On any failure an empty list is stored, so the product still gets a cache entry
                // and callers find a key.
                _productUnitsCache[productId] = new List<KeyValuePair<int, string>>();
            }
        }

        /// <summary>
        /// Returns a warehouse id for the operation, or null when there is no active company, no
        /// usable warehouse, or the user cancels. Active, undeleted warehouses of the company are
        /// listed by name and narrowed by scope. The current id is reused if it is still allowed, a
        /// lone warehouse is taken silently, and otherwise the user picks one.
        /// </summary>
        private int? GetOrAskWarehouseId(SuiteDbContext context, int? currentWarehouseId)
        {
            var activeCompanyId = MainForm.ActiveCompanyId;
            if (!activeCompanyId.HasValue)
                return null;

            int companyId = activeCompanyId.Value;

            var warehouses = context.warehouses
                .Where(w => !w.IsDeleted
                         && w.IsActive
                         && w.CompanyId == companyId)
                .OrderBy(w => w.Name)
                .Select(w => new
                {
                    w.ID,
                    w.Code,
                    w.Name
                })
                .ToList()
                .Select(w => new WarehouseSelectionItem
                {
                    ID = w.ID,
                    DisplayText = string.IsNullOrWhiteSpace(w.Code)
                        ? w.Name
                        : w.Code + " - " + w.Name
                })
                .ToList();

            var scope = MainForm.ActiveDataScope;
            // The scope filters only when it exists, lacks full access and lists at least one id;
            // an empty allowed list leaves every company warehouse selectable.
            if (scope != null && !scope.HasFullAccess && scope.AllowedWarehouseIds.Count > 0)
            {
                warehouses = warehouses
                    .Where(w => scope.AllowedWarehouseIds.Contains(w.ID))
                    .ToList();
            }

            if (warehouses.Count == 0)
            {
                XtraMessageBox.Show(
                    LanguageManager.T("Form.Order.NoWarehouseFound"),
                    LanguageManager.T("Common.WarehouseRequired"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return null;
            }

            // The current warehouse is kept without asking only if it survived the scope filter;
            // an id outside the filtered list falls through to the later steps.
            if (currentWarehouseId.HasValue && warehouses.Any(x => x.ID == currentWarehouseId.Value))
            {
                return currentWarehouseId;
            }

            if (warehouses.Count == 1)
            {
                return warehouses[0].ID;
            }

            // The picker dialog is built in code; the using block disposes the form and its
            // controls after the chosen value has been read.
            using (var frm = new DevExpress.XtraEditors.XtraForm())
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

                var cmb = new LookUpEdit
                {
                    Left = 20,
                    Top = 50,
                    Width = 370
                };

                cmb.Properties.DataSource = warehouses;
                cmb.Properties.DisplayMember = "DisplayText";
                cmb.Properties.ValueMember = "ID";
                cmb.Properties.NullText = LanguageManager.T("Common.SelectWarehouse");
                cmb.Properties.ShowHeader = false;
                cmb.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
                // The first item, the alphabetically first by name after filtering, is
                // preselected, so OK with no change returns it.
                cmb.EditValue = warehouses.First().ID;

                var btnOk = new Button
                {
                    Text = "Tamam",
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
                frm.Controls.Add(cmb);
                frm.Controls.Add(btnOk);
                frm.Controls.Add(btnCancel);
                // Both buttons carry a DialogResult, so clicking one closes the modal dialog with
                // that result; AcceptButton and CancelButton map Enter and Esc to them.
                frm.AcceptButton = btnOk;
                frm.CancelButton = btnCancel;

                if (frm.ShowDialog(this) != DialogResult.OK)
                    return null;

                // EditValue is read after the dialog closes; anything that is not an int, such as
                // a cleared selection, yields null.
                return cmb.EditValue is int intVal ? intVal : (int?)null;
            }
        }

        /// <summary>
        /// Fills caches for all detail lines with at most one query per kind (products, services,
        /// units) instead of one query per line.
        /// </summary>
        private async Task BatchPopulateDisplayCacheAsync(List<OrderDetail> details, SuiteDbContext context)
        {
            var productIds = details.Where(d => d.ProductId.HasValue).Select(d => d.ProductId.Value).Distinct().ToList();
            var serviceIds = details.Where(d => d.ServiceId.HasValue).Select(d => d.ServiceId.Value).Distinct().ToList();

            if (productIds.Count > 0)
            {
                // An id counts as missing when it has no entry or its cached Code is null or
                // empty, so entries with blank codes are fetched again.
                var missingProductIds = productIds.Where(id => !_productDisplayCache.TryGetValue(id, out var info) || string.IsNullOrEmpty(info?.Code)).ToList();
                if (missingProductIds.Count > 0)
                {
                    // Contains over the id list becomes a single IN filter in the query.
                    var products = await context.products.Where(p => missingProductIds.Contains(p.ID))
                        .Select(p => new { p.ID, p.Code, p.Name })
                        .ToListAsync();
                    foreach (var p in products)
                        _productDisplayCache[p.ID] = new ProductDisplayInfo { Code = p.Code, Name = p.Name };
                }
            }

            if (serviceIds.Count > 0)
            {
                var missingServiceIds = serviceIds.Where(id => !_serviceDisplayCache.TryGetValue(id, out var info) || string.IsNullOrEmpty(info?.Code)).ToList();
                if (missingServiceIds.Count > 0)
                {
                    var services = await context.services.Where(s => missingServiceIds.Contains(s.ID))
                        .Select(s => new { s.ID, s.Code, s.Name })
                        .ToListAsync();
                    // Service entries reuse the ProductDisplayInfo shape but live in a separate
                    // cache keyed by service id.
                    foreach (var s in services)
                        _serviceDisplayCache[s.ID] = new ProductDisplayInfo { Code = s.Code, Name = s.Name };
                }
            }

            // Units are loaded only for products with no cache entry at all; an existing empty
            // list is not reloaded.
            var productIdsForUnits = details.Where(d => d.ProductId.HasValue && !_productUnitsCache.ContainsKey(d.ProductId.Value)).Select(d => d.ProductId.Value).Distinct().ToList();
            if (productIdsForUnits.Count > 0)
            {
                var allUnits = await context.productUnits
                    .Where(pu => productIdsForUnits.Contains(pu.ProductId) && pu.IsActive)
                    .Join(context.units, pu => pu.UnitId, u => u.ID, (pu, u) => new { pu.ProductId, pu.UnitId, u.Name, pu.IsBaseUnit })
                    .OrderByDescending(x => x.IsBaseUnit).ThenBy(x => x.Name)
                    .ToListAsync();

                // GroupBy in memory keeps the query order inside each group, so each product's
                // list still has its base unit first, then names in order.
                foreach (var group in allUnits.GroupBy(x => x.ProductId))
                    _productUnitsCache[group.Key] = group.Select(x => new KeyValuePair<int, string>(x.UnitId, x.Name)).ToList();

                // Requested products with no active units get an empty list so they are not
                // queried again; for ids 5 and 8 where only 5 has rows, 8 is stored as empty.
                foreach (var prodId in productIdsForUnits)
                    if (!_productUnitsCache.ContainsKey(prodId))
                        _productUnitsCache[prodId] = new List<KeyValuePair<int, string>>();
            }
        }

        /// <summary>
        /// Turns a line into a product line (ItemType 1, no service), copies the price when set and
        /// caches the display info. A unit is picked before the EU tax step runs and the variant
        /// prompt is shown.
        /// </summary>
        private void FillDetailFromProduct(OrderDetail detail, Product product, SuiteDbContext context)
        {
            detail.ItemType = 1;
            detail.ProductId = product.ID;
            detail.ServiceId = null;

            // A product without a price leaves the line's existing UnitPrice untouched.
            if (product.Price.HasValue)
                detail.UnitPrice = product.Price.Value;

            _productDisplayCache[product.ID] = new ProductDisplayInfo { Code = product.Code, Name = product.Name };

            var productUnits = context.productUnits
                .Where(x => x.ProductId == product.ID && x.IsActive)
                .Select(x => new { x.UnitId, x.IsBaseUnit })
                .ToList();

            if (productUnits.Count == 1)
            {
                detail.Unit = productUnits[0].UnitId;
            }
            else if (productUnits.Count > 1)
            {
                var baseUnit = productUnits.FirstOrDefault(x => x.IsBaseUnit);
                // With several active units the base unit wins; with none marked base, the first
                // row returned is used, and the query sets no ordering.
                detail.Unit = baseUnit != null ? baseUnit.UnitId : productUnits[0].UnitId;
            }
            else if (!string.IsNullOrEmpty(product.Unit))
            {
                // When no active unit matches the product's unit name, FirstOrDefault yields 0,
                // which is treated as not found, and the line's Unit stays as it was.
                int unitId = context.units.Where(u => u.Name == product.Unit && u.IsActive).Select(u => u.ID).FirstOrDefault();
                if (unitId > 0)
                {
                    detail.Unit = unitId;
                }
            }

            // The tax step runs once the product, price and unit are set; the variant question
            // comes last and gets the same context.
            ApplyEuTaxIfNeeded(detail);
            AskVariantIfNeeded(detail, product, context);
        }

        /// <summary>
        /// Turns a line into a service line (ItemType 2, ProductId cleared). Price and unit are
        /// copied only when the service defines them, the unit comes from the service itself rather
        /// than from product units, and no variant step follows.
        /// </summary>
        private void FillDetailFromService(OrderDetail detail, Service service, SuiteDbContext context)
        {
            detail.ItemType = 2;
            detail.ProductId = null;
            detail.ServiceId = service.ID;

            if (service.Price.HasValue)
                detail.UnitPrice = service.Price.Value;

            if (service.UnitId.HasValue)
                detail.Unit = service.UnitId.Value;

            _serviceDisplayCache[service.ID] = new ProductDisplayInfo { Code = service.Code, Name = service.Name };

            ApplyEuTaxIfNeeded(detail);
        }
    }
}
