/*
 * Manages waybill records and their detail lines, general discounts and general expenses in a SQL
 * database through SuiteDbContext, with each public method opening its own context from the stored
 * connection string. SaveWaybill is the central path: it validates the model, checks the fiscal
 * period, then writes the header, lines, serial/lot movements, discounts and expenses inside one
 * transaction. ConvertFromOrder builds a save model from an order's unshipped remainder and passes
 * it through SaveWaybill, so both paths share the same rules. Order-linked lines keep the order's
 * ShippedQuantity in step: it is subtracted when a line is removed and added back when lines are
 * saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using WelroRex.Core.Entities;
using WelroRex.Core.Interfaces;
using WelroRex.Core.Numbering;
using WelroRex.Data;
using WelroRex.Business.Services;
using WelroRex.Helpers;

namespace WelroRex.Services
{
    /// <summary>
    /// Waybill (İrsaliye) business operations service
    /// Handles CRUD operations, validations, and business logic
    /// </summary>
    public class WaybillService : IWaybillService
    {
        /// <summary>
        /// Each public method creates and disposes its own context with this string, so no tracked
        /// entities are shared between calls.
        /// </summary>
        private readonly string _connectionString;

        /// <summary>
        /// Initialize service with database connection string
        /// </summary>
        public WaybillService(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Load waybill with all details and configurations
        /// </summary>
        public WaybillLoadResult LoadWaybill(int waybillId)
        {
            // All four reads use AsNoTracking, so the returned entities are detached snapshots and
            // editing them changes nothing in the database.
            using (var context = new SuiteDbContext(_connectionString))
            {
                // Load main waybill
                var waybill = context.waybills
                    .AsNoTracking()
                    .FirstOrDefault(w => w.ID == waybillId);

                // A missing waybill yields null rather than a result with empty lists. Callers
                // must check for null before reading Details, Discounts or Expenses.
                if (waybill == null)
                    return null;

                // Load details
                var details = context.waybillDetails
                    .AsNoTracking()
                    .Where(d => d.WaybillId == waybillId)
                    .ToList();

                // Load discounts
                var discounts = context.waybillGeneralDiscounts
                    .AsNoTracking()
                    .Where(d => d.WaybillId == waybillId)
                    .ToList();

                // Load expenses
                var expenses = context.waybillGeneralExpenses
                    .AsNoTracking()
                    .Where(e => e.WaybillId == waybillId)
                    .ToList();

                // Child collections are empty lists, not null, when the waybill has no lines,
                // discounts or expenses.
                return new WaybillLoadResult
                {
                    Waybill = waybill,
                    Details = details,
                    Discounts = discounts,
                    Expenses = expenses
                };
            }
        }

        /// <summary>
        /// Save waybill (create or update) with all details in one transaction
        /// </summary>
        public WaybillSaveResult SaveWaybill(WaybillSaveModel model)
        {
            // Validate first
            var validationErrors = ValidateWaybill(model);
            // All validation messages are returned together, and nothing is opened or written to
            // the database in this case.
            if (validationErrors.Count > 0)
            {
                return new WaybillSaveResult
                {
                    Success = false,
                    Errors = validationErrors
                };
            }

            // Check fiscal year period
            int companyIdForCheck = model.CompanyId ?? 0;
            // The fiscal-period check runs only for a positive company id. A null CompanyId
            // becomes 0 and skips the check entirely.
            if (companyIdForCheck > 0 &&
                !FiscalYearService.IsPeriodOpenForDate(_connectionString, model.WaybillDate, companyIdForCheck))
            {
                return new WaybillSaveResult
                {
                    Success = false,
                    Errors = new List<string> { "Bu tarih için mali dönem kapalıdır." }
                };
            }

            // Every write below shares this transaction, so a failure at any step rolls back the
            // header, the lines, the shipped-quantity changes and the discounts together.
            using (var context = new SuiteDbContext(_connectionString))
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    Waybill waybill;
                    // A null or zero WaybillId means insert. Any other value must match an
                    // existing row, or the throw below rolls the transaction back.
                    bool isNew = !model.WaybillId.HasValue || model.WaybillId.Value == 0;

                    if (isNew)
                    {
                        // Generate waybill number if not provided
                        string waybillNumber = model.WaybillNumber;
                        // A number supplied by the caller is kept as given. Only a blank or
                        // whitespace number triggers generation.
                        if (string.IsNullOrWhiteSpace(waybillNumber))
                        {
                            // Generation is scoped per company when CompanyId has a value, so two
                            // companies can each hold the same sequence number.
                            waybillNumber = GenerateWaybillNumber(model.WaybillDate, model.CompanyId);
                        }

                        // Insert new waybill
                        waybill = new Waybill
                        {
                            WaybillNumber = waybillNumber,
                            WaybillDate = model.WaybillDate,
                            DocumentType = (DocumentType)model.WaybillType,
                            FirmId = model.FirmId,
                            WarehouseId = model.WarehouseId,
                            Currency = model.Currency != null ? (int?)int.Parse(model.Currency) : null,
                            Description = model.Description,
                            Status = (WaybillStatus)(model.Status ?? 0),
                            SourceOrderId = model.SourceOrderId,
                            CompanyId = model.CompanyId,
                            CreateDate = DateTime.Now,
                            CreatedBy = model.CreatedBy
                        };
                        // ID is not known until the SaveChanges below. The line, discount and
                        // expense rows need it as their WaybillId.
                        context.waybills.Add(waybill);
                    }
                    else
                    {
                        // Load existing waybill
                        waybill = context.waybills.Find(model.WaybillId.Value);
                        // The error message in the throw is what the catch returns to the caller
                        // as the single error.
                        if (waybill == null)
                            throw new InvalidOperationException($"İrsaliye bulunamadı: ID={model.WaybillId.Value}");

                        // Update waybill fields
                        waybill.WaybillDate = model.WaybillDate;
                        // Every header field is overwritten from the model, so a null FirmId or
                        // WarehouseId in the model clears the stored value; validation rejects
                        // those earlier.
                        waybill.DocumentType = (DocumentType)model.WaybillType;
                        waybill.FirmId = model.FirmId;
                        waybill.WarehouseId = model.WarehouseId;
                        // int.Parse throws on a non-numeric Currency string. Because this is
                        // inside the try, that ends as a rollback with the parse message as the
                        // error.
                        waybill.Currency = model.Currency != null ? (int?)int.Parse(model.Currency) : null;
                        waybill.Description = model.Description;
                        // A null Status is stored as status value 0.
                        waybill.Status = (WaybillStatus)(model.Status ?? 0);
                        // CreateDate and CreatedBy are left untouched on update; only the Update
                        // fields are stamped.
                        waybill.UpdateDate = DateTime.Now;
                        waybill.UpdatedBy = model.UpdatedBy;

                        // Update waybill number if provided
                        if (!string.IsNullOrWhiteSpace(model.WaybillNumber))
                        {
                            // A blank number in the model keeps the stored number instead of
                            // regenerating it.
                            waybill.WaybillNumber = model.WaybillNumber;
                        }
                    }

                    // Save main waybill
                    context.SaveChanges();

                    // If this is an update, remove existing details
                    if (!isNew)
                    {
                        // Updating replaces all lines rather than diffing them: old lines are
                        // read, their effects reversed, and then they are deleted before the
                        // model's lines are re-inserted.
                        var existingDetails = context.waybillDetails
                            .Where(d => d.WaybillId == waybill.ID)
                            .ToList();

                        foreach (var oldDetail in existingDetails)
                        {
                            // Serial/lot movements for each old line are removed before the line
                            // itself, since the new lines receive new ids.
                            StockHelper.DeleteSerialLotMovements(context, null, oldDetail.ID);

                            // Only lines linked to an order line give back shipped quantity.
                            if (oldDetail.SourceOrderDetailId.HasValue)
                            {
                                var oldOrderDetail = context.orderDetails.Find(oldDetail.SourceOrderDetailId.Value);
                                if (oldOrderDetail != null)
                                {
                                    // Clamped at zero. For example, ShippedQuantity 5 minus an old
                                    // line quantity of 8 stores 0, not -3.
                                    oldOrderDetail.ShippedQuantity = Math.Max(0, oldOrderDetail.ShippedQuantity - oldDetail.Quantity);
                                }
                            }
                        }

                        // Discounts and expenses are removed the same way as the lines and rebuilt
                        // from the model further down.
                        context.waybillDetails.RemoveRange(existingDetails);

                        var existingDiscounts = context.waybillGeneralDiscounts
                            .Where(d => d.WaybillId == waybill.ID)
                            .ToList();
                        context.waybillGeneralDiscounts.RemoveRange(existingDiscounts);

                        var existingExpenses = context.waybillGeneralExpenses
                            .Where(e => e.WaybillId == waybill.ID)
                            .ToList();
                        context.waybillGeneralExpenses.RemoveRange(existingExpenses);

                        // This flush applies the deletions and the shipped-quantity reversals
                        // before new rows are added, so the later addition starts from the reduced
                        // values.
                        context.SaveChanges();
                    }

                    // Save details — track which DB id corresponds to each model detail
                    bool isIncoming = IsIncomingWaybill(model.WaybillType);
                    // Pairs each new detail id with the model line it came from.
                    var savedDetails = new List<(int detailId, WaybillDetailSaveModel model)>();

                    // Lines are inserted in model order.
                    foreach (var detailModel in model.Details)
                    {
                        // ItemType defaults to 0 when null, and a non-numeric Unit or ItemType
                        // string throws and rolls back the whole save.
                        var detail = new WaybillDetail
                        {
                            WaybillId = waybill.ID,
                            ProductId = detailModel.ProductId,
                            ServiceId = detailModel.ServiceId,
                            Quantity = detailModel.Quantity,
                            UnitPrice = detailModel.UnitPrice,
                            Unit = detailModel.Unit != null ? (int?)int.Parse(detailModel.Unit) : null,
                            VatRate = detailModel.VatRate,
                            Description = detailModel.Description,
                            ItemType = detailModel.ItemType != null ? int.Parse(detailModel.ItemType) : 0,
                            SourceOrderDetailId = detailModel.SourceOrderDetailId
                        };
                        context.waybillDetails.Add(detail);
                        // SaveChanges runs once per line so that detail.ID is assigned before the
                        // serial/lot movements that reference it are written.
                        context.SaveChanges();

                        savedDetails.Add((detail.ID, detailModel));

                        // Save serial/lot movements
                        if (detailModel.ProductId.HasValue &&
                            (detailModel.SerialIds.Count > 0 || detailModel.NewSerialNumbers.Count > 0 || detailModel.LotSelections.Count > 0))
                        {
                            // Only product lines that carry serials, new serial numbers or lot
                            // selections get movements. The direction comes from IsIncomingWaybill
                            // and the stock location is the header's WarehouseId.
                            StockHelper.SaveSerialLotMovementsForWaybill(
                                context, detail.ID, detailModel.ProductId.Value,
                                waybill.WarehouseId,
                                isIncoming,
                                detailModel.SerialIds, detailModel.NewSerialNumbers,
                                detailModel.LotSelections);
                        }
                    }

                    // Update order shipped quantities (for order-based waybills)
                    if (model.SourceOrderId.HasValue)
                    {
                        // Adds the new line quantities to the order lines. On an update, the old
                        // quantities were already subtracted above, so the net result replaces
                        // them. For example, with 4 previously shipped on this waybill and the
                        // line now 6: 4−4=0, then 0+6=6.
                        UpdateOrderShippedQuantities(context, model.SourceOrderId.Value, model.Details);
                    }

                    // Save discounts
                    foreach (var discountModel in model.Discounts)
                    {
                        // The model's DiscountValue is stored in DiscountRate.
                        var discount = new WaybillGeneralDiscount
                        {
                            WaybillId = waybill.ID,
                            Description = discountModel.Description,
                            DiscountType = discountModel.DiscountType,
                            DiscountRate = discountModel.DiscountValue,
                            DiscountAmount = discountModel.DiscountAmount
                        };
                        context.waybillGeneralDiscounts.Add(discount);
                    }

                    // Save expenses
                    foreach (var expenseModel in model.Expenses)
                    {
                        // ExpenseValue from the model is not stored; only the type, the
                        // description and the amount are kept.
                        var expense = new WaybillGeneralExpense
                        {
                            WaybillId = waybill.ID,
                            Description = expenseModel.Description,
                            ExpenseType = expenseModel.ExpenseType,
                            ExpenseAmount = expenseModel.ExpenseAmount
                        };
                        context.waybillGeneralExpenses.Add(expense);
                    }

                    // Save all related data
                    context.SaveChanges();

                    // Commit transaction
                    transaction.Commit();

                    // WaybillNumber is returned because it may have been generated inside this
                    // call.
                    return new WaybillSaveResult
                    {
                        Success = true,
                        WaybillId = waybill.ID,
                        WaybillNumber = waybill.WaybillNumber
                    };
                }
                catch (Exception ex)
                {
                    // Any exception from validation of existence, parsing, the helpers or
                    // SaveChanges lands here. Only its message is returned, not the exception.
                    transaction.Rollback();
                    return new WaybillSaveResult
                    {
                        Success = false,
                        Errors = new List<string> { ex.Message }
                    };
                }
            }
        }

        /// <summary>
        /// Delete waybill detail
        /// </summary>
        public void DeleteWaybillDetail(int detailId)
        {
            // Deletes a single line outside any explicit transaction. The line, its movements and
            // the order adjustment are committed by the one SaveChanges at the end.
            using (var context = new SuiteDbContext(_connectionString))
            {
                var detail = context.waybillDetails.Find(detailId);
                // A missing detail id is silently ignored.
                if (detail == null)
                    return;

                var waybill = context.waybills
                    .AsNoTracking()
                    .FirstOrDefault(w => w.ID == detail.WaybillId);

                if (waybill != null)
                {
                    // Any invoice that points back to the waybill through SourceWaybillId blocks
                    // deleting its lines.
                    var invoice = context.invoices
                        .AsNoTracking()
                        .Any(i => i.SourceWaybillId == waybill.ID);

                    // Unlike SaveWaybill, this method throws instead of returning an error result,
                    // so callers must catch it.
                    if (invoice)
                        throw new InvalidOperationException("Bu irsaliye faturaya dönüştürülmüş, satır silinemez.");
                }

                // Delete serial/lot movements referencing this detail
                StockHelper.DeleteSerialLotMovements(context, null, detailId);

                // Update ShippedQuantity on source order detail if applicable
                if (detail.SourceOrderDetailId.HasValue)
                {
                    // Gives back the line's quantity to the order line, clamped at zero, just as
                    // SaveWaybill does for replaced lines.
                    var orderDetail = context.orderDetails.Find(detail.SourceOrderDetailId.Value);
                    if (orderDetail != null)
                    {
                        orderDetail.ShippedQuantity = Math.Max(0, orderDetail.ShippedQuantity - detail.Quantity);
                    }
                }

                // The removal and the quantity change are saved together by the SaveChanges that
                // follows.
                context.waybillDetails.Remove(detail);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Convert order to waybill (deliver order)
        /// </summary>
        public WaybillSaveResult ConvertFromOrder(int orderId, string createdBy, int? companyId = null)
        {
            // This context is only read from. The save happens in SaveWaybill's own context and
            // transaction, while this one is still open.
            using (var context = new SuiteDbContext(_connectionString))
            {
                // Load order
                var order = context.orders
                    .AsNoTracking()
                    .FirstOrDefault(o => o.ID == orderId);

                // Failures here are returned as error results rather than thrown, matching
                // SaveWaybill.
                if (order == null)
                {
                    return new WaybillSaveResult
                    {
                        Success = false,
                        Errors = new List<string> { "Sipariş bulunamadı." }
                    };
                }

                // Load order details
                var orderDetails = context.orderDetails
                    .AsNoTracking()
                    .Where(d => d.OrderId == orderId)
                    .ToList()
                    .Where(d => d.Quantity > d.ShippedQuantity) // Only remaining quantities
                    .ToList();

                // Order lines are filtered in memory after loading. If nothing remains to ship, no
                // waybill is created.
                if (orderDetails.Count == 0)
                {
                    return new WaybillSaveResult
                    {
                        Success = false,
                        Errors = new List<string> { "Tüm sipariş satırları sevk edilmiş." }
                    };
                }

                // Load order generals
                var orderDiscounts = context.orderGeneralDiscounts
                    .AsNoTracking()
                    .Where(d => d.OrderId == orderId)
                    .ToList();

                // All order discounts and expenses are copied as-is, even when only part of the
                // order is still being shipped.
                var orderExpenses = context.orderGeneralExpenses
                    .AsNoTracking()
                    .Where(e => e.OrderId == orderId)
                    .ToList();

                // Build save model
                var saveModel = new WaybillSaveModel
                {
                    WaybillDate = DateTime.Now.Date,
                    WaybillType = (int)order.DocumentType,
                    FirmId = order.FirmId,
                    WarehouseId = order.WarehouseId,
                    Currency = order.Currency?.ToString(),
                    Description = order.Description,
                    Status = 1,
                    SourceOrderId = orderId,
                    CompanyId = companyId ?? order.CompanyId,
                    CreatedBy = createdBy,
                    Details = orderDetails.Select(d => new WaybillDetailSaveModel
                    {
                        ProductId = d.ProductId,
                        ServiceId = d.ServiceId,
                        Quantity = d.Quantity - d.ShippedQuantity, // Remaining quantity
                        UnitPrice = d.UnitPrice,
                        Unit = d.Unit?.ToString(),
                        VatRate = d.VatRate,
                        Description = d.Description,
                        ItemType = d.ItemType.ToString(),
                        SourceOrderDetailId = d.ID
                    }).ToList(),
                    Discounts = orderDiscounts.Select(d => new WaybillDiscountSaveModel
                    {
                        Description = d.Description,
                        DiscountType = d.DiscountType ?? 0,
                        DiscountValue = d.DiscountRate ?? 0,
                        DiscountAmount = d.DiscountAmount
                    }).ToList(),
                    Expenses = orderExpenses.Select(e => new WaybillExpenseSaveModel
                    {
                        Description = e.Description,
                        ExpenseType = e.ExpenseType ?? 0,
                        ExpenseValue = 0,
                        ExpenseAmount = e.ExpenseAmount
                    }).ToList()
                };

                // Save using the standard method
                return SaveWaybill(saveModel);
            }
        }

        /// <summary>
        /// Validate waybill data
        /// </summary>
        public List<string> ValidateWaybill(WaybillSaveModel model)
        {
            // Collects every problem instead of stopping at the first one. An empty list means the
            // model passed.
            var errors = new List<string>();

            // Date validation
            if (model.WaybillDate == default(DateTime))
                errors.Add("İrsaliye tarihi boş olamaz.");

            // Firm validation
            if (!model.FirmId.HasValue || model.FirmId.Value == 0)
                errors.Add("Firma seçilmelidir.");

            // Warehouse validation
            if (!model.WarehouseId.HasValue || model.WarehouseId.Value == 0)
                errors.Add("Depo seçilmelidir.");

            // Details validation
            if (model.Details == null || model.Details.Count == 0)
                errors.Add("En az bir detay satırı olmalıdır.");

            // Row numbers in the messages are 1-based, so Details[0] is reported as row 1.
            if (model.Details != null)
            {
                for (int i = 0; i < model.Details.Count; i++)
                {
                    var detail = model.Details[i];

                    // Zero and negative quantities are both rejected.
                    if (detail.Quantity <= 0)
                        errors.Add($"Satır {i + 1}: Miktar sıfırdan büyük olmalıdır.");

                    // Product validation
                    if (detail.ItemType == "1") // 1 = Ürün
                    {
                        // ItemType is compared as a string. Values other than "1" or "2",
                        // including null, get only the quantity check.
                        if (!detail.ProductId.HasValue || detail.ProductId.Value == 0)
                            errors.Add($"Satır {i + 1}: Ürün seçilmelidir.");
                    }
                    else if (detail.ItemType == "2") // 2 = Hizmet
                    {
                        if (!detail.ServiceId.HasValue || detail.ServiceId.Value == 0)
                            errors.Add($"Satır {i + 1}: Hizmet seçilmelidir.");
                    }
                }
            }

            // The model is never changed here.
            return errors;
        }

        /// <summary>
        /// Update order shipped quantities when waybill is created from order
        /// </summary>
        private void UpdateOrderShippedQuantities(SuiteDbContext context, int orderId, List<WaybillDetailSaveModel> waybillDetails)
        {
            // Only lines linked to an order line are counted, and every linked line is looked up
            // on its own.
            foreach (var detail in waybillDetails.Where(d => d.SourceOrderDetailId.HasValue))
            {
                var orderDetail = context.orderDetails.Find(detail.SourceOrderDetailId.Value);
                if (orderDetail != null)
                {
                    // The addition is tracked by the caller's context and persisted by the
                    // SaveChanges at the end of this method, inside the caller's transaction.
                    orderDetail.ShippedQuantity += detail.Quantity;
                }
            }

            // Update order status based on shipped quantities
            var order = context.orders.Find(orderId);
            if (order != null)
            {
                // The status is worked out over all of the order's lines, not only those on this
                // waybill, using the quantities just updated in the context.
                var allDetails = context.orderDetails.Where(d => d.OrderId == orderId).ToList();
                bool allShipped = allDetails.All(d => d.ShippedQuantity >= d.Quantity);
                bool anyShipped = allDetails.Any(d => d.ShippedQuantity > 0);

                if (allShipped)
                    order.Status = OrderStatus.Shipped;
                else if (anyShipped)
                    order.Status = OrderStatus.PartiallyShipped;
                else
                    order.Status = OrderStatus.Pending;
            }

            // This flush happens before the discounts and expenses are added, and it is still
            // inside SaveWaybill's transaction.
            context.SaveChanges();
        }

        /// <summary>
        /// Check if waybill type is incoming (increases stock)
        /// </summary>
        private bool IsIncomingWaybill(int waybillType)
        {
            // Only these two type values count as incoming. Every other type is passed to the
            // serial/lot saving as outgoing.
            return waybillType == 11 || waybillType == 2;
        }

        /// <summary>
        /// Generate new waybill number using the standard numerator.
        /// Template: IRS-{YYYY}-{SEQ:6}, scope: COMPANY:{id}, reset: Yearly, start: 1, step: 1
        /// </summary>
        private string GenerateWaybillNumber(DateTime date, int? companyId)
        {
            // A numerator is created on each call and given the connection string, not the current
            // context.
            var numerator = new SqlServerDocumentNumberator();
            // Without a company the number comes from a shared GLOBAL scope. The template, the
            // yearly reset, the start and the step are defaults sent with the request.
            var result = numerator.GetNext(_connectionString, new DocumentNumberRequest
            {
                DocumentKey = "WAYBILL",
                CompanyId = companyId,
                DocumentDate = date,
                ScopeKey = companyId.HasValue ? $"COMPANY:{companyId.Value}" : "GLOBAL",
                DefaultTemplate = "IRS-{YYYY}-{SEQ:6}",
                ResetPolicy = DocumentNumberResetPolicy.Yearly,
                StartNumber = 1,
                Step = 1
            });
            // Only the formatted number is used, and it is stored on the new waybill as-is.
            return result.Number;
        }
    }
}
