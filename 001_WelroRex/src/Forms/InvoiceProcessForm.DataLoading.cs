/*
 * Fills and wires up the invoice form's lookups and loads invoice data into its controls. The firm
 * code and firm name lookups keep each other in step through the shared _isProcessing flag. A
 * change in the code lookup also picks the firm's primary representative and reruns EU tax.
 * Warehouse, currency and payment method lists come from SuiteDbContext queries. LoadInvoiceAsync
 * fills the form from an existing invoice returned by _invoiceService, while LoadFromWaybillAsync
 * builds the header, lines, expenses and discounts from a waybill. Both replace detailsList with a
 * new BindingList whose changes recalculate totals, and both end by calling CalculateTotals.
 */
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraLayout;
using DevExpress.XtraLayout.Utils;
using WelroRex.Core.Entities;
using WelroRex.Core.Interfaces;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Licensing;
using WelroRex.Localization;
using WelroRex.Security;
using WelroRex.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Entity;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace WelroRex.Forms
{
    public partial class InvoiceProcessForm : BaseProcessForm
    {
        #region Firma Lookup Özelleştirmesi

        private void InitializeFirmLookup()
        {
            // If the connection string is empty, the return below leaves the whole method, so the
            // synchronisation handlers are never attached. An exception while creating the data
            // sources is only reported, and execution then falls through, so the handlers are
            // still attached.
            try
            {
                // ======================= BAĞLANTI KONTROLÜ =======================
                if (string.IsNullOrEmpty(MainForm.ConnectionString))
                {
                    // The message shows the localized text plus a fixed diagnostic line naming the
                    // empty setting.
                    BravatixMessageBox.Show(LanguageManager.T("Form.Invoice.ErrorConnectionStringEmpty") + Environment.NewLine + "MainForm.ConnectionString null veya empty.", LanguageManager.T("Form.Invoice.DbConnectionError"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // ==================== DATA SOURCE'LARI KUR ====================
                lookUpFirmCode.DataSource = new WelroRex.Controls.Lookup.FirmLookupDataSource(
                    MainForm.ConnectionString,
                    WelroRex.Controls.Lookup.FirmSearchMode.Code,
                    MainForm.ActiveCompanyId);
                // Each lookup gets its own data source, one searching by code and one by name,
                // both limited to the active company. They search independently, but both select
                // by the same firm ID, which is what the handlers below compare and copy.
                lookUpFirmCode.DisplayMode = WelroRex.Controls.Lookup.LookupDisplayMode.Code;

                lookUpFirmName.DataSource = new WelroRex.Controls.Lookup.FirmLookupDataSource(
                    MainForm.ConnectionString,
                    WelroRex.Controls.Lookup.FirmSearchMode.Name,
                    MainForm.ActiveCompanyId);
                lookUpFirmName.DisplayMode = WelroRex.Controls.Lookup.LookupDisplayMode.Name;
            }
            catch (Exception ex)
            {
                AppErrorHandler.Handle(ex, LanguageManager.T("Form.Invoice.LookupInitError"));
            }

            // ==================== SYNCHRONİZASYON ====================
            // Firma Kodu her değiştiğinde Firma Adı'nı senkronize et
            lookUpFirmCode.SelectedValueChanged += (s, e) =>
            {
                // The _isProcessing flag stops the copy from bouncing back: while it is set, the
                // name handler skips its own copy even if this assignment raises its event. The ID
                // inequality check also ends the exchange once both lookups hold the same firm.
                // The representative and EU tax updates after this block run on every change of
                // the code lookup.
                if (!_isProcessing &&
                    lookUpFirmCode.SelectedId != lookUpFirmName.SelectedId)
                {
                    _isProcessing = true;
                    lookUpFirmName.SelectedId = lookUpFirmCode.SelectedId;
                    _isProcessing = false;
                }

                // Firma değişince birincil temsilciyi otomatik seç
                _repHelper?.LoadPrimaryRepresentativeForFirm(lookUpFirmCode.SelectedId);

                // EU B2C KDV recalculate — firma değişince otomatik stok içi KDV artır/azalt
                RecalculateAllEuTax();
            };

            // Firma Adı her değiştiğinde Firma Kodu'nu senkronize et
            lookUpFirmName.SelectedValueChanged += (s, e) =>
            {
                // Mirror of the code handler. It only copies the ID across; representative
                // selection and EU tax recalculation live in the code lookup's handler alone.
                if (!_isProcessing &&
                    lookUpFirmCode.SelectedId != lookUpFirmName.SelectedId)
                {
                    _isProcessing = true;
                    lookUpFirmCode.SelectedId = lookUpFirmName.SelectedId;
                    _isProcessing = false;
                }
            };
        }

        #endregion

        #region Representative Lookup Özelleştirmesi

        /// <summary>
        /// The firm handler reaches _repHelper through a null-conditional call, so a firm change
        /// made before this runs simply skips the primary representative selection.
        /// </summary>
        private void InitializeRepresentativeLookup()
        {
            _repHelper = new RepresentativeLookupHelper(MainForm.ConnectionString);
            _repHelper.Initialize(lookUpRepresentative);
        }

        private void InitializeWarehouseSelectorControl()
        {
            // Without an active company or a warehouse editor, nothing is loaded and no handler is
            // attached.
            if (!MainForm.ActiveCompanyId.HasValue || _lookUpWarehouse == null)
                return;

            int companyId = MainForm.ActiveCompanyId.Value;

            List<WarehouseSelectionItem> warehouses;
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Rows are first projected to ID, Code and Name and materialized; the display text
                // is then built in memory. For example, Code "D01" with Name "Main" gives "D01 -
                // Main", while a blank code gives just "Main". The list is sorted by name.
                warehouses = context.warehouses
                    .Where(w => !w.IsDeleted && w.IsActive && w.CompanyId == companyId)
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
                        DisplayText = string.IsNullOrWhiteSpace(w.Code) ? w.Name : w.Code + " - " + w.Name
                    })
                    .ToList();
            }

            DataScope scope = MainForm.ActiveDataScope;
            // Filtering only applies when the scope lacks full access and lists at least one
            // allowed warehouse. A scope with an empty allowed list leaves every company warehouse
            // visible.
            if (scope != null && !scope.HasFullAccess && scope.AllowedWarehouseIds.Count > 0)
            {
                warehouses = warehouses.Where(w => scope.AllowedWarehouseIds.Contains(w.ID)).ToList();
            }

            _lookUpWarehouse.EditValueChanged += (s, e) =>
            {
                // Any edit value that is not an int, such as a cleared editor, resets the
                // selection to null.
                _selectedWarehouseId = _lookUpWarehouse.EditValue is int v ? v : (int?)null;
            };

            _lookUpWarehouse.Properties.DataSource = warehouses;
            _lookUpWarehouse.Properties.DisplayMember = "DisplayText";
            _lookUpWarehouse.Properties.ValueMember = "ID";
            // With no warehouses left after filtering, the editor is disabled.
            _lookUpWarehouse.Enabled = warehouses.Count > 0;

            // An existing selection, such as one already set from a loaded invoice, is kept as it
            // is. Otherwise the first warehouse in name order becomes the default.
            if (!_selectedWarehouseId.HasValue && warehouses.Count > 0)
            {
                _selectedWarehouseId = warehouses[0].ID;
            }
        }

        /// <summary>
        /// Copies _selectedWarehouseId into the editor. A null selection leaves the editor's
        /// current value unchanged.
        /// </summary>
        private void ApplySelectedWarehouseToUi()
        {
            if (_lookUpWarehouse == null) return;
            if (_selectedWarehouseId.HasValue)
                _lookUpWarehouse.EditValue = _selectedWarehouseId.Value;
        }

        #endregion

        #region Specific Lookup Data Loading

        private void LoadComboBoxes()
        {
            // Load InvoiceType from enum
            cmbInvoiceType.Properties.Items.Clear();
            foreach (InvoiceType type in Enum.GetValues(typeof(InvoiceType)))
            {
                // Each item pairs the localized enum text with the enum value itself, one item per
                // InvoiceType member.
                cmbInvoiceType.Properties.Items.Add(new ComboBoxItem(LanguageManager.GetEnumText(type), type));
            }

            // Load Currency from Database (FixedDefinitions Type=3)
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Fixed definitions of Type 3 feed the currency combo. Items hold plain names, so
                // currencies are later selected by name rather than by ID.
                var currencies = context.fixedDefinitions
                    .Where(x => x.Type == 3 && x.IsActive && !x.IsDeleted)
                    .OrderBy(x => x.Name)
                    .ToList();
                    
                cmbCurrency.Properties.Items.Clear();
                foreach (var curr in currencies)
                {
                    cmbCurrency.Properties.Items.Add(curr.Name);
                }
                
                // Set default currency (TL varsayılan)
                var defaultCurrency = currencies.FirstOrDefault(x => x.IsDefault);
                if (defaultCurrency != null)
                {
                    // The index is valid for the combo because items were added in the same order
                    // as the currencies list.
                    int defaultIndex = currencies.IndexOf(defaultCurrency);
                    if (defaultIndex >= 0)
                        cmbCurrency.SelectedIndex = defaultIndex;
                }
                else
                {
                    // Fallback - Türk Lirası arama
                    var tryCurrency = currencies.FirstOrDefault(x => 
                        x.Name.IndexOf("Türk", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        x.Name.IndexOf("Lira", StringComparison.OrdinalIgnoreCase) >= 0);
                        
                    // With no default flagged, the first name containing "Türk" or "Lira"
                    // (case-insensitive) is used. If none matches, the first currency is chosen,
                    // and an empty list leaves nothing selected.
                    if (tryCurrency != null)
                    {
                        int tryIndex = currencies.IndexOf(tryCurrency);
                        if (tryIndex >= 0)
                            cmbCurrency.SelectedIndex = tryIndex;
                    }
                    else if (cmbCurrency.Properties.Items.Count > 0)
                    {
                        cmbCurrency.SelectedIndex = 0;
                    }
                }


                
                // Load PaymentMethod from Database (FixedDefinitions Type=4)
                var paymentMethods = context.fixedDefinitions
                    .Where(x => x.Type == 4 && x.IsActive && !x.IsDeleted)
                    .OrderBy(x => x.Name)
                    .ToList();
                    
                cmbPaymentMethod.Properties.Items.Clear();
                // The blank first item lets the payment method stay unset. It also shifts indexes
                // by one against paymentMethods, which is why the default is set by name through
                // EditValue rather than by index.
                cmbPaymentMethod.Properties.Items.Add(""); // Empty option
                foreach (var method in paymentMethods)
                {
                    cmbPaymentMethod.Properties.Items.Add(method.Name);
                }
                
                // Set default payment method
                var defaultMethod = paymentMethods.FirstOrDefault(x => x.IsDefault);
                if (defaultMethod != null)
                {
                    cmbPaymentMethod.EditValue = defaultMethod.Name;
                }
            }
        }

        #endregion

        #region Specific Data Loading Methods

        /// <summary>
        /// Mevcut fatura verilerini async olarak yükle:
        /// başlık alanları, detay satırları, display cache ve seri/lot kayıtları, gider/indirimler.
        /// </summary>
        private async Task LoadInvoiceAsync()
        {
            // ==================== ADIM 1: HEADER VERİSİ YÜKLE ====================
            var loadResult = _invoiceService.LoadInvoice(InvoiceID);

            // A null result leaves every control as it was.
            if (loadResult == null)
                return;

            var invoice = loadResult.Invoice;

            // ==================== ADIM 2: FATURA ALANLARINI DOLDUR ====================
            txtInvoiceNumber.Text = invoice.InvoiceNumber;
            txtDocumentNumber.Text = invoice.DocumentNumber;
            dateInvoiceDate.EditValue = invoice.InvoiceDate;

            // Tür seçimi
            SelectInvoiceTypeInCombo(invoice.InvoiceType);

            // Firma, Temsilci, Depo atamaları
            lookUpFirmCode.SelectedId = invoice.FirmId;
            // The stored representative is assigned after the firm. Any primary representative
            // picked by the firm handler is therefore overwritten by the value saved on the
            // invoice.
            if (_repHelper != null)
                _repHelper.SelectedRepresentativeId = invoice.RepresentativeId;

            // Only the field is set here; the warehouse editor shows it once
            // ApplySelectedWarehouseToUi runs.
            _selectedWarehouseId = invoice.WarehouseId;
            _sourceWaybillId = invoice.SourceWaybillId;

            // Para birimi (int ID → string Name dönüşümü)
            if (invoice.Currency.HasValue)
            {
                // The invoice stores the currency as a fixed definition ID, but the combo holds
                // names. The ID is therefore looked up to its name; if nothing is found, the combo
                // keeps the default set in LoadComboBoxes.
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var currencyName = context.fixedDefinitions
                        .Where(x => x.Id == invoice.Currency.Value)
                        .Select(x => x.Name)
                        .FirstOrDefault();

                    if (!string.IsNullOrEmpty(currencyName))
                    {
                        cmbCurrency.EditValue = currencyName;
                    }
                }
            }

            // Kur değeri (sadece non-zero ise yükle)
            if (invoice.ExchangeRate.HasValue && invoice.ExchangeRate.Value > 0 && _spnExchangeRate != null)
            {
                // A zero or missing rate leaves the spinner's existing value in place. The spinner
                // is skipped entirely when it does not exist.
                _spnExchangeRate.EditValue = invoice.ExchangeRate.Value;
            }

            // Açıklama
            txtDescription.Text = invoice.Description;

            // Ödeme Yöntemi (int ID → string Name dönüşümü)
            if (invoice.PaymentMethodId.HasValue)
            {
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var paymentMethodName = context.fixedDefinitions
                        .Where(x => x.Id == invoice.PaymentMethodId.Value)
                        .Select(x => x.Name)
                        .FirstOrDefault();

                    if (!string.IsNullOrEmpty(paymentMethodName))
                    {
                        cmbPaymentMethod.EditValue = paymentMethodName;
                    }
                }
            }

            // Ödeme Vadesi
            if (invoice.PaymentDueDays.HasValue)
            {
                // A null due-days value leaves the spinner unchanged.
                spnPaymentDueDays.EditValue = invoice.PaymentDueDays.Value;
            }

            // ==================== ADIM 3: FATURA DETAYLARINI YÜKLE ====================
            var details = loadResult.Details.OrderBy(d => d.LineNr).ToList();
            // A fresh BindingList is built from the lines sorted by LineNr. Any add, remove or
            // edit of a row fires ListChanged, which recalculates the totals.
            detailsList = new BindingList<InvoiceDetail>(details);
            detailsList.ListChanged += (s, ev) => CalculateTotals();
            gridControlDetails.DataSource = detailsList;

            // ==================== ADIM 4: DISPLAY CACHE DOLDUR VE SERİ/LOT YÜKLE ====================
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Both caches share one context and are awaited in order, and the context is
                // disposed only after both finish. The grid is refreshed afterwards so the cached
                // display values appear.
                await LoadLookupDataAsync(details, context);

                // Mevcut kayıtları yükle (Serial/Lot)
                await LoadExistingSerialLotDataAsync(details, context);
            }

            (gridControlDetails.MainView as GridView)?.RefreshData();

            // ==================== ADIM 5: GİDER/İNDİRİM YÜKLE ====================
            expensesDiscountsList.Clear();

            // The expense list is cleared first so reloading does not duplicate rows. Expenses are
            // added before discounts, and the row kind is carried only as localized label text in
            // Type.
            foreach (var expense in loadResult.Expenses)
            {
                expensesDiscountsList.Add(new ExpenseDiscountItem()
                {
                    Type = LanguageManager.T("Form.Invoice.Expense"),
                    Description = expense.Description,
                    Amount = expense.ExpenseAmount
                });
            }

            // The final CalculateTotals runs after these rows exist, so totals include expenses
            // and discounts as well as the detail lines.
            foreach (var discount in loadResult.Discounts)
            {
                expensesDiscountsList.Add(new ExpenseDiscountItem()
                {
                    Type = LanguageManager.T("Form.Invoice.Discount"),
                    Description = discount.Description,
                    Amount = discount.DiscountAmount
                });
            }

            // ==================== ADIM 6: TOPLAMALARI HESAPLA ====================
            CalculateTotals();
        }

        #endregion

        // Waybill'den fatura oluşturma
        private async Task LoadFromWaybillAsync(int waybillId)
        {
            // Any exception is reported through AppErrorHandler, and the form stays open with
            // whatever was filled before the failure.
            try
            {
                List<InvoiceDetail> fromWaybillDetails;
                List<WaybillGeneralDiscount> waybillDiscounts;
                Waybill waybill;
                
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // Waybill'i yükle
                    waybill = await context.waybills.FindAsync(waybillId);
                    // A missing waybill shows an error and closes the form without filling
                    // anything.
                    if (waybill == null)
                    {
                        DevExpress.XtraEditors.XtraMessageBox.Show(LanguageManager.T("Form.Invoice.SourceWaybillNotFound"),
                            LanguageManager.T("MsgTitle.Error"), 
                            MessageBoxButtons.OK, 
                            MessageBoxIcon.Error);
                        Close();
                        return;
                    }

                    // Sakla - sonra fatura kaydederken kullanılacak
                    _sourceWaybillId = waybillId;

                    // Fatura header alanlarını doldur
                    dateInvoiceDate.EditValue = DateTime.Now;
                    // The invoice date is set to the current time rather than taken from the
                    // waybill. The invoice type is converted from the waybill's document type.
                    SelectInvoiceTypeInCombo(waybill.DocumentType.ToInvoiceType());
                    txtDocumentNumber.Text = waybill.DocumentNumber;
                    
                    // The description reads as prefix, waybill number and waybill description, for
                    // example "<prefix>: 1001 - Goods". A null waybill description still leaves
                    // the trailing " - ".
                    txtDescription.Text = LanguageManager.T("Form.Invoice.WaybillNoPrefix") + ": " + waybill.WaybillNumber + " - " + waybill.Description;

                    // Firma
                    if (waybill.FirmId.HasValue)
                    {
                        // When the waybill has no firm, the firm lookups keep their current value.
                        lookUpFirmCode.SelectedId = waybill.FirmId;
                    }

                    // Depo
                    _selectedWarehouseId = waybill.WarehouseId;

                    // Para birimi (int ID → string Name dönüşümü)
                    if (waybill.Currency.HasValue)
                    {
                        // The same ID-to-name conversion as in LoadInvoiceAsync, here on the
                        // already open context. An unknown ID keeps the default currency.
                        var currencyName = context.fixedDefinitions
                            .Where(x => x.Id == waybill.Currency.Value)
                            .Select(x => x.Name)
                            .FirstOrDefault();

                        if (!string.IsNullOrEmpty(currencyName))
                        {
                            cmbCurrency.EditValue = currencyName;
                        }
                    }

                    // Fatura detaylarını waybill'den al
                    fromWaybillDetails = (await context.waybillDetails
                        .Where(d => d.WaybillId == waybillId)
                        .OrderBy(d => d.LineNr)
                        .ToListAsync())
                        .Select(wd => new InvoiceDetail()
                        {
                            LineNr = wd.LineNr,
                            ItemType = wd.ItemType,
                            ProductId = wd.ProductId,
                            ServiceId = wd.ServiceId,
                            Quantity = wd.Quantity,
                            Unit = wd.Unit,
                            UnitPrice = wd.UnitPrice,
                            VatRate = wd.VatRate,
                            Description = wd.Description,
                            VariantId = wd.VariantId,
                            SourceWaybillDetailId = wd.ID // Kaynak irsaliye detay ID'si
                        }).ToList();

                    // Each waybill line was copied with its LineNr, item, quantity, unit, price,
                    // VAT, description and variant. SourceWaybillDetailId links it back to its
                    // waybill line, and fields not listed keep their InvoiceDetail defaults. Only
                    // the display cache is filled below; no serial or lot records are loaded on
                    // this path.
                    detailsList = new BindingList<InvoiceDetail>(fromWaybillDetails);
                    detailsList.ListChanged += (s, ev) => CalculateTotals();
                    gridControlDetails.DataSource = detailsList;
                    
                    // Pre-populate display cache from loaded data
                    await LoadLookupDataAsync(fromWaybillDetails, context);

                    // Gider ve indirimleri waybill'den al
                    var waybillExpenses = await context.waybillGeneralExpenses
                        .Where(ex => ex.WaybillId == waybillId)
                        .ToListAsync();

                    // Expenses and discounts are both read through the same context before it is
                    // disposed.
                    waybillDiscounts = await context.waybillGeneralDiscounts
                        .Where(d => d.WaybillId == waybillId)
                        .ToListAsync();

                    // Clearing first prevents rows from an earlier load being kept alongside the
                    // waybill's expenses and discounts.
                    expensesDiscountsList.Clear();
                    
                    // Giderleri ekle
                    foreach (var expense in waybillExpenses)
                    {
                        expensesDiscountsList.Add(new ExpenseDiscountItem()
                        {
                            Type = LanguageManager.T("Form.Invoice.Expense"),
                            Description = expense.Description,
                            Amount = expense.ExpenseAmount
                        });
                    }
                    
                    // İndirimleri ekle
                    foreach (var discount in waybillDiscounts)
                    {
                        expensesDiscountsList.Add(new ExpenseDiscountItem()
                        {
                            Type = LanguageManager.T("Form.Invoice.Discount"),
                            Description = discount.Description,
                            Amount = discount.DiscountAmount
                        });
                    }

                    // A new invoice number is generated because this is a new invoice. Totals are
                    // then computed over the copied lines, expenses and discounts.
                    GenerateInvoiceNumber();
                    CalculateTotals();
                }
            }
            catch (Exception ex)
            {
                AppErrorHandler.Handle(ex, LanguageManager.T("Form.Invoice.ErrorLoadingFromWaybill"));
            }
        }

    }
}
