/*
 * Records how much of each invoice is covered by a cash box movement, a bank movement or a cheque,
 * and keeps each invoice's PaidAmount and PaymentStatus in step with the sum of those allocation
 * rows. Every public method opens its own SuiteDbContext from the stored connection string and
 * disposes it before returning, so no tracked entities carry over between calls. Grand totals are
 * always recomputed from invoice lines, general expenses and general discounts, and
 * CalculateStatus turns total and paid amount into a status with a 0.01 tolerance. The
 * open-invoice queries build DTOs with remaining amounts, DistributeFIFO fills their
 * AllocateAmount in memory, and AllocatePaymentsBatch writes many allocations inside one database
 * transaction.
 */
using WelroRex.Core.Entities;
using WelroRex.Core.Interfaces;
using WelroRex.Data;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace WelroRex.Services
{
    /// <summary>
    /// Fatura ödeme eşleştirme servis implementasyonu.
    /// Invoice ↔ Payment bağlantısını yönetir ve PaymentStatus'u günceller.
    /// </summary>
    public class InvoicePaymentService : IInvoicePaymentService
    {
        /// <summary>
        /// The only state the service holds; each method builds a fresh context from it, so the
        /// service keeps no data between calls.
        /// </summary>
        private readonly string _connectionString;

        public InvoicePaymentService(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Ödeme kaynağını faturaya eşleştirir ve faturanın ödeme durumunu günceller
        /// </summary>
        public InvoicePaymentResult AllocatePayment(InvoicePaymentModel model)
        {
            // Each early return below hands back this object with exactly one message in Errors
            // and Success never set to true.
            var result = new InvoicePaymentResult();

            using (var context = new SuiteDbContext(_connectionString))
            {
                // Fatura doğrulama
                var invoice = context.invoices.Find(model.InvoiceId);
                // Stops before any other query runs, so a wrong InvoiceId costs only one lookup.
                if (invoice == null)
                {
                    result.Errors.Add("Fatura bulunamadı.");
                    return result;
                }

                // Tutar doğrulama
                if (model.Amount <= 0)
                {
                    result.Errors.Add("Eşleştirme tutarı sıfırdan büyük olmalıdır.");
                    return result;
                }

                // Fatura toplam tutarını hesapla (fatura detayları üzerinden)
                decimal grandTotal = GetInvoiceGrandTotalInternal(context, model.InvoiceId);

                // Mevcut eşleşmelerin toplamı
                decimal currentAllocated = context.invoicePayments
                    .Where(p => p.InvoiceId == model.InvoiceId)
                    .Select(p => (decimal?)p.AllocatedAmount)
                    .DefaultIfEmpty(0)
                    .Sum() ?? 0;

                // Remaining is based on the stored allocation rows, not on invoice.PaidAmount, so
                // a stale PaidAmount cannot distort the check; e.g. total 1180 with 500 already
                // allocated leaves 680.
                decimal remaining = grandTotal - currentAllocated;

                // Allows up to one cent over the remainder to absorb rounding: with 680 remaining,
                // 680.01 passes and 680.02 is rejected, so RemainingAmount in the result can end
                // at -0.01.
                if (model.Amount > remaining + 0.01m)
                {
                    result.Errors.Add(
                        string.Format("Eşleştirme tutarı ({0:N2}) kalan tutardan ({1:N2}) fazla olamaz.",
                            model.Amount, remaining));
                    return result;
                }

                // Ödeme kaynağı doğrulama
                if (!ValidateSource(context, model.SourceType, model.SourceId))
                {
                    // The source is checked only after the invoice and amount checks pass, so an
                    // invalid source is reported only for an otherwise valid request.
                    result.Errors.Add("Ödeme kaynağı bulunamadı.");
                    return result;
                }

                // Yeni eşleşme oluştur
                var invoicePayment = new InvoicePayment
                {
                    InvoiceId = model.InvoiceId,
                    SourceType = model.SourceType,
                    SourceId = model.SourceId,
                    AllocatedAmount = model.Amount,
                    AllocationDate = DateTime.Now,
                    Description = model.Description,
                    CreateDate = DateTime.Now,
                    CreatedBy = SuiteDbContext.GetActiveUserLogin?.Invoke() ?? "system"
                };

                // The new row and the invoice update are written by the single SaveChanges below,
                // so either both persist or neither does.
                context.invoicePayments.Add(invoicePayment);

                // Fatura ödeme durumunu güncelle
                decimal newPaidAmount = currentAllocated + model.Amount;
                // PaidAmount is overwritten with the freshly computed sum, which also corrects any
                // earlier drift in the stored value.
                invoice.PaidAmount = newPaidAmount;
                invoice.PaymentStatus = CalculateStatus(grandTotal, newPaidAmount);
                context.Entry(invoice).State = EntityState.Modified;

                // The one database write in this method; any failure here propagates out as an
                // exception instead of becoming an entry in Errors.
                context.SaveChanges();

                result.Success = true;
                // Read only after SaveChanges, so that a key generated by the database has been
                // filled in on the entity.
                result.InvoicePaymentId = invoicePayment.ID;
                result.NewStatus = invoice.PaymentStatus;
                result.PaidAmount = invoice.PaidAmount;
                // Uses the same grandTotal as the validation, so a value of -0.01 is possible when
                // the one-cent tolerance was used.
                result.RemainingAmount = grandTotal - newPaidAmount;
            }

            return result;
        }

        /// <summary>
        /// Ödeme eşleştirmesini kaldırır ve faturanın ödeme durumunu günceller
        /// </summary>
        public InvoicePaymentResult DeallocatePayment(int invoicePaymentId)
        {
            var result = new InvoicePaymentResult();

            using (var context = new SuiteDbContext(_connectionString))
            {
                // Looks up the allocation by its own key; the invoice is found through the row's
                // InvoiceId.
                var invoicePayment = context.invoicePayments.Find(invoicePaymentId);
                if (invoicePayment == null)
                {
                    result.Errors.Add("Ödeme eşleştirmesi bulunamadı.");
                    return result;
                }

                // If the invoice is missing, the allocation row is left in place and nothing is
                // saved.
                var invoice = context.invoices.Find(invoicePayment.InvoiceId);
                if (invoice == null)
                {
                    result.Errors.Add("İlgili fatura bulunamadı.");
                    return result;
                }

                // Eşleştirmeyi sil
                context.invoicePayments.Remove(invoicePayment);

                // Fatura toplam tutarını tekrar hesapla
                decimal grandTotal = GetInvoiceGrandTotalInternal(context, invoice.ID);

                // Kalan eşleşmelerin toplamı
                decimal currentAllocated = context.invoicePayments
                    .Where(p => p.InvoiceId == invoice.ID && p.ID != invoicePaymentId)
                    .Select(p => (decimal?)p.AllocatedAmount)
                    .DefaultIfEmpty(0)
                    .Sum() ?? 0;

                // The sum above is a database query, which still sees the row marked for removal
                // until SaveChanges runs; the explicit ID filter keeps it out. E.g. allocations of
                // 300 and 200 on a 1000 total, removing the 200, gives 300 and PartiallyPaid.
                invoice.PaidAmount = currentAllocated;
                invoice.PaymentStatus = CalculateStatus(grandTotal, currentAllocated);
                context.Entry(invoice).State = EntityState.Modified;

                // Deletes the allocation and saves the recalculated invoice together in one
                // SaveChanges call.
                context.SaveChanges();

                result.Success = true;
                result.NewStatus = invoice.PaymentStatus;
                result.PaidAmount = invoice.PaidAmount;
                result.RemainingAmount = grandTotal - currentAllocated;
            }

            return result;
        }

        /// <summary>
        /// Faturaya bağlı ödeme eşleşmelerini getirir
        /// </summary>
        public List<InvoicePayment> GetPaymentsByInvoice(int invoiceId)
        {
            // ToList runs the query while the context is still open; the returned entities are no
            // longer tracked once it is disposed.
            using (var context = new SuiteDbContext(_connectionString))
            {
                return context.invoicePayments
                    .Where(p => p.InvoiceId == invoiceId)
                    .OrderBy(p => p.AllocationDate)
                    .ToList();
            }
        }

        /// <summary>
        /// Bir ödeme kaynağına bağlı fatura eşleşmelerini getirir
        /// </summary>
        public List<InvoicePayment> GetPaymentsBySource(PaymentSourceType sourceType, int sourceId)
        {
            // Same pattern as GetPaymentsByInvoice, filtered by source type and source ID instead
            // of by invoice.
            using (var context = new SuiteDbContext(_connectionString))
            {
                return context.invoicePayments
                    .Where(p => p.SourceType == sourceType && p.SourceId == sourceId)
                    .OrderBy(p => p.AllocationDate)
                    .ToList();
            }
        }

        /// <summary>
        /// Faturanın KDV dahil toplam tutarını hesaplar
        /// </summary>
        public decimal GetInvoiceGrandTotal(int invoiceId)
        {
            // Public wrapper that gives the shared total calculation a context of its own.
            using (var context = new SuiteDbContext(_connectionString))
            {
                return GetInvoiceGrandTotalInternal(context, invoiceId);
            }
        }

        /// <summary>
        /// Faturanın ödeme durumunu yeniden hesaplar (tüm eşleştirmelerin toplamından)
        /// </summary>
        public void RecalculatePaymentStatus(int invoiceId)
        {
            // Rebuilds PaidAmount and PaymentStatus purely from the allocation rows, without
            // adding or removing any; a missing invoice is ignored silently.
            using (var context = new SuiteDbContext(_connectionString))
            {
                var invoice = context.invoices.Find(invoiceId);
                if (invoice == null) return;

                decimal grandTotal = GetInvoiceGrandTotalInternal(context, invoiceId);

                decimal paidAmount = context.invoicePayments
                    .Where(p => p.InvoiceId == invoiceId)
                    .Select(p => (decimal?)p.AllocatedAmount)
                    .DefaultIfEmpty(0)
                    .Sum() ?? 0;

                // Same recomputation as in DeallocatePayment, but over every allocation row of the
                // invoice.
                invoice.PaidAmount = paidAmount;
                invoice.PaymentStatus = CalculateStatus(grandTotal, paidAmount);
                context.Entry(invoice).State = EntityState.Modified;
                context.SaveChanges();
            }
        }

        #region Private Methods

        /// <summary>
        /// Faturanın KDV dahil toplam tutarını hesaplar (aynı context üzerinde)
        /// </summary>
        private decimal GetInvoiceGrandTotalInternal(SuiteDbContext context, int invoiceId)
        {
            // Sums only lines with ItemType 1 or 2, each as Quantity × UnitPrice × (1 +
            // VatRate/100), then adds general expenses and subtracts general discounts, both taken
            // without VAT. E.g. 2 × 100 at 18% VAT gives 236, plus a 10 expense and minus a 6
            // discount gives 240. The nullable casts make empty sets count as 0, and no rounding
            // is applied.
            return (context.invoiceDetails
                .Where(d => d.InvoiceId == invoiceId && (d.ItemType == 1 || d.ItemType == 2))
                .Select(d => (decimal?)(d.Quantity * d.UnitPrice * (1 + d.VatRate / 100)))
                .DefaultIfEmpty(0)
                .Sum() ?? 0)
                + (context.invoiceGeneralExpenses.Where(x => x.InvoiceId == invoiceId).Sum(x => (decimal?)x.ExpenseAmount) ?? 0)
                - (context.invoiceGeneralDiscounts.Where(x => x.InvoiceId == invoiceId).Sum(x => (decimal?)x.DiscountAmount) ?? 0);
        }

        /// <summary>
        /// Ödeme durumunu hesaplar
        /// </summary>
        private PaymentStatus CalculateStatus(decimal grandTotal, decimal paidAmount)
        {
            // Checked first, so an invoice with a zero or negative total counts as Paid even when
            // nothing has been allocated.
            if (grandTotal <= 0)
                return PaymentStatus.Paid;

            // Zero or negative payments on a positive total always mean Unpaid.
            if (paidAmount <= 0)
                return PaymentStatus.Unpaid;

            // 0.01 TL tolerans — yuvarlama farkları için
            if (paidAmount >= grandTotal - 0.01m)
                return PaymentStatus.Paid;

            // For a total of 1000, a paid amount of 999.99 counts as Paid above, while 999.98
            // falls through to PartiallyPaid.
            return PaymentStatus.PartiallyPaid;
        }

        /// <summary>
        /// Ödeme kaynağının var olduğunu doğrular
        /// </summary>
        private bool ValidateSource(SuiteDbContext context, PaymentSourceType sourceType, int sourceId)
        {
            // Only these three source types are recognised, and any other value returns false.
            // Each one needs only a row with the given ID in the matching table.
            switch (sourceType)
            {
                case PaymentSourceType.CashBox:
                    return context.cashBoxMovements.Any(x => x.ID == sourceId);
                case PaymentSourceType.Bank:
                    return context.bankMovements.Any(x => x.ID == sourceId);
                case PaymentSourceType.Cheque:
                    return context.cheques.Any(x => x.ID == sourceId);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Firmanın açık (ödenmemiş / kısmi ödenmiş) faturalarını getirir.
        /// isSales=true → Satış faturaları (ticari iade payment üretmez)
        /// isSales=false → Alış faturaları (ticari iade payment üretmez)
        /// </summary>
        public List<OpenInvoiceDto> GetOpenInvoicesByFirm(int firmId, int companyId, bool isSales)
        {
            // Builds DTOs only; nothing is written to the database.
            using (var context = new SuiteDbContext(_connectionString))
            {
                // isSales chooses between the Satis/SatisIade pair and the Alis/AlisIade pair of
                // invoice types.
                InvoiceType[] invoiceTypes = isSales
                    ? new[] { InvoiceType.Satis, InvoiceType.SatisIade }
                    : new[] { InvoiceType.Alis, InvoiceType.AlisIade };

                // The stored PaymentStatus acts only as a first filter in the database; each
                // remaining invoice is checked again against freshly computed amounts in the loop
                // below.
                var invoices = context.invoices
                    .Where(i => i.FirmId == firmId
                             && i.CompanyId == companyId
                             && i.Status == true
                             && i.PaymentStatus != PaymentStatus.Paid
                             && invoiceTypes.Contains(i.InvoiceType))
                    .OrderBy(i => i.InvoiceDate)
                    .ThenBy(i => i.ID)
                    .ToList();

                var result = new List<OpenInvoiceDto>();

                foreach (var inv in invoices)
                {
                    // Invoices with a zero or negative total are skipped here; CalculateStatus
                    // would rate them Paid anyway.
                    decimal grandTotal = GetInvoiceGrandTotalInternal(context, inv.ID);
                    if (grandTotal <= 0)
                        continue;

                    decimal paidAmount = context.invoicePayments
                        .Where(p => p.InvoiceId == inv.ID)
                        .Select(p => (decimal?)p.AllocatedAmount)
                        .DefaultIfEmpty(0)
                        .Sum() ?? 0;

                    // Remainders of one cent or less are treated as settled, matching the
                    // tolerance in CalculateStatus.
                    decimal remaining = grandTotal - paidAmount;
                    if (remaining <= 0.01m)
                        continue;

                    // The due date is the invoice date plus PaymentDueDays when that value is
                    // positive; e.g. 30 days moves it a month ahead. A null, zero or negative
                    // value leaves it at the invoice date.
                    DateTime dueDate = inv.InvoiceDate;
                    if (inv.PaymentDueDays.HasValue && inv.PaymentDueDays.Value > 0)
                        dueDate = inv.InvoiceDate.AddDays(inv.PaymentDueDays.Value);

                    result.Add(new OpenInvoiceDto
                    {
                        InvoiceId = inv.ID,
                        InvoiceNumber = inv.InvoiceNumber,
                        InvoiceDate = inv.InvoiceDate,
                        DueDate = dueDate,
                        InvoiceType = inv.InvoiceType,
                        GrandTotal = grandTotal,
                        PaidAmount = paidAmount,
                        RemainingAmount = remaining,
                        AllocateAmount = 0
                    });
                }

                // The final order is by due date, then by invoice date; because LINQ's OrderBy is
                // stable, ties keep the ID order set by the query.
                return result
                    .OrderBy(x => x.DueDate)
                    .ThenBy(x => x.InvoiceDate)
                    .ToList();
            }
        }

        /// <summary>
        /// Açık faturaları getirir — ancak belirtilen ödeme kaynağına ait eşleşmeleri
        /// "ödenmiş" gibi göstermez. Edit modunda mevcut tahsilat/tediye'nin eşleştiği
        /// faturalar da listeye dahil edilir ve gerçek kalan tutarları gösterilir.
        ///
        /// SQL-EF uyumluluğu için LINQ komposizyonu kullanılır — Where içinde expression
        /// parametrelerini dışarıda materialize edip Contains ile kontrol edilir.
        /// </summary>
        public List<OpenInvoiceDto> GetOpenInvoicesByFirmExcludingSource(
            int firmId, int companyId, bool isSales,
            PaymentSourceType excludeSourceType, int excludeSourceId)
        {
            using (var context = new SuiteDbContext(_connectionString))
            {
                // Chooses the same invoice-type pairs as GetOpenInvoicesByFirm; the query that
                // follows also brings back invoices that count as Paid only because of the
                // excluded source.
                InvoiceType[] invoiceTypes = isSales
                    ? new[] { InvoiceType.Satis, InvoiceType.SatisIade }
                    : new[] { InvoiceType.Alis, InvoiceType.AlisIade };

                // Excluded kaynağa ait eşleşmelerin fatura ID'lerini pre-compute et
                var excludedInvoiceIds = context.invoicePayments
                    .Where(p => p.SourceType == excludeSourceType && p.SourceId == excludeSourceId)
                    .Select(p => p.InvoiceId)
                    .Distinct()
                    .ToList();

                // Status filter: standart faturalar + excluded faturalar (eşleştiği halde FullPaid gözüken)
                var invoices = context.invoices
                    .Where(i => i.FirmId == firmId
                             && i.CompanyId == companyId
                             && i.Status == true
                             && invoiceTypes.Contains(i.InvoiceType)
                             && (i.PaymentStatus != PaymentStatus.Paid
                                 || excludedInvoiceIds.Contains(i.ID)))
                    .OrderBy(i => i.InvoiceDate)
                    .ThenBy(i => i.ID)
                    .ToList();

                // Each invoice costs three more queries: its total, the allocations from other
                // sources, and the allocation from the excluded source.
                var result = new List<OpenInvoiceDto>();

                foreach (var inv in invoices)
                {
                    decimal grandTotal = GetInvoiceGrandTotalInternal(context, inv.ID);
                    if (grandTotal <= 0) continue;

                    // ⭐ Gerçek kalan: excluded kaynak hariç diğer tüm eşleşmelerin toplamı
                    decimal actualOtherAllocated = context.invoicePayments
                        .Where(p => p.InvoiceId == inv.ID
                            && !(p.SourceType == excludeSourceType && p.SourceId == excludeSourceId))
                        .Select(p => (decimal?)p.AllocatedAmount)
                        .DefaultIfEmpty(0)
                        .Sum() ?? 0;

                    // E.g. a 1000 total with 300 from other sources and 700 from the excluded
                    // source is stored as Paid, but it is listed here with PaidAmount 300,
                    // RemainingAmount 700 and AllocateAmount 700.
                    decimal actualRemaining = grandTotal - actualOtherAllocated;
                    // If other sources alone already cover the invoice, it is dropped even when
                    // the excluded source also has an allocation on it.
                    if (actualRemaining <= 0.01m) continue;

                    // Bu fatura EXCLUDED source ile eşleşti mi? AllocateAmount öner
                    decimal excludedAlloc = context.invoicePayments
                        .Where(p => p.InvoiceId == inv.ID
                            && p.SourceType == excludeSourceType && p.SourceId == excludeSourceId)
                        .Select(p => (decimal?)p.AllocatedAmount)
                        .DefaultIfEmpty(0)
                        .Sum() ?? 0;

                    // Same due-date rule as in GetOpenInvoicesByFirm.
                    DateTime dueDate = inv.InvoiceDate;
                    if (inv.PaymentDueDays.HasValue && inv.PaymentDueDays.Value > 0)
                        dueDate = inv.InvoiceDate.AddDays(inv.PaymentDueDays.Value);

                    result.Add(new OpenInvoiceDto
                    {
                        InvoiceId = inv.ID,
                        InvoiceNumber = inv.InvoiceNumber,
                        InvoiceDate = inv.InvoiceDate,
                        DueDate = dueDate,
                        InvoiceType = inv.InvoiceType,
                        GrandTotal = grandTotal,
                        PaidAmount = actualOtherAllocated,
                        RemainingAmount = actualRemaining,
                        AllocateAmount = excludedAlloc
                    });
                }

                return result
                    .OrderBy(x => x.DueDate)
                    .ThenBy(x => x.InvoiceDate)
                    .ToList();
            }
        }

        /// <summary>
        /// Girilen tutarı FIFO olarak faturalara dağıtır.
        /// dueDate sırasına göre sırayla kapatır, kalan faturalara dokunmaz.
        /// Ticari iade faturalar da dahil edilir (Key editlenebilir).
        /// </summary>
        public List<OpenInvoiceDto> DistributeFIFO(List<OpenInvoiceDto> openInvoices, decimal amount)
        {
            // Changes the AllocateAmount of the given DTOs in place and overwrites any earlier
            // value; an amount of zero or less sets every AllocateAmount to 0.
            decimal remaining = amount;

            // DueDate'e göre sırala (FIFO: en eski vade önce)
            var sorted = openInvoices.OrderBy(x => x.DueDate).ThenBy(x => x.InvoiceDate).ToList();

            // Walks a sorted copy of the list that holds the same objects, so changes made here
            // show up in the caller's list. E.g. 500 spread over remainders of 300 and then 400
            // gives 300 and 200.
            foreach (var inv in sorted)
            {
                // Once the amount is used up, later invoices are set to zero explicitly rather
                // than left with their old value.
                if (remaining <= 0)
                {
                    inv.AllocateAmount = 0;
                    continue;
                }

                decimal invRemaining = inv.RemainingAmount;

                // When the amount covers the whole remainder, the invoice is closed and the rest
                // moves on to the next invoice.
                if (remaining >= invRemaining)
                {
                    inv.AllocateAmount = invRemaining;
                    remaining -= invRemaining;
                }
                else
                {
                    inv.AllocateAmount = remaining;
                    remaining = 0;
                }
            }

            // Returns the list in its original order; the FIFO order was used only to decide the
            // amounts.
            return openInvoices;
        }

        /// <summary>
        /// Toplu eşleştirme: Birden fazla ödemeyi tek transaction'da eşleştirir.
        /// </summary>
        public BatchAllocationResult AllocatePaymentsBatch(List<InvoicePaymentModel> models)
        {
            // Unlike AllocatePayment, problems in single models are reported in Errors or skipped,
            // and processing goes on with the next model.
            var result = new BatchAllocationResult();

            // A null or empty list counts as success and never opens a context.
            if (models == null || models.Count == 0)
            {
                result.Success = true;
                return result;
            }

            using (var context = new SuiteDbContext(_connectionString))
            {
                // The explicit transaction puts every allocation and invoice update into one unit
                // that can be rolled back if an exception occurs.
                using (var transaction = context.Database.BeginTransaction())
                {
                    try
                    {
                        foreach (var model in models)
                        {
                            // Non-positive amounts are skipped without an error, but they still
                            // enter the total at the end, where a negative one lowers
                            // UnallocatedAmount.
                            if (model.Amount <= 0) continue;

                            var invoice = context.invoices.Find(model.InvoiceId);
                            if (invoice == null)
                            {
                                // A missing invoice is recorded and skipped, and the other models
                                // are still saved and committed; Success then ends up false even
                                // though rows were written.
                                result.Errors.Add($"Fatura bulunamadı: ID={model.InvoiceId}");
                                continue;
                            }

                            decimal grandTotal = GetInvoiceGrandTotalInternal(context, model.InvoiceId);
                            decimal currentAllocated = context.invoicePayments
                                .Where(p => p.InvoiceId == model.InvoiceId)
                                .Select(p => (decimal?)p.AllocatedAmount)
                                .DefaultIfEmpty(0)
                                .Sum() ?? 0;

                            // Rows added in earlier passes of this loop are not saved yet, so they
                            // are read from the change tracker. E.g. two models of 600 against a
                            // 1000 total: the second sees 600 pending and receives 400.
                            currentAllocated += context.ChangeTracker.Entries<InvoicePayment>()
                                .Where(e => e.State == EntityState.Added && e.Entity.InvoiceId == model.InvoiceId)
                                .Sum(e => (decimal?)e.Entity.AllocatedAmount) ?? 0;

                            decimal remaining = grandTotal - currentAllocated;
                            // Together with the clamp two lines below, over-requests are trimmed
                            // to the remainder instead of rejected: with 400 remaining, 600
                            // becomes Min(600, 400.01) and then 400.
                            decimal allocAmount = Math.Min(model.Amount, remaining + 0.01m);

                            // An invoice that is already fully covered is skipped without an
                            // error, and its amount is counted as unallocated.
                            if (allocAmount <= 0) continue;
                            if (allocAmount > remaining) allocAmount = remaining;

                            var ip = new InvoicePayment
                            {
                                InvoiceId = model.InvoiceId,
                                SourceType = model.SourceType,
                                SourceId = model.SourceId,
                                AllocatedAmount = allocAmount,
                                AllocationDate = DateTime.Now,
                                Description = model.Description,
                                CreateDate = DateTime.Now,
                                CreatedBy = SuiteDbContext.GetActiveUserLogin?.Invoke() ?? "system"
                            };
                            context.invoicePayments.Add(ip);

                            decimal newPaidAmount = currentAllocated + allocAmount;
                            // Find returns the same tracked invoice when an InvoiceId appears
                            // again, so later passes build on this updated PaidAmount.
                            invoice.PaidAmount = newPaidAmount;
                            invoice.PaymentStatus = CalculateStatus(grandTotal, newPaidAmount);
                            context.Entry(invoice).State = EntityState.Modified;

                            result.AllocatedCount++;
                            result.TotalAllocated += allocAmount;
                        }

                        // A single SaveChanges writes all new rows and invoice updates, and Commit
                        // makes them permanent together.
                        context.SaveChanges();
                        transaction.Commit();

                        // UnallocatedAmount covers the full requested total minus what was placed,
                        // including skipped, trimmed and missing-invoice amounts.
                        decimal total = models.Sum(m => m.Amount);
                        result.UnallocatedAmount = total - result.TotalAllocated;
                        result.Success = result.Errors.Count == 0;
                    }
                    catch (Exception ex)
                    {
                        // Every change in the batch is rolled back; AllocatedCount and
                        // TotalAllocated still hold the values counted before the exception.
                        transaction.Rollback();
                        result.Success = false;
                        result.Errors.Add("Toplu eşleştirme hatası: " + ex.Message);
                    }
                }
            }

            return result;
        }

        #endregion
    }
}
