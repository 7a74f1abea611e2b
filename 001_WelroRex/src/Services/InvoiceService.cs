/*
 * Loads, validates, saves and converts invoices together with their detail lines, general
 * discounts and general expenses, each call opening its own SuiteDbContext from the stored
 * connection string. Saving first runs validation and, when the company id is positive, an open
 * fiscal period check. It then inserts or updates the header, replaces every child row, posts a
 * journal entry through AccountingService and commits one transaction. Stock cost records are
 * gathered as deferred actions during the save and run only after that commit. Waybill conversion
 * builds a save model from the waybill rows and goes through the same save path.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using WelroRex.Data;
using WelroRex.Core.Entities;
using WelroRex.Core.Interfaces;
using WelroRex.Business.Services;
using WelroRex.Helpers;
using WelroRex.Core.Numbering;

namespace WelroRex.Services
{
    /// <summary>
    /// Holds no state besides the connection string, so each call is independent and works on its
    /// own short-lived context.
    /// </summary>
    public class InvoiceService : IInvoiceService
    {
        private readonly string _connectionString;

        public InvoiceService(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Returns null when no invoice has the id; otherwise runs four untracked queries and hands
        /// back the header and its child rows as separate lists, with the context disposed before
        /// the caller uses them.
        /// </summary>
        public InvoiceLoadResult LoadInvoice(int invoiceId)
        {
            using (var db = new SuiteDbContext(_connectionString))
            {
                var inv = db.invoices.AsNoTracking().FirstOrDefault(i => i.ID == invoiceId);
                if (inv == null)
                {
                    return null;
                }

                var details = db.invoiceDetails.AsNoTracking().Where(d => d.InvoiceId == invoiceId).ToList();
                var discounts = db.invoiceGeneralDiscounts.AsNoTracking().Where(d => d.InvoiceId == invoiceId).ToList();
                var expenses = db.invoiceGeneralExpenses.AsNoTracking().Where(e => e.InvoiceId == invoiceId).ToList();

                return new InvoiceLoadResult
                {
                    Invoice = inv,
                    Details = details,
                    Discounts = discounts,
                    Expenses = expenses
                };
            }
        }

        /// <summary>
        /// Returns a failed result without touching the database when validation or the fiscal
        /// period check fails. Otherwise every write, including old-row cleanup and the journal
        /// entry, shares one transaction on a single context.
        /// </summary>
        public InvoiceSaveResult SaveInvoice(InvoiceSaveModel model)
        {
            var errors = ValidateInvoice(model);
            if (errors.Count > 0)
            {
                return new InvoiceSaveResult { Success = false, Errors = errors };
            }

            // A null or non-positive company id skips the fiscal period check entirely.
            if (model.CompanyId.GetValueOrDefault() > 0 && !FiscalYearService.IsPeriodOpenForDate(_connectionString, model.InvoiceDate, model.CompanyId.GetValueOrDefault()))
            {
                return new InvoiceSaveResult
                {
                    Success = false,
                    Errors = new List<string> { "Bu tarih için mali dönem kapalıdır." }
                };
            }

            using (var db = new SuiteDbContext(_connectionString))
            using (var transaction = db.Database.BeginTransaction())
            {
                try
                {
                    Invoice invoice;
                    // A null id or an id of 0 both mean insert; any other value must match an
                    // existing invoice or the save fails.
                    bool isNew = model.InvoiceId == null || model.InvoiceId.Value == 0;

                    if (isNew)
                    {
                        string invoiceNumber = model.InvoiceNumber;
                        if (string.IsNullOrWhiteSpace(invoiceNumber))
                        {
                            // A number is generated only for new invoices with a blank number. The
                            // numbering call receives the connection string, not this context or
                            // transaction.
                            invoiceNumber = GenerateInvoiceNumber(model.InvoiceDate, model.InvoiceType, model.CompanyId);
                        }

                        // Currency and Unit arrive as strings and go through int.Parse, so a
                        // non-numeric value throws here and the catch below turns it into a
                        // rolled-back failed result. Any non-zero Status maps to true.
                        invoice = new Invoice
                        {
                            InvoiceNumber = invoiceNumber,
                            InvoiceDate = model.InvoiceDate,
                            InvoiceType = (InvoiceType)model.InvoiceType,
                            FirmId = model.FirmId,
                            WarehouseId = model.WarehouseId,
                            Currency = !string.IsNullOrEmpty(model.Currency) ? (int?)int.Parse(model.Currency) : null,
                            Description = model.Description,
                            Status = model.Status != null && model.Status.Value != 0,
                            SourceWaybillId = model.SourceWaybillId,
                            CompanyId = model.CompanyId,
                            CreateDate = DateTime.Now,
                            CreatedBy = model.CreatedBy
                        };

                        db.invoices.Add(invoice);
                    }
                    else
                    {
                        // On update, CompanyId, SourceWaybillId and the creation fields keep their
                        // stored values; only the fields assigned below change.
                        invoice = db.invoices.Find(model.InvoiceId.Value);
                        if (invoice == null)
                        {
                            throw new InvalidOperationException(string.Format("Fatura bulunamadı: ID={0}", model.InvoiceId.Value));
                        }

                        invoice.InvoiceDate = model.InvoiceDate;
                        invoice.InvoiceType = (InvoiceType)model.InvoiceType;
                        invoice.FirmId = model.FirmId;
                        invoice.WarehouseId = model.WarehouseId;
                        invoice.Currency = !string.IsNullOrEmpty(model.Currency) ? (int?)int.Parse(model.Currency) : null;
                        invoice.Description = model.Description;
                        invoice.Status = model.Status != null && model.Status.Value != 0;
                        invoice.UpdateDate = DateTime.Now;
                        invoice.UpdatedBy = model.UpdatedBy;

                        // A blank number keeps the stored one; no number is generated for an
                        // existing invoice.
                        if (!string.IsNullOrWhiteSpace(model.InvoiceNumber))
                        {
                            invoice.InvoiceNumber = model.InvoiceNumber;
                        }
                    }

                    // Saving here assigns invoice.ID for a new header, which the detail, discount
                    // and expense rows below need as their foreign key.
                    db.SaveChanges();

                    // An update replaces the invoice's content wholesale. Its existing journal
                    // entries, serial and lot movements, detail lines, discounts and expenses are
                    // removed inside the same transaction before the new rows are added.
                    if (!isNew)
                    {
                        var accSvc = new AccountingService(_connectionString);
                        accSvc.DeleteBySource(db, JournalSourceType.Invoice, invoice.ID);

                        var oldDetails = db.invoiceDetails.Where(d => d.InvoiceId == invoice.ID).ToList();
                        foreach (var od in oldDetails)
                        {
                            // Movements are removed per old detail id before the details
                            // themselves, while those ids still exist.
                            StockHelper.DeleteSerialLotMovements(db, null, null, od.ID);
                        }
                        db.invoiceDetails.RemoveRange(oldDetails);

                        var oldGeneralDiscounts = db.invoiceGeneralDiscounts.Where(d => d.InvoiceId == invoice.ID).ToList();
                        db.invoiceGeneralDiscounts.RemoveRange(oldGeneralDiscounts);

                        var oldGeneralExpenses = db.invoiceGeneralExpenses.Where(e => e.InvoiceId == invoice.ID).ToList();
                        db.invoiceGeneralExpenses.RemoveRange(oldGeneralExpenses);

                        db.SaveChanges();
                    }

                    // Alis and SatisIade count as incoming, but only Alis counts as a purchase. A
                    // SatisIade line therefore records neither a purchase cost nor a sale cost
                    // below.
                    bool isIncoming = IsIncomingInvoice(model.InvoiceType);
                    bool isPurchase = IsPurchaseInvoice(model.InvoiceType);

                    // createdDetails collects the saved lines so the journal entry is built from
                    // the rows actually written.
                    var createdDetails = new List<InvoiceDetail>();
                    var costRecords = new List<Action>(); // maliyet kendi bağlantısında yazılır: fatura kaydedildikten sonra
                    foreach (var det in model.Details)
                    {
                        // Any ItemType other than "service", including null, is stored as 1.
                        var detail = new InvoiceDetail
                        {
                            InvoiceId = invoice.ID,
                            ProductId = det.ProductId,
                            ServiceId = det.ServiceId,
                            Quantity = det.Quantity,
                            Unit = !string.IsNullOrEmpty(det.Unit) ? (int?)int.Parse(det.Unit) : null,
                            UnitPrice = det.UnitPrice,
                            VatRate = det.VatRate,
                            Description = det.Description,
                            ItemType = det.ItemType == "service" ? 2 : 1
                        };

                        db.invoiceDetails.Add(detail);
                        // Saving after each line gives detail.ID a value before serial and lot
                        // movements are written against it.
                        db.SaveChanges();
                        createdDetails.Add(detail);

                        if (det.ProductId.HasValue)
                        {
                            // Movements depend only on ProductId, not ItemType. The three
                            // selection lists are read without null checks, so each must be
                            // non-null.
                            if (det.SerialIds.Count > 0 || det.NewSerialNumbers.Count > 0 || det.LotSelections.Count > 0)
                            {
                                StockHelper.SaveSerialLotMovementsForInvoice(db, detail.ID, det.ProductId.Value, invoice.WarehouseId, isIncoming, det.SerialIds, det.NewSerialNumbers, det.LotSelections);
                            }
                        }

                        // Cost records need both a product id and an ItemType of exactly
                        // "product".
                        if (det.ProductId.HasValue && det.ItemType == "product")
                        {
                            if (isPurchase)
                            {
                                string purchaseCurrencyCode = null;
                                if (invoice.Currency.HasValue)
                                {
                                    // Looks up the code of the Type 3 definition whose id matches
                                    // the invoice currency; the result stays null when no currency
                                    // is set or no row matches.
                                    purchaseCurrencyCode = db.fixedDefinitions
                                        .Where(fd => fd.Id == invoice.Currency.Value && fd.Type == 3)
                                        .Select(fd => fd.Code)
                                        .FirstOrDefault();
                                }

                                // The lambda captures this iteration's det and the tracked
                                // invoice. It runs after commit, so the invoice id is final and
                                // the costing write happens outside the rolled-back scope. A
                                // missing warehouse id is passed as 0.
                                costRecords.Add(() => StockCostingService.RecordPurchase(
                                    _connectionString,
                                    model.CompanyId,
                                    det.ProductId.Value,
                                    invoice.WarehouseId.GetValueOrDefault(),
                                    det.Quantity,
                                    det.UnitPrice,
                                    "Invoice", invoice.ID, model.InvoiceDate,
                                    purchaseCurrencyCode, invoice.ExchangeRate));
                            }
                            else if (!isIncoming)
                            {
                                // Every type that is not incoming, which includes sales, records a
                                // sale cost using quantity only, with no price.
                                costRecords.Add(() => StockCostingService.RecordSale(
                                    _connectionString,
                                    model.CompanyId,
                                    det.ProductId.Value,
                                    invoice.WarehouseId.GetValueOrDefault(),
                                    det.Quantity));
                            }
                        }
                    }

                    // DiscountValue from the model is stored as DiscountRate. Discount and expense
                    // rows are added without intermediate saves, since nothing else needs their
                    // ids.
                    foreach (var discount in model.Discounts)
                    {
                        var generalDiscount = new InvoiceGeneralDiscount
                        {
                            InvoiceId = invoice.ID,
                            Description = discount.Description,
                            DiscountType = discount.DiscountType,
                            DiscountRate = discount.DiscountValue,
                            DiscountAmount = discount.DiscountAmount
                        };
                        db.invoiceGeneralDiscounts.Add(generalDiscount);
                    }

                    foreach (var expense in model.Expenses)
                    {
                        var generalExpense = new InvoiceGeneralExpense
                        {
                            InvoiceId = invoice.ID,
                            Description = expense.Description,
                            ExpenseType = expense.ExpenseType,
                            ExpenseAmount = expense.ExpenseAmount
                        };
                        db.invoiceGeneralExpenses.Add(generalExpense);
                    }

                    db.SaveChanges();

                    var accountingService = new AccountingService(_connectionString);
                    // The journal entry uses the totals supplied by the caller, which are not
                    // recomputed from the lines here. It is built on this same context, so the
                    // following save and commit include it.
                    int? journalEntryId = accountingService.CreateFromInvoice(db, invoice, createdDetails, model.SubTotal, model.VatTotal, model.GrandTotal);

                    db.SaveChanges();
                    // Cost actions start only after commit, so a costing failure cannot undo the
                    // saved invoice and journal entry.
                    transaction.Commit();
                    costRecords.ForEach(record => record());

                    return new InvoiceSaveResult
                    {
                        Success = true,
                        InvoiceId = invoice.ID,
                        InvoiceNumber = invoice.InvoiceNumber,
                        JournalEntryId = journalEntryId
                    };
                }
                catch (Exception ex) when (transaction.UnderlyingTransaction.Connection != null) // onaydan sonra yalnız maliyet kaydı hata verebilir: fatura kayıtlı kalır, hata çağırana gider
                {
                    // Rolling back undoes the header, child rows, movements and journal changes
                    // made through this context. The error message becomes the single entry in
                    // Errors.
                    transaction.Rollback();
                    return new InvoiceSaveResult
                    {
                        Success = false,
                        Errors = new List<string> { ex.Message }
                    };
                }
            }
        }

        /// <summary>
        /// Removes one detail line and its serial and lot movements in one save, with no
        /// transaction, journal update or costing change. An unknown id does nothing.
        /// </summary>
        public void DeleteInvoiceDetail(int detailId)
        {
            using (var db = new SuiteDbContext(_connectionString))
            {
                var detail = db.invoiceDetails.Find(detailId);
                if (detail != null)
                {
                    StockHelper.DeleteSerialLotMovements(db, null, null, detailId);
                    db.invoiceDetails.Remove(detail);
                    db.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Fails early when the waybill does not exist or any invoice already points to it through
        /// SourceWaybillId. Otherwise it builds a save model and returns whatever SaveInvoice
        /// returns.
        /// </summary>
        public InvoiceSaveResult ConvertFromWaybill(int waybillId, string createdBy, int? companyId)
        {
            using (var db = new SuiteDbContext(_connectionString))
            {
                var waybill = db.waybills.AsNoTracking().FirstOrDefault(w => w.ID == waybillId);
                if (waybill == null)
                {
                    return new InvoiceSaveResult
                    {
                        Success = false,
                        Errors = new List<string> { "İrsaliye bulunamadı." }
                    };
                }

                bool alreadyConverted = db.invoices.AsNoTracking().Any(i => i.SourceWaybillId == waybillId);
                if (alreadyConverted)
                {
                    return new InvoiceSaveResult
                    {
                        Success = false,
                        Errors = new List<string> { "Bu irsaliyeden zaten fatura oluşturulmuş." }
                    };
                }

                var waybillDetails = db.waybillDetails.AsNoTracking().Where(d => d.WaybillId == waybillId).ToList();
                var waybillDiscounts = db.waybillGeneralDiscounts.AsNoTracking().Where(d => d.WaybillId == waybillId).ToList();
                var waybillExpenses = db.waybillGeneralExpenses.AsNoTracking().Where(e => e.WaybillId == waybillId).ToList();

                decimal subTotal = 0;
                decimal vatTotal = 0;
                foreach (var det in waybillDetails)
                {
                    decimal lineTotal = det.Quantity * det.UnitPrice;
                    subTotal += lineTotal;
                    vatTotal += lineTotal * det.VatRate / 100m;
                }

                decimal discountTotal = waybillDiscounts.Sum(d => d.DiscountAmount);
                decimal expenseTotal = waybillExpenses.Sum(e => e.ExpenseAmount);
                decimal grandTotal = subTotal - discountTotal + expenseTotal + vatTotal;

                // The invoice is dated today rather than with the waybill date and is saved with
                // Status 1. A companyId argument overrides the waybill's own company. The waybill
                // document type is mapped through ToInvoiceType.
                var model = new InvoiceSaveModel
                {
                    InvoiceDate = DateTime.Now.Date,
                    InvoiceType = (int)waybill.DocumentType.ToInvoiceType(),
                    FirmId = waybill.FirmId,
                    WarehouseId = waybill.WarehouseId,
                    Currency = waybill.Currency.HasValue ? waybill.Currency.Value.ToString() : null,
                    Description = waybill.Description,
                    Status = 1,
                    SourceWaybillId = waybillId,
                    CompanyId = companyId ?? waybill.CompanyId,
                    CreatedBy = createdBy,
                    SubTotal = subTotal,
                    VatTotal = vatTotal,
                    GrandTotal = grandTotal,
                    Details = waybillDetails.Select(d => new InvoiceDetailSaveModel
                    {
                        ProductId = d.ProductId,
                        ServiceId = d.ServiceId,
                        Quantity = d.Quantity,
                        Unit = d.Unit.HasValue ? d.Unit.Value.ToString() : null,
                        UnitPrice = d.UnitPrice,
                        VatRate = d.VatRate,
                        Description = d.Description,
                        ItemType = d.ItemType == 2 ? "service" : "product"
                    }).ToList(),
                    Discounts = waybillDiscounts.Select(d => new InvoiceDiscountSaveModel
                    {
                        Description = d.Description,
                        DiscountType = d.DiscountType ?? 0,
                        DiscountValue = d.DiscountRate ?? 0,
                        DiscountAmount = d.DiscountAmount
                    }).ToList(),
                    Expenses = waybillExpenses.Select(e => new InvoiceExpenseSaveModel
                    {
                        Description = e.Description,
                        ExpenseType = e.ExpenseType ?? 0,
                        ExpenseAmount = e.ExpenseAmount
                    }).ToList()
                };

                // SaveInvoice opens its own context and transaction; the context above has only
                // been read from.
                return SaveInvoice(model);
            }
        }

        /// <summary>
        /// Collects every problem instead of stopping at the first, so the caller can show all
        /// messages at once; an empty list means valid.
        /// </summary>
        public List<string> ValidateInvoice(InvoiceSaveModel model)
        {
            var errors = new List<string>();

            if (model.InvoiceDate == default(DateTime))
            {
                errors.Add("Fatura tarihi boş olamaz.");
            }

            if (!model.FirmId.HasValue || model.FirmId.Value == 0)
            {
                errors.Add("Firma seçilmelidir.");
            }

            if (!model.WarehouseId.HasValue || model.WarehouseId.Value == 0)
            {
                errors.Add("Depo seçilmelidir.");
            }

            if (model.Details == null || model.Details.Count == 0)
            {
                errors.Add("En az bir detay satırı olmalıdır.");
            }
            else
            {
                // Row numbers in the messages are 1-based. An ItemType other than "product" or
                // "service" skips both id checks but still gets the quantity and price checks.
                for (int i = 0; i < model.Details.Count; i++)
                {
                    var det = model.Details[i];
                    if (det.Quantity <= 0)
                    {
                        errors.Add(string.Format("Satır {0}: Miktar sıfırdan büyük olmalıdır.", i + 1));
                    }
                    if (det.ItemType == "product")
                    {
                        if (!det.ProductId.HasValue || det.ProductId.Value == 0)
                        {
                            errors.Add(string.Format("Satır {0}: Ürün seçilmelidir.", i + 1));
                        }
                    }
                    if (det.ItemType == "service")
                    {
                        if (!det.ServiceId.HasValue || det.ServiceId.Value == 0)
                        {
                            errors.Add(string.Format("Satır {0}: Hizmet seçilmelidir.", i + 1));
                        }
                    }
                    if (det.UnitPrice < 0)
                    {
                        errors.Add(string.Format("Satır {0}: Birim fiyat negatif olamaz.", i + 1));
                    }
                }
            }

            // Only the supplied grand total is checked; it is not compared with the lines.
            if (model.GrandTotal < 0)
            {
                errors.Add("Genel toplam negatif olamaz.");
            }

            return errors;
        }

        /// <summary>
        /// Used to set the stock direction of serial and lot movements.
        /// </summary>
        private bool IsIncomingInvoice(int invoiceType)
        {
            return invoiceType == (int)InvoiceType.Alis || invoiceType == (int)InvoiceType.SatisIade;
        }

        private bool IsPurchaseInvoice(int invoiceType)
        {
            return invoiceType == (int)InvoiceType.Alis;
        }

        /// <summary>
        /// Picks the document key and default template from the invoice type, then asks
        /// SqlServerDocumentNumberator for the next number under that key.
        /// </summary>
        private string GenerateInvoiceNumber(DateTime date, int invoiceType, int? companyId)
        {
            string documentKey;
            string defaultTemplate;
            // Satis and SatisIade share the sales sequence; every other type value falls to the
            // purchase sequence.
            switch (invoiceType)
            {
                case (int)InvoiceType.Satis:
                case (int)InvoiceType.SatisIade:
                    documentKey = "INVOICE_SALES";
                    defaultTemplate = "SFT-{YYYY}-{SEQ:6}";
                    break;
                default:
                    documentKey = "INVOICE_PURCHASE";
                    defaultTemplate = "AFT-{YYYY}-{SEQ:6}";
                    break;
            }

            var numberator = new SqlServerDocumentNumberator();
            // Sequences are kept apart per company, for example scope "COMPANY:5" for company 5,
            // or "GLOBAL" when there is none. They reset yearly based on the document date and
            // start at 1 with step 1.
            var request = new DocumentNumberRequest
            {
                DocumentKey = documentKey,
                CompanyId = companyId,
                DocumentDate = date,
                ScopeKey = companyId.HasValue ? string.Format("COMPANY:{0}", companyId.Value) : "GLOBAL",
                DefaultTemplate = defaultTemplate,
                ResetPolicy = DocumentNumberResetPolicy.Yearly,
                StartNumber = 1,
                Step = 1
            };

            var result = numberator.GetNext(_connectionString, request);
            return result.Number;
        }
    }
}
