/*
 * Saves an invoice from this form, and also handles the keyboard shortcuts, the invoice-type combo
 * and the exchange-rate editor. Saving checks the firm, the active company, the fiscal period and
 * the detail lines, and fills in an invoice number when the box is empty. It then writes the
 * header, links or creates a source waybill, replaces lines, expenses and discounts, and saves.
 * After that it posts serial/lot and stock-costing movements, marks a source waybill as invoiced,
 * rebuilds the accounting journal and submits the invoice for approval. The fields
 * _sourceWaybillId, _selectedWarehouseId and _spnExchangeRate carry state between these steps and
 * across repeated saves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using WelroRex.Data;
using WelroRex.Core.Entities;
using WelroRex.Core.Numbering;
using WelroRex.Helpers;
using WelroRex.Forms.Base;
using WelroRex.Localization;
using WelroRex.Business.Services;
using WelroRex.Services;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;

namespace WelroRex.Forms
{
    public partial class InvoiceProcessForm : BaseProcessForm
    {
        /// <summary>
        /// Runs as an async void handler: the early returns happen before any database work, each
        /// await resumes on the UI thread, and the form closes only after every step inside the
        /// outer try has completed.
        /// </summary>
        protected override async void btnSave_Click(object? sender, EventArgs e)
        {
            
            // Errors from the notification are handled silently, so they can never stop the save.
            try { NotifySaveHandlerCalled(); } catch (Exception __dbgEx) { AppErrorHandler.HandleSilent(__dbgEx, "NotifySaveHandlerCalled"); }
            
            if (lookUpFirmCode.SelectedId == null)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Validation.SelectFirm"));
                return;
            }

            
            // This check must come before the period check, which dereferences ActiveCompanyId
            // with the null-forgiving operator.
            if (MainForm.ActiveCompanyId == null)
            {
                BravatixMessageBox.ShowWarning(string.Format(LanguageManager.T("Validation.NoActiveCompanyCannotSave"), LanguageManager.T("Form.Invoice.InvoiceEntity")));
                return;
            }

            // Dönem kontrolü
            var saveInvDate = Convert.ToDateTime(dateInvoiceDate.EditValue);
            // Convert.ToDateTime turns a null EditValue into DateTime.MinValue, so an empty date
            // editor is checked against that date.
            if (!FiscalYearService.IsPeriodOpenForDate(MainForm.ConnectionString, saveInvDate, MainForm.ActiveCompanyId!.Value))
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Validation.PeriodClosed"));
                return;
            }

            
            
            // Rows rejected by CanPersistDetail are neither saved nor counted. A null detailsList
            // gives a null validDetails here.
            var validDetails = detailsList?
                .Where(CanPersistDetail)
                .ToList();

            
            // An invoice with no persistable lines goes ahead only if the user answers yes to the
            // confirmation.
            if (validDetails == null || validDetails.Count == 0)
            {
                if (!BravatixMessageBox.AskQuestion(LanguageManager.T("Validation.EmptyInvoiceConfirm"), LanguageManager.T("Form.Invoice.EmptyInvoice")))
                    return;
            }

            
            // A number is generated only when the box is blank, so a typed or previously assigned
            // number is kept as is.
            if (string.IsNullOrWhiteSpace(txtInvoiceNumber.Text))
            {
                try
                {
                    var activeCompanyId = MainForm.ActiveCompanyId;
                    if (activeCompanyId == null)
                    {
                        BravatixMessageBox.ShowWarning(LanguageManager.T("Form.Invoice.NoActiveCompanySelectAtStart"));
                        return;
                    }
                    // Unlike the period check, a missing date falls back to the current time here,
                    // and that date sets the year used for numbering.
                    var invDate = Convert.ToDateTime(dateInvoiceDate.EditValue ?? DateTime.Now);
                    var docKey = GetInvoiceDocumentKey(GetSelectedInvoiceType());
                    var numberator = new SqlServerDocumentNumberator();
                    // The request uses a global scope, a yearly reset, a start of 1 and a step of
                    // 1. The resulting number is written back into the text box, which is where
                    // the save below reads it from.
                    var result = numberator.GetNext(MainForm.ConnectionString, new DocumentNumberRequest
                    {
                        DocumentKey = docKey,
                        CompanyId = MainForm.ActiveCompanyId,
                        ScopeKey = "GLOBAL",
                        DocumentDate = invDate,
                        ResetPolicy = DocumentNumberResetPolicy.Yearly,
                        DefaultTemplate = "FAT-{YYYY}-{SEQ:6}",
                        StartNumber = 1,
                        Step = 1
                    });

                    txtInvoiceNumber.Text = result.Number;
                }
                catch (Exception ex)
                {
                    // On failure the box stays blank and nothing is written.
                    AppErrorHandler.Handle(ex, LanguageManager.T("Form.Invoice.ErrorGeneratingNumber"));
                    return;
                }
            }

            try
            {
                // All writes share this one context, and no explicit transaction is opened, so
                // each SaveChangesAsync below commits on its own.
                using (SuiteDbContext context = new(MainForm.ConnectionString))
                {
                    Invoice invoice;

                    // A positive InvoiceID loads and updates the existing row. Otherwise a new
                    // entity is added, and it gets its ID at the first SaveChangesAsync.
                    if (InvoiceID > 0)
                    {
                        invoice = context.invoices.Find(InvoiceID)!;
                        invoice.UpdateDate = DateTime.Now;
                        invoice.UpdatedBy = Environment.UserName;
                    }
                    else
                    {
                        invoice = new Invoice();
                        invoice.CreateDate = DateTime.Now;
                        invoice.CreatedBy = Environment.UserName;
                        context.invoices.Add(invoice);
                    }

                    
                    invoice.InvoiceNumber = txtInvoiceNumber.Text.Trim();
                    invoice.DocumentNumber = txtDocumentNumber.Text?.Trim();
                    invoice.InvoiceDate = Convert.ToDateTime(dateInvoiceDate.EditValue);
                    invoice.InvoiceType = GetSelectedInvoiceType();
                    invoice.FirmId = lookUpFirmCode.SelectedId;
                    invoice.RepresentativeId = _repHelper?.SelectedRepresentativeId;
                    // The warehouse already stored on the invoice is preferred, then the one
                    // remembered by the form. If no warehouse results, the method returns before
                    // any SaveChangesAsync, so the disposed context writes nothing.
                    var selectedWarehouseId = GetOrAskWarehouseId(context, invoice.WarehouseId ?? _selectedWarehouseId);
                    if (!selectedWarehouseId.HasValue)
                    {
                        BravatixMessageBox.ShowWarning(string.Format(LanguageManager.T("Validation.NoWarehouseSelected"), LanguageManager.T("Form.Invoice.InvoiceEntity")));
                        return;
                    }

                    // Always enforce the selected company in form save flow.
                    invoice.CompanyId = MainForm.ActiveCompanyId;
                    invoice.WarehouseId = selectedWarehouseId;
                    // Remembering the warehouse lets a later save in the same form session reuse
                    // it.
                    _selectedWarehouseId = selectedWarehouseId;

                    // The combo holds the currency definition's name, which is mapped to its Id.
                    // FirstOrDefault yields 0 when no definition matches, and 0 is stored as null.
                    if (cmbCurrency.EditValue != null && !string.IsNullOrEmpty(cmbCurrency.EditValue.ToString()))
                    {
                        int currencyId = context.fixedDefinitions
                            .Where(x => x.Type == (int)FixedDefinitionType.Currency && x.Name == cmbCurrency.EditValue.ToString())
                            .Select(x => x.Id)
                            .FirstOrDefault();
                        invoice.Currency = currencyId > 0 ? currencyId : null;
                    }
                    else
                    {
                        invoice.Currency = null;
                    }

                    // Save exchange rate if visible and has value
                    if (_spnExchangeRate?.EditValue != null && Convert.ToDecimal(_spnExchangeRate.EditValue) > 0)
                        invoice.ExchangeRate = Convert.ToDecimal(_spnExchangeRate.EditValue);
                    else
                        invoice.ExchangeRate = null;

                    invoice.Description = txtDescription.Text;

                    // Same name-to-Id lookup as the currency, for the payment method.
                    if (cmbPaymentMethod.EditValue != null && !string.IsNullOrEmpty(cmbPaymentMethod.EditValue.ToString()))
                    {
                        int paymentMethodId = context.fixedDefinitions
                            .Where(x => x.Type == (int)FixedDefinitionType.PaymentMethod && x.Name == cmbPaymentMethod.EditValue.ToString())
                            .Select(x => x.Id)
                            .FirstOrDefault();
                        invoice.PaymentMethodId = paymentMethodId > 0 ? paymentMethodId : null;
                    }
                    else
                    {
                        invoice.PaymentMethodId = null;
                    }

                    // Zero or a blank value is stored as null rather than 0.
                    if (spnPaymentDueDays.EditValue != null && Convert.ToInt32(spnPaymentDueDays.EditValue) > 0)
                        invoice.PaymentDueDays = Convert.ToInt32(spnPaymentDueDays.EditValue);
                    else
                        invoice.PaymentDueDays = null;

                    invoice.Status = true;

                    
                    
                    // An existing link on the invoice wins and refreshes the field. Otherwise the
                    // field's waybill is linked. Only when both are null is a waybill created from
                    // the invoice and its returned id stored in both places.
                    if (invoice.SourceWaybillId != null)
                    {
                        _sourceWaybillId = invoice.SourceWaybillId;
                    }
                    else if (_sourceWaybillId != null)
                    {
                        invoice.SourceWaybillId = _sourceWaybillId;
                    }
                    else
                    {
                        
                        BravatixMessageBox.ShowInfo(LanguageManager.T("Form.Invoice.AutoWaybillWillBeCreated"),
                            LanguageManager.T("Form.Invoice.WaybillWillBeCreatedTitle"));
                        
                        
                        int newWaybillId = CreateWaybillFromInvoice(context, invoice, validDetails);
                        invoice.SourceWaybillId = newWaybillId;
                        _sourceWaybillId = newWaybillId;
                    }

                    // This first save persists the header, so invoice.ID is set before the detail
                    // rows are attached to it.
                    await context.SaveChangesAsync();

                    
                    
                    // Details are replaced as a whole: the stored rows are loaded, their
                    // serial/lot movements are deleted first, and then the rows are removed.
                    var existingDetails = context.invoiceDetails.Where(d => d.InvoiceId == invoice.ID).ToList();

                    if (existingDetails.Count > 0)
                    {
                        DeleteInvoiceSerialLotMovements(context, existingDetails);
                    }

                    context.invoiceDetails.RemoveRange(existingDetails);

                    int lineNr = 1;
                    foreach (var detail in validDetails)
                    {
                        detail.InvoiceId = invoice.ID;
                        // Lines are renumbered from 1 on every save, so three valid rows get 1, 2
                        // and 3 whatever their earlier numbers were.
                        detail.LineNr = lineNr++;

                        // A zero or negative unit is stored as null.
                        detail.Unit = (detail.Unit != null && detail.Unit > 0) ? detail.Unit : null;

                        context.invoiceDetails.Add(detail);
                    }

                    // Delete old expenses/discounts via RemoveRange
                    var existingExpenses = context.invoiceGeneralExpenses.Where(ex => ex.InvoiceId == invoice.ID).ToList();
                    // General expenses and discounts are also removed and rebuilt from
                    // expensesDiscountsList.
                    context.invoiceGeneralExpenses.RemoveRange(existingExpenses);
                    var existingDiscounts = context.invoiceGeneralDiscounts.Where(disc => disc.InvoiceId == invoice.ID).ToList();
                    context.invoiceGeneralDiscounts.RemoveRange(existingDiscounts);

                    foreach (var expDisc in expensesDiscountsList)
                    {
                        // The type is matched against translated text, so the list's Type values
                        // must come from the same LanguageManager language. Rows that match
                        // neither text are not saved.
                        if (expDisc.Type == LanguageManager.T("Form.Invoice.Expense"))
                        {
                            context.invoiceGeneralExpenses.Add(new InvoiceGeneralExpense
                            {
                                InvoiceId = invoice.ID,
                                
                                Description = expDisc.Description,
                                ExpenseAmount = expDisc.Amount
                            });
                        }
                        else if (expDisc.Type == LanguageManager.T("Form.Invoice.Discount"))
                        {
                            context.invoiceGeneralDiscounts.Add(new InvoiceGeneralDiscount
                            {
                                InvoiceId = invoice.ID,
                                
                                Description = expDisc.Description,
                                DiscountAmount = expDisc.Amount
                            });
                        }
                    }
                    // The second save commits the new lines and the expense and discount rows.
                    // Serial/lot movements are written only after this, for the newly saved lines.
                    await context.SaveChangesAsync();
                    if (validDetails != null && validDetails.Count > 0)
                    {
                        SaveInvoiceSerialLotMovements(context, validDetails, selectedWarehouseId);
                    }
                    
                    // For stock-in types, a purchase is recorded for each line that has a product,
                    // a positive quantity and a positive price. The currency code is resolved from
                    // the invoice's currency definition and passed along with the exchange rate.
                    if (invoice.InvoiceType.IsStockIn())
                    {
                        foreach (var detail in validDetails)
                        {
                            if (detail.ProductId is > 0 && detail.Quantity > 0 && detail.UnitPrice > 0)
                            {
                                string? currencyCode = null;
                                if (invoice.Currency != null)
                                    currencyCode = context.fixedDefinitions
                                        .Where(fd => fd.Id == invoice.Currency.Value && fd.Type == (int)FixedDefinitionType.Currency)
                                        .Select(fd => fd.Code)
                                        .FirstOrDefault();
                                // selectedWarehouseId was checked for a value earlier, so
                                // GetValueOrDefault returns that value here.
                                StockCostingService.RecordPurchase(
                                    MainForm.ConnectionString, MainForm.ActiveCompanyId,
                                    detail.ProductId!.Value, selectedWarehouseId.GetValueOrDefault(), detail.Quantity, detail.UnitPrice,
                                    "Invoice", invoice.ID,
                                    movementDate: invoice.InvoiceDate,
                                    currencyCode: currencyCode,
                                    exchangeRate: invoice.ExchangeRate);
                            }
                        }
                    }
                    // Çıkış (satış) faturası → stok OUT + gerçekleşen COGS
                    else if (invoice.InvoiceType.IsStockOut())
                    {
                        foreach (var detail in validDetails)
                        {
                            if (detail.ProductId is > 0 && detail.Quantity > 0)
                            {
                                // A sale needs only a product and a positive quantity, and no
                                // price is passed for it.
                                StockCostingService.RecordSale(
                                    MainForm.ConnectionString, MainForm.ActiveCompanyId,
                                    detail.ProductId!.Value, selectedWarehouseId.GetValueOrDefault(), detail.Quantity);
                            }
                        }
                    }

                    // ARTIK İRSALİYE STOK HAREKETİ AYRI YAPILMIYOR, FATURA İÇERİĞİ STOK HAREKETİDİR
                    // Sadece irsaliyeyi "Faturalaştı" olarak işaretle
                    if (_sourceWaybillId != null && _isFromWaybill)
                    {
                        var sourceWaybill = await context.waybills.FindAsync(_sourceWaybillId.Value);
                        if (sourceWaybill != null)
                        {
                            // This runs only when the form came from a waybill. It sets the status
                            // and audit fields and saves them separately.
                            sourceWaybill.Status = WaybillStatus.ConvertedToInvoice; // Faturalaştı
                            sourceWaybill.UpdateDate = DateTime.Now;
                            sourceWaybill.UpdatedBy = Environment.UserName;
                            await context.SaveChangesAsync();
                        }
                    }

                    // --- Muhasebe Fişi Otomatik Oluştur ---
                    try
                    {
                        var accountingSvc = new AccountingService(MainForm.ConnectionString);
                        // Earlier journal entries for this invoice are deleted before a new one is
                        // created, so re-saving does not add duplicates. Any failure in this block
                        // is only logged as a warning, and the save is still reported as
                        // successful.
                        accountingSvc.DeleteBySource(context, JournalSourceType.Invoice, invoice.ID);
                        // Net is the sum of quantity times price, and VAT counts only positive
                        // rates. For example, 2 × 50 at 20% gives net 100, VAT 20 and gross 120.
                        // General expenses and discounts are not part of these totals.
                        decimal invoiceNetAmount = validDetails.Sum(d => d.Quantity * d.UnitPrice);
                        decimal invoiceVatAmount = validDetails.Where(d => d.VatRate > 0)
                            .Sum(d => d.Quantity * d.UnitPrice * d.VatRate / 100);
                        decimal invoiceGrossAmount = invoiceNetAmount + invoiceVatAmount;
                        accountingSvc.CreateFromInvoice(context, invoice, validDetails, invoiceNetAmount, invoiceVatAmount, invoiceGrossAmount);
                    }
                    catch (Exception accEx)
                    {
                        AppLogger.Warning("Accounting", "Otomatik muhasebe fişi oluşturulamadı: " + accEx.Message);
                    }

                    BravatixMessageBox.ShowSuccess(LanguageManager.T("Form.Invoice.SaveSuccess"));

                    // The approval amount is taken from the totals row whose label equals the
                    // translated grand-total text. It is null when there is no such row.
                    var invoiceTotalAmount = totalsList?.FirstOrDefault(t => t.Label == LanguageManager.T("Common.GrandTotal"))?.Amount;
                    ApprovalHelper.TrySubmitForApproval(
                        ApprovalDocumentType.Invoice,
                        invoice.ID,
                        invoice.InvoiceNumber,
                        invoiceTotalAmount);

                    DialogResult = DialogResult.OK;
                    Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure shows the error and leaves the form open. Changes that an earlier
                // SaveChangesAsync already committed remain in the database.
                AppErrorHandler.Handle(ex, LanguageManager.T("Form.Invoice.ErrorSavingInvoice"));
            }
        }

        protected override void btnCancel_Click(object? sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// A new invoice counts as changed if it has lines, a description or a selected firm. An
        /// existing invoice always counts as changed, so Escape always prompts for it.
        /// </summary>
        private bool HasChanges()
        {
            // Check if user has entered any data
            if (InvoiceID == 0) // New invoice
            {
                if (detailsList != null && detailsList.Count > 0) return true;
                if (!string.IsNullOrWhiteSpace(txtDescription.Text)) return true;
                if (lookUpFirmCode.SelectedId != null) return true;
            }
            else // Editing existing invoice - always prompt
            {
                return true;
            }
            return false;
        }


        private void InvoiceProcessForm_KeyDown(object? sender, KeyEventArgs e)
        {
            // CTRL+S - Save
            if (e.Control && e.KeyCode == Keys.S)
            {
                // The key press is suppressed so that "S" is not typed into the focused editor.
                e.Handled = true;
                e.SuppressKeyPress = true;
                // The async void save is invoked directly and returns to this handler at its first
                // await.
                btnSave_Click(sender, e);
                return;
            }

            // ESC - Close with confirmation
            if (e.KeyCode == Keys.Escape)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;

                // Yes saves, and the form closes only if that save succeeds. Cancel keeps the form
                // open. No, or no changes at all, falls through to closing with a Cancel result.
                if (HasChanges())
                {
                    var result = BravatixMessageBox.AskYesNoCancel(LanguageManager.T("Form.Invoice.UnsavedChangesMsg"),
                        LanguageManager.T("Form.Invoice.UnsavedChangesTitle"));

                    if (result == DialogResult.Yes)
                    {
                        btnSave_Click(sender, e);
                        return;
                    }
                    else if (result == DialogResult.Cancel)
                    {
                        // Stay open
                        return;
                    }
                }

                btnCancel_Click(sender, e);
            }
        }

        private void LogEvent(string msg)
        {
            try 
            { 
            } 
            catch { }
        }

        #region InvoiceType ComboBox Helpers

        /// <summary>
        /// Reads the enum from the selected ComboBoxItem's Value. It falls back to Satis when
        /// nothing is selected or the value is not an InvoiceType.
        /// </summary>
        private InvoiceType GetSelectedInvoiceType()
        {
            if (cmbInvoiceType.SelectedItem is ComboBoxItem item && item.Value is InvoiceType invoiceType)
            {
                return invoiceType;
            }
            return InvoiceType.Satis;
        }

        /// <summary>
        /// Selects the first item whose value equals the given type. If none matches, it selects
        /// the first item.
        /// </summary>
        private void SelectInvoiceTypeInCombo(InvoiceType invoiceType)
        {
            for (int i = 0; i < cmbInvoiceType.Properties.Items.Count; i++)
            {
                if (cmbInvoiceType.Properties.Items[i] is ComboBoxItem item &&
                    item.Value is InvoiceType type &&
                    type == invoiceType)
                {
                    cmbInvoiceType.SelectedIndex = i;
                    return;
                }
            }
            
            cmbInvoiceType.SelectedIndex = 0;
        }

        /// <summary>
        /// Builds the exchange-rate editor at runtime, with a range of 0 to 999999, four decimals
        /// and a numeric mask. It reuses the form's layout style.
        /// </summary>
        private void InitializeExchangeRateControl()
        {
            // SpinEdit create
            _spnExchangeRate = new SpinEdit();
            _spnExchangeRate.Properties.MinValue = 0;
            _spnExchangeRate.Properties.MaxValue = 999999;
            _spnExchangeRate.Properties.DisplayFormat.FormatString = "N4";
            _spnExchangeRate.Properties.EditFormat.FormatString = "N4";
            _spnExchangeRate.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            _spnExchangeRate.Properties.Mask.EditMask = "N4";
            _spnExchangeRate.StyleController = layoutControl1;

            // Layout öğesi layoutControl1'in hazır olduğu yerde ekleniyor
            layoutControl1.Controls.Add(_spnExchangeRate);
            // The item is inserted to the right of layoutControlItem6, copies that item's label
            // width and is limited to a width of 180 to 250 at a height of 24.
            _layoutExchangeRate = layoutControl1.Root.AddItem(layoutControlItem6, DevExpress.XtraLayout.Utils.InsertType.Right);
            _layoutExchangeRate.Control = _spnExchangeRate;
            _layoutExchangeRate.Text = LanguageManager.T("Entity.Invoice.ExchangeRate") + ":";
            _layoutExchangeRate.TextSize = layoutControlItem6.TextSize;
            _layoutExchangeRate.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            _layoutExchangeRate.MinSize = new System.Drawing.Size(180, 24);
            _layoutExchangeRate.MaxSize = new System.Drawing.Size(250, 24);

            // Visibility is set once before the handler is attached, so the initial state matches
            // the currency already selected.
            UpdateExchangeRateVisibility();
            cmbCurrency.SelectedIndexChanged += CmbCurrency_SelectedIndexChanged;
        }

        private void CmbCurrency_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateExchangeRateVisibility();
            // The visibility is updated first, so the editor is shown or hidden before
            // FetchExchangeRate runs.
            FetchExchangeRate();
        }

        /// <summary>
        /// Döviz cinsi seçildiğinde ve firma dövizi değilse döviz kurunu göster.
        /// </summary>
        private void UpdateExchangeRateVisibility()
        {
            // The layout item is null until InitializeExchangeRateControl has run, so earlier
            // calls do nothing.
            if (_layoutExchangeRate == null) return;
            var selectedCurrencyName = cmbCurrency.EditValue?.ToString();
            if (string.IsNullOrEmpty(selectedCurrencyName))
            {
                _layoutExchangeRate.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                return;
            }
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                // The company currency defaults to "TRY" when the company is not found or has no
                // code.
                var firmCurrencyCode = context.companies.Find(MainForm.ActiveCompanyId)?.CurrencyCode ?? "TRY";
                var selectedCurrencyCode = context.fixedDefinitions
                    .Where(fd => fd.Type == (int)FixedDefinitionType.Currency && fd.Name == selectedCurrencyName && fd.IsActive && !fd.IsDeleted)
                    .Select(fd => fd.Code)
                    .FirstOrDefault();
                // The comparison ignores case. If no active, non-deleted definition matches the
                // name, the code is null and the currency counts as foreign, so the editor is
                // shown.
                var isForeign = !string.Equals(selectedCurrencyCode, firmCurrencyCode, StringComparison.OrdinalIgnoreCase);
                _layoutExchangeRate.Visibility = isForeign
                    ? DevExpress.XtraLayout.Utils.LayoutVisibility.Always
                    : DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                // Clearing the value for the company's own currency makes the save store a null
                // exchange rate.
                if (!isForeign)
                    _spnExchangeRate.EditValue = null;
            }
        }

        #endregion
    }
}
