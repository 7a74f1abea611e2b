/*
 * Records consignment receipts with their product lines, and deliveries that draw quantities down
 * from those receipt lines, using a fresh SuiteDbContext per public call. Each save validates the
 * model first, then runs one database transaction that writes the header, replaces its lines and
 * commits, or rolls back and returns the exception message as an error. A receipt's Status is
 * recalculated by UpdateReceiptStatus whenever a delivery is saved or deleted, by comparing total
 * delivered against total received. Receipts that have any delivery cannot be edited, cancelled or
 * deleted, so deliveries must be removed first. When the caller leaves a slip number blank, it is
 * taken from the document numerator, with a time-based fallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using WelroRex.Core.Interfaces;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Core.Numbering;

namespace WelroRex.Business.Services
{
    public class EmanetService : IEmanetService
    {
        /// <summary>
        /// Each method builds its own context from this string, and the slip-number helpers pass it
        /// to the numerator, so no context or connection is shared between calls.
        /// </summary>
        private readonly string _connectionString;

        public EmanetService(string connectionString)
        {
            _connectionString = connectionString;
        }

        // ---------------------------
        // LOAD
        // ---------------------------
        public ConsignmentReceiptLoadResult LoadReceipt(int receiptId)
        {
            // Queries use AsNoTracking because the entities are only returned to the caller and
            // are never saved through this short-lived context.
            using (var context = new SuiteDbContext(_connectionString))
            {
                var receipt = context.consignmentReceipts.AsNoTracking()
                    .FirstOrDefault(r => r.ID == receiptId);
                // An unknown ID gives null rather than an empty result, so callers must null-check
                // before reading Receipt or Lines.
                if (receipt == null) return null;

                var lines = context.consignmentReceiptLines.AsNoTracking()
                    .Where(l => l.ConsignmentReceiptId == receiptId)
                    .ToList();

                // A receipt with no lines still loads, with an empty Lines list.
                return new ConsignmentReceiptLoadResult
                {
                    Receipt = receipt,
                    Lines = lines
                };
            }
        }

        public ConsignmentDeliveryLoadResult LoadDelivery(int deliveryId)
        {
            using (var context = new SuiteDbContext(_connectionString))
            {
                var delivery = context.consignmentDeliveries.AsNoTracking()
                    .FirstOrDefault(d => d.ID == deliveryId);
                if (delivery == null) return null;

                var lines = context.consignmentDeliveryLines.AsNoTracking()
                    .Where(l => l.ConsignmentDeliveryId == deliveryId)
                    .ToList();

                // The parent receipt is loaded too, so callers can compare delivered quantities
                // against received ones; it is null if the receipt row is missing.
                var receipt = context.consignmentReceipts.AsNoTracking()
                    .FirstOrDefault(r => r.ID == delivery.ConsignmentReceiptId);

                return new ConsignmentDeliveryLoadResult
                {
                    Delivery = delivery,
                    Lines = lines,
                    Receipt = receipt
                };
            }
        }

        // ---------------------------
        // SAVE (Kabul Fişi)
        // ---------------------------
        public ConsignmentSaveResult SaveReceipt(ConsignmentReceiptSaveModel model)
        {
            // Validation runs before any connection or transaction is opened, so a model with
            // errors never touches the database.
            var validationErrors = ValidateReceipt(model);
            if (validationErrors.Count > 0)
                return new ConsignmentSaveResult { Success = false, Errors = validationErrors };

            using (var context = new SuiteDbContext(_connectionString))
            {
                using (var transaction = context.Database.BeginTransaction())
                {
                    try
                    {
                        ConsignmentReceipt receipt;
                        // A null or zero ReceiptId both mean "create"; any other value must match
                        // an existing receipt.
                        bool isNew = !model.ReceiptId.HasValue || model.ReceiptId.Value == 0;

                        if (isNew)
                        {
                            var slipNo = model.SlipNo;
                            // A blank or whitespace slip number is replaced by a generated one; a
                            // caller-supplied number is stored as given.
                            if (string.IsNullOrWhiteSpace(slipNo))
                                slipNo = GenerateReceiptSlipNo(model.ReceiptDate, model.CompanyId);

                            // New receipts always start as Waiting, whatever the model holds; only
                            // delivery saves and deletes move the status later.
                            receipt = new ConsignmentReceipt
                            {
                                SlipNo = slipNo,
                                ReceiptDate = model.ReceiptDate,
                                DueDate = model.DueDate,
                                FirmId = model.FirmId,
                                InvoiceId = model.InvoiceId,
                                Status = ConsignmentStatus.Waiting,
                                Notes = model.Notes,
                                CompanyId = model.CompanyId,
                                CreateDate = DateTime.Now,
                                CreatedBy = model.CreatedBy
                            };
                            context.consignmentReceipts.Add(receipt);
                        }
                        else
                        {
                            // Find returns a tracked entity, so the property assignments below are
                            // written by the following SaveChanges.
                            receipt = context.consignmentReceipts.Find(model.ReceiptId.Value);
                            // This throw is caught by the catch below, which rolls back and
                            // reports the message as a failed result.
                            if (receipt == null)
                                throw new InvalidOperationException(string.Format("Consignment receipt not found: ID={0}", model.ReceiptId.Value));

                            // Returning here leaves the transaction uncommitted; nothing has been
                            // written yet, and disposing it ends it.
                            if (receipt.Status == ConsignmentStatus.Completed)
                                return new ConsignmentSaveResult
                                {
                                    Success = false,
                                    Errors = new List<string> { "Tamamlanmış fiş düzenlenemez." }
                                };

                            // Teslim fişleri varsa düzenlenemez
                            if (context.consignmentDeliveries.Any(d => d.ConsignmentReceiptId == receipt.ID))
                                return new ConsignmentSaveResult
                                {
                                    Success = false,
                                    Errors = new List<string> { "Teslim fişi bulunan kabul fişi düzenlenemez. Önce teslim fişlerini siliniz." }
                                };

                            // SlipNo, CompanyId and Status are not copied on edit, so they keep
                            // the values set at creation or by status updates.
                            receipt.ReceiptDate = model.ReceiptDate;
                            receipt.DueDate = model.DueDate;
                            receipt.FirmId = model.FirmId;
                            receipt.InvoiceId = model.InvoiceId;
                            receipt.Notes = model.Notes;
                            receipt.UpdateDate = DateTime.Now;
                            receipt.UpdatedBy = model.UpdatedBy;
                        }

                        // Saving the header first makes receipt.ID available from the insert
                        // before the new lines copy it into ConsignmentReceiptId.
                        context.SaveChanges();

                        // On edit, every existing line is deleted and the model's lines are
                        // inserted as new rows with new IDs; this is only allowed because the
                        // delivery check above ensures no delivery line refers to the old receipt
                        // lines.
                        if (!isNew)
                        {
                            // Eski satırları sil
                            var oldLines = context.consignmentReceiptLines.Where(l => l.ConsignmentReceiptId == receipt.ID).ToList();
                            context.consignmentReceiptLines.RemoveRange(oldLines);
                            context.SaveChanges();
                        }

                        // Yeni satırları ekle
                        foreach (var lineModel in model.Lines)
                        {
                            // Each model line becomes one row, with no merging of duplicate
                            // products; the ID from any earlier load is not reused.
                            var line = new ConsignmentReceiptLine
                            {
                                ConsignmentReceiptId = receipt.ID,
                                ProductId = lineModel.ProductId,
                                ReceivedQty = lineModel.ReceivedQty,
                                UnitId = lineModel.UnitId,
                                Notes = lineModel.Notes
                            };
                            context.consignmentReceiptLines.Add(line);
                        }

                        // Header, old-line deletions and new lines all commit together, so a
                        // failure at any step leaves the receipt as it was before the call.
                        context.SaveChanges();
                        transaction.Commit();

                        return new ConsignmentSaveResult { Success = true, SavedId = receipt.ID };
                    }
                    catch (Exception ex)
                    {
                        // Any exception, including the not-found one above, undoes every
                        // SaveChanges of this call, and only its message is returned to the
                        // caller.
                        transaction.Rollback();
                        return new ConsignmentSaveResult
                        {
                            Success = false,
                            Errors = new List<string> { ex.Message }
                        };
                    }
                }
            }
        }

        // ---------------------------
        // SAVE (Teslim Fişi)
        // ---------------------------
        public ConsignmentSaveResult SaveDelivery(ConsignmentDeliverySaveModel model)
        {
            // ValidateDelivery also checks remaining quantities against the database, so this call
            // can reject the save before the transaction opens.
            var validationErrors = ValidateDelivery(model);
            if (validationErrors.Count > 0)
                return new ConsignmentSaveResult { Success = false, Errors = validationErrors };

            using (var context = new SuiteDbContext(_connectionString))
            {
                using (var transaction = context.Database.BeginTransaction())
                {
                    try
                    {
                        ConsignmentDelivery delivery;
                        // Same rule as for receipts: null or zero DeliveryId creates a new
                        // delivery.
                        bool isNew = !model.DeliveryId.HasValue || model.DeliveryId.Value == 0;

                        if (isNew)
                        {
                            var slipNo = model.SlipNo;
                            if (string.IsNullOrWhiteSpace(slipNo))
                                slipNo = GenerateDeliverySlipNo(model.DeliveryDate, model.CompanyId);

                            delivery = new ConsignmentDelivery
                            {
                                SlipNo = slipNo,
                                DeliveryDate = model.DeliveryDate,
                                ConsignmentReceiptId = model.ConsignmentReceiptId,
                                ReceivedBy = model.ReceivedBy,
                                Notes = model.Notes,
                                CompanyId = model.CompanyId,
                                CreateDate = DateTime.Now,
                                CreatedBy = model.CreatedBy
                            };
                            context.consignmentDeliveries.Add(delivery);
                        }
                        else
                        {
                            // When editing, ConsignmentReceiptId is not reassigned, so a delivery
                            // stays linked to the receipt it was created for.
                            delivery = context.consignmentDeliveries.Find(model.DeliveryId.Value);
                            if (delivery == null)
                                throw new InvalidOperationException(string.Format("Consignment delivery not found: ID={0}", model.DeliveryId.Value));

                            delivery.DeliveryDate = model.DeliveryDate;
                            delivery.ReceivedBy = model.ReceivedBy;
                            delivery.Notes = model.Notes;
                            delivery.UpdateDate = DateTime.Now;
                            delivery.UpdatedBy = model.UpdatedBy;
                        }

                        // Saving here assigns delivery.ID for a new delivery before the lines
                        // reference it.
                        context.SaveChanges();

                        // Editing a delivery replaces all its lines, which matches
                        // ValidateDelivery excluding this delivery's own lines when it computes
                        // what is still available.
                        if (!isNew)
                        {
                            // Eski satırları sil
                            var oldLines = context.consignmentDeliveryLines.Where(l => l.ConsignmentDeliveryId == delivery.ID).ToList();
                            context.consignmentDeliveryLines.RemoveRange(oldLines);
                            context.SaveChanges();
                        }

                        // Yeni satırları ekle (sadece teslim miktarı > 0 olanlar)
                        foreach (var lineModel in model.Lines.Where(l => l.DeliveredQty > 0))
                        {
                            var line = new ConsignmentDeliveryLine
                            {
                                ConsignmentDeliveryId = delivery.ID,
                                ConsignmentReceiptLineId = lineModel.ConsignmentReceiptLineId,
                                DeliveredQty = lineModel.DeliveredQty
                            };
                            context.consignmentDeliveryLines.Add(line);
                        }

                        // Lines must be saved before the status update, because
                        // UpdateReceiptStatus reads delivery lines from the database and would
                        // otherwise miss them.
                        context.SaveChanges();

                        // Kabul fişi durumunu güncelle
                        UpdateReceiptStatus(context, model.ConsignmentReceiptId);
                        context.SaveChanges();

                        transaction.Commit();

                        return new ConsignmentSaveResult { Success = true, SavedId = delivery.ID };
                    }
                    catch (Exception ex)
                    {
                        transaction.Rollback();
                        return new ConsignmentSaveResult
                        {
                            Success = false,
                            Errors = new List<string> { ex.Message }
                        };
                    }
                }
            }
        }

        // ---------------------------
        // CANCEL
        // ---------------------------
        public ConsignmentSaveResult CancelReceipt(int receiptId, string updatedBy)
        {
            // Cancelling is a single update with one SaveChanges, so it runs without an explicit
            // transaction.
            using (var context = new SuiteDbContext(_connectionString))
            {
                var receipt = context.consignmentReceipts.Find(receiptId);
                if (receipt == null)
                    return new ConsignmentSaveResult { Success = false, Errors = new List<string> { "Fiş bulunamadı." } };

                // Teslim fişleri varsa iptal edilemez
                var hasDeliveries = context.consignmentDeliveries.Any(d => d.ConsignmentReceiptId == receiptId);
                // A receipt with any delivery is refused, so a cancelled receipt never has
                // deliveries.
                if (hasDeliveries)
                    return new ConsignmentSaveResult
                    {
                        Success = false,
                        Errors = new List<string> { "Teslim fişi bulunan kabul fişi iptal edilemez. Önce teslim fişlerini siliniz." }
                    };

                // Cancelled is final for status purposes: UpdateReceiptStatus returns early for
                // cancelled receipts, and HasOpenConsignment treats them as closed.
                receipt.Status = ConsignmentStatus.Cancelled;
                receipt.UpdateDate = DateTime.Now;
                receipt.UpdatedBy = updatedBy;
                context.SaveChanges();

                return new ConsignmentSaveResult { Success = true, SavedId = receiptId };
            }
        }

        public ConsignmentSaveResult DeleteReceipt(int receiptId)
        {
            using (var context = new SuiteDbContext(_connectionString))
            {
                using (var transaction = context.Database.BeginTransaction())
                {
                    try
                    {
                        var receipt = context.consignmentReceipts.Find(receiptId);
                        // Returning here, like the delivery check below, leaves the transaction
                        // uncommitted with nothing written.
                        if (receipt == null)
                            return new ConsignmentSaveResult { Success = false, Errors = new List<string> { "Fiş bulunamadı." } };

                        // Teslim fişleri varsa silinemez
                        var hasDeliveries = context.consignmentDeliveries.Any(d => d.ConsignmentReceiptId == receiptId);
                        if (hasDeliveries)
                            return new ConsignmentSaveResult
                            {
                                Success = false,
                                Errors = new List<string> { "Teslim fişi bulunan kabul fişi silinemez. Önce teslim fişlerini siliniz." }
                            };

                        // Satırları sil
                        var lines = context.consignmentReceiptLines.Where(l => l.ConsignmentReceiptId == receiptId).ToList();
                        context.consignmentReceiptLines.RemoveRange(lines);
                        context.SaveChanges();

                        // Fişi sil
                        context.consignmentReceipts.Remove(receipt);
                        context.SaveChanges();

                        // Both deletions commit together; if removing the header fails, the line
                        // deletions are rolled back too.
                        transaction.Commit();
                        return new ConsignmentSaveResult { Success = true, SavedId = receiptId };
                    }
                    catch (Exception ex)
                    {
                        transaction.Rollback();
                        return new ConsignmentSaveResult
                        {
                            Success = false,
                            Errors = new List<string> { ex.Message }
                        };
                    }
                }
            }
        }

        /// <summary>
        /// The updatedBy argument is not written anywhere, because the delivery row is removed and
        /// the receipt status update sets only UpdateDate.
        /// </summary>
        public ConsignmentSaveResult DeleteDelivery(int deliveryId, string updatedBy)
        {
            using (var context = new SuiteDbContext(_connectionString))
            {
                using (var transaction = context.Database.BeginTransaction())
                {
                    try
                    {
                        var delivery = context.consignmentDeliveries.Find(deliveryId);
                        if (delivery == null)
                            return new ConsignmentSaveResult { Success = false, Errors = new List<string> { "Fiş bulunamadı." } };

                        // The receipt ID is kept before the delivery is removed, because it is
                        // needed afterwards for the status recalculation and as the returned
                        // SavedId.
                        var receiptId = delivery.ConsignmentReceiptId;

                        // Satırları sil
                        var lines = context.consignmentDeliveryLines.Where(l => l.ConsignmentDeliveryId == deliveryId).ToList();
                        // Lines and header are removed in one SaveChanges; Entity Framework orders
                        // the deletes so the lines go before their header.
                        context.consignmentDeliveryLines.RemoveRange(lines);

                        context.consignmentDeliveries.Remove(delivery);
                        context.SaveChanges();

                        // Kabul fişi durumunu güncelle
                        UpdateReceiptStatus(context, receiptId);
                        context.SaveChanges();

                        transaction.Commit();
                        // SavedId here is the receipt ID, not the deleted delivery's ID, so
                        // callers can reload the affected receipt.
                        return new ConsignmentSaveResult { Success = true, SavedId = receiptId };
                    }
                    catch (Exception ex)
                    {
                        transaction.Rollback();
                        return new ConsignmentSaveResult
                        {
                            Success = false,
                            Errors = new List<string> { ex.Message }
                        };
                    }
                }
            }
        }

        // ---------------------------
        // QUERY
        // ---------------------------
        public decimal GetDeliveredQty(int receiptLineId)
        {
            using (var context = new SuiteDbContext(_connectionString))
            {
                // The cast to decimal? lets Sum return null when there are no delivery lines,
                // which ?? turns into 0 instead of failing on an empty set.
                return context.consignmentDeliveryLines
                    .Where(l => l.ConsignmentReceiptLineId == receiptLineId)
                    .Sum(l => (decimal?)l.DeliveredQty) ?? 0;
            }
        }

        public bool HasOpenConsignment(int invoiceId)
        {
            using (var context = new SuiteDbContext(_connectionString))
            {
                // A receipt counts as open when its status is neither Completed nor Cancelled;
                // deleted receipts no longer exist and so are never counted.
                return context.consignmentReceipts
                    .Any(r => r.InvoiceId == invoiceId
                        && r.Status != ConsignmentStatus.Completed
                        && r.Status != ConsignmentStatus.Cancelled);
            }
        }

        // ---------------------------
        // VALIDATE
        // ---------------------------
        public List<string> ValidateReceipt(ConsignmentReceiptSaveModel model)
        {
            var errors = new List<string>();

            // All checks run and their messages accumulate, so the caller gets every problem at
            // once rather than only the first.
            if (model.FirmId <= 0)
                errors.Add("Firma seçilmelidir.");

            if (model.ReceiptDate == default(DateTime))
                errors.Add("Kabul tarihi girilmelidir.");

            if (model.Lines == null || model.Lines.Count == 0)
                errors.Add("En az bir ürün kalemi girilmelidir.");
            else
            {
                // Messages are added per line, so three lines without a product produce the same
                // message three times.
                foreach (var line in model.Lines)
                {
                    if (line.ProductId <= 0)
                        errors.Add("Tüm kalemlerde ürün seçilmelidir.");
                    if (line.ReceivedQty <= 0)
                        errors.Add("Tüm kalemlerde kabul miktarı sıfırdan büyük olmalıdır.");
                }
            }

            return errors;
        }

        public List<string> ValidateDelivery(ConsignmentDeliverySaveModel model)
        {
            var errors = new List<string>();

            if (model.ConsignmentReceiptId <= 0)
                errors.Add("Kabul fişi seçilmelidir.");

            if (model.DeliveryDate == default(DateTime))
                errors.Add("Teslim tarihi girilmelidir.");

            // Lines that are present but all zero fail here, matching SaveDelivery, which would
            // otherwise insert no lines.
            if (model.Lines == null || !model.Lines.Any(l => l.DeliveredQty > 0))
                errors.Add("En az bir ürün için teslim miktarı girilmelidir.");

            // Without lines there is nothing to check against stock, so the other errors are
            // returned without opening a context.
            if (model.Lines == null)
                return errors;

            // Kalan miktar kontrolü
            using (var context = new SuiteDbContext(_connectionString))
            {
                foreach (var lineModel in model.Lines.Where(l => l.DeliveredQty > 0))
                {
                    var receiptLine = context.consignmentReceiptLines.AsNoTracking()
                        .FirstOrDefault(l => l.ID == lineModel.ConsignmentReceiptLineId);
                    // A line pointing to a receipt line that does not exist is skipped here
                    // without an error.
                    if (receiptLine == null) continue;

                    // When editing, this delivery's own earlier lines are excluded so its old
                    // quantities are not counted twice against the new ones.
                    var alreadyDelivered = context.consignmentDeliveryLines.AsNoTracking()
                        .Where(dl => dl.ConsignmentReceiptLineId == lineModel.ConsignmentReceiptLineId
                            && (!model.DeliveryId.HasValue || dl.ConsignmentDeliveryId != model.DeliveryId.Value))
                        .Sum(dl => (decimal?)dl.DeliveredQty) ?? 0;

                    // Example: received 10, other deliveries total 6, so remaining is 4; entering
                    // 5 adds an error, while entering exactly 4 passes.
                    var remaining = receiptLine.ReceivedQty - alreadyDelivered;
                    if (lineModel.DeliveredQty > remaining)
                    {
                        // Each over-delivered line adds its own message, naming the product and
                        // both quantities.
                        errors.Add(string.Format(
                            "Ürün ID={0}: Teslim miktarı ({1}) kalan miktarı ({2}) aşamaz.",
                            receiptLine.ProductId, lineModel.DeliveredQty, remaining));
                    }
                }
            }

            return errors;
        }

        // ---------------------------
        // HELPERS
        // ---------------------------
        private void UpdateReceiptStatus(SuiteDbContext context, int receiptId)
        {
            var receipt = context.consignmentReceipts.Find(receiptId);
            // Cancelled receipts keep their status whatever deliveries exist; a missing receipt is
            // ignored without an error.
            if (receipt == null || receipt.Status == ConsignmentStatus.Cancelled)
                return;

            // ToList makes the rest of this method run in memory over these lines, while the
            // delivery lines are read from the database when the join is enumerated, which
            // includes rows saved earlier in this transaction.
            var lines = context.consignmentReceiptLines
                .Where(l => l.ConsignmentReceiptId == receiptId).ToList();

            var totalReceived = lines.Sum(l => l.ReceivedQty);

            // Each receipt line is paired with its delivery lines; a line with none yields one 0
            // through DefaultIfEmpty, so the sum covers every delivery of this receipt.
            var totalDelivered = lines
                .GroupJoin(
                    context.consignmentDeliveryLines,
                    l => l.ID,
                    dl => dl.ConsignmentReceiptLineId,
                    (l, dls) => new { l, dls })
                .SelectMany(
                    a => a.dls.DefaultIfEmpty(),
                    (a, dl) => dl != null ? dl.DeliveredQty : 0m)
                .Sum();

            // Example with 10 received: 0 delivered gives Waiting, 4 gives PartialDelivery, and 10
            // gives Completed; a receipt with no lines has 0 delivered and becomes Waiting.
            if (totalDelivered <= 0)
                receipt.Status = ConsignmentStatus.Waiting;
            else if (totalDelivered >= totalReceived)
                receipt.Status = ConsignmentStatus.Completed;
            else
                receipt.Status = ConsignmentStatus.PartialDelivery;

            // Only UpdateDate is set here; UpdatedBy is left as it was.
            receipt.UpdateDate = DateTime.Now;
        }

        private string GenerateReceiptSlipNo(DateTime date, int? companyId)
        {
            // Numaratör motoru üzerinden sıradaki numarayı al
            try
            {
                // The request passes the document key, company, global scope, the receipt date,
                // yearly reset, a default template and start and step of 1; the returned Number is
                // used as the slip number as is.
                var numerator = new SqlServerDocumentNumberator();
                var result = numerator.GetNext(_connectionString, new DocumentNumberRequest
                {
                    DocumentKey = "CONSIGNMENT_RECEIPT",
                    CompanyId = companyId,
                    ScopeKey = "GLOBAL",
                    DocumentDate = date,
                    ResetPolicy = DocumentNumberResetPolicy.Yearly,
                    DefaultTemplate = "EK-{YYYY}-{SEQ:6}",
                    StartNumber = 1,
                    Step = 1
                });
                return result.Number;
            }
            catch
            {
                // Fallback: basit format
                return string.Format("EK-{0:yyyy}-{1:D6}", date, DateTime.Now.Ticks % 100000);
            }
        }

        /// <summary>
        /// Same flow as GenerateReceiptSlipNo, but with the delivery document key, an "ET" prefix
        /// and the delivery date.
        /// </summary>
        private string GenerateDeliverySlipNo(DateTime date, int? companyId)
        {
            try
            {
                var numerator = new SqlServerDocumentNumberator();
                var result = numerator.GetNext(_connectionString, new DocumentNumberRequest
                {
                    DocumentKey = "CONSIGNMENT_DELIVERY",
                    CompanyId = companyId,
                    ScopeKey = "GLOBAL",
                    DocumentDate = date,
                    ResetPolicy = DocumentNumberResetPolicy.Yearly,
                    DefaultTemplate = "ET-{YYYY}-{SEQ:6}",
                    StartNumber = 1,
                    Step = 1
                });
                return result.Number;
            }
            catch
            {
                // The local fallback is built the same way as the receipt fallback, with the
                // delivery prefix.
                return string.Format("ET-{0:yyyy}-{1:D6}", date, DateTime.Now.Ticks % 100000);
            }
        }
    }
}
