/*
 * Manages picking orders through the statuses Draft, InProgress, Completed and Cancelled. Each
 * public method opens its own SuiteDbContext from the stored connection string and disposes it
 * before returning. SaveOrder checks input with ValidateOrder and then inserts or rewrites an
 * order inside a transaction. CreateFromOrder builds a draft from an existing order's details,
 * numbers it through SqlServerDocumentNumberator and fills source locations with SuggestLocations.
 * StartPicking, UpdatePickedQuantities and CompleteOrder each require a particular current status.
 * CompleteOrder writes a stock voucher and calls LocationStockService.Decrease on the same
 * context, all inside one transaction.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using WelroRex.Core.Entities;
using WelroRex.Core.Numbering;
using WelroRex.Data;
using WelroRex.Localization;

namespace WelroRex.Services
{
    /// <summary>
    /// The only state it keeps is the connection string, so one instance can serve any number of
    /// calls, and every call reads fresh data from the database.
    /// </summary>
    public class PickingOrderService
    {
        /// <summary>
        /// Used for each new context, for the LocationStockService created in CompleteOrder and for
        /// the document numberator in CreateFromOrder.
        /// </summary>
        private readonly string _connectionString;

        public PickingOrderService(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Returns null when no order has this ID. The lines with their product and both locations,
        /// plus the warehouse, are eagerly included because the context is disposed before the
        /// caller uses the result, so navigations not loaded here cannot be filled in afterwards.
        /// </summary>
        public PickingOrder LoadOrder(int orderId)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
            {
                return ctx.pickingOrders
                    .Include(o => o.Lines.Select(l => l.Product))
                    .Include(o => o.Lines.Select(l => l.SourceLocation))
                    .Include(o => o.Lines.Select(l => l.ActualLocation))
                    .Include(o => o.Warehouse)
                    .FirstOrDefault(o => o.ID == orderId);
            }
        }

        /// <summary>
        /// An ID of 0 means a new order; any other ID rewrites that existing order. Returns the
        /// order's ID.
        /// </summary>
        public int SaveOrder(PickingOrder header, List<PickingOrderLineDto> lines)
        {
            // Validate
            var errors = ValidateOrder(header, lines);
            // ValidateOrder returns only the first failing message, or null when everything
            // passes, so this throws with that single message.
            if (!string.IsNullOrEmpty(errors))
                throw new InvalidOperationException(errors);

            using (var ctx = new SuiteDbContext(_connectionString))
            using (var tx = ctx.Database.BeginTransaction())
            {
                PickingOrder entity;

                // New orders always start as Draft whatever the incoming header's Status holds,
                // and CreateDate is taken from the local clock.
                if (header.ID == 0)
                {
                    entity = new PickingOrder
                    {
                        OrderNo = header.OrderNo,
                        OrderDate = header.OrderDate,
                        Status = PickingOrderStatus.Draft,
                        Description = header.Description,
                        WarehouseId = header.WarehouseId,
                        SourceOrderId = header.SourceOrderId,
                        RequestedBy = header.RequestedBy,
                        CompanyId = header.CompanyId,
                        CreateDate = DateTime.Now,
                        CreatedBy = header.CreatedBy
                    };
                    ctx.pickingOrders.Add(entity);
                    // Flushed at once so the database assigns entity.ID, which the new lines below
                    // store as PickingOrderId.
                    ctx.SaveChanges();
                }
                else
                {
                    entity = ctx.pickingOrders.Find(header.ID);
                    // Checking that the order exists and is still Draft happens inside the
                    // transaction, before anything is deleted.
                    if (entity == null) throw new InvalidOperationException(LanguageManager.T("Validation.RecordNotFound"));

                    // Only draft orders can be edited
                    if (entity.Status != PickingOrderStatus.Draft)
                        throw new InvalidOperationException(LanguageManager.T("Form.PickingOrder.OnlyDraftCanEdit"));

                    // Remove old lines
                    var oldLines = ctx.pickingOrderLines.Where(l => l.PickingOrderId == entity.ID).ToList();
                    // Lines are replaced wholesale rather than matched. Every existing line is
                    // deleted and the DTO list is inserted fresh, so a line left out of the list
                    // disappears.
                    ctx.pickingOrderLines.RemoveRange(oldLines);
                    ctx.SaveChanges();

                    // On update only these header fields are copied. Status, SourceOrderId,
                    // RequestedBy, CompanyId and the create fields keep their stored values.
                    entity.OrderNo = header.OrderNo;
                    entity.OrderDate = header.OrderDate;
                    entity.Description = header.Description;
                    entity.WarehouseId = header.WarehouseId;
                    entity.UpdateDate = DateTime.Now;
                    entity.UpdatedBy = header.UpdatedBy;
                }

                // Add lines
                foreach (var dto in lines)
                {
                    // PickedQty and ActualLocationId are copied from the DTO unchanged, even
                    // though a draft normally has nothing picked yet.
                    ctx.pickingOrderLines.Add(new PickingOrderLine
                    {
                        PickingOrderId = entity.ID,
                        LineNo = dto.LineNo,
                        ProductId = dto.ProductId,
                        VariantId = dto.VariantId,
                        RequestedQty = dto.RequestedQty,
                        PickedQty = dto.PickedQty,
                        SourceLocationId = dto.SourceLocationId,
                        ActualLocationId = dto.ActualLocationId,
                        Description = dto.Description
                    });
                }

                ctx.SaveChanges();
                // If any step throws before this Commit, disposing the uncommitted transaction
                // rolls back the insert or the deletion of old lines, along with the new lines.
                tx.Commit();
                return entity.ID;
            }
        }

        /// <summary>Starts picking -- moves status from Draft to InProgress.</summary>
        public void StartPicking(int orderId, string startedBy)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
            {
                var order = ctx.pickingOrders.Find(orderId);
                if (order == null) throw new InvalidOperationException(LanguageManager.T("Validation.RecordNotFound"));
                // Only a Draft order can move to InProgress. Calling this a second time fails,
                // because the status has already changed.
                if (order.Status != PickingOrderStatus.Draft)
                    throw new InvalidOperationException(LanguageManager.T("Form.PickingOrder.OnlyDraftCanStart"));

                order.Status = PickingOrderStatus.InProgress;
                order.UpdateDate = DateTime.Now;
                order.UpdatedBy = startedBy;
                ctx.SaveChanges();
            }
        }

        /// <summary>Updates picked quantities while in progress.</summary>
        public void UpdatePickedQuantities(int orderId, List<PickingOrderLineDto> lines, string updatedBy)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
            {
                var order = ctx.pickingOrders.Find(orderId);
                if (order == null) throw new InvalidOperationException(LanguageManager.T("Validation.RecordNotFound"));
                if (order.Status != PickingOrderStatus.InProgress)
                    throw new InvalidOperationException(LanguageManager.T("Form.PickingOrder.OnlyInProgressCanUpdate"));

                // The stored lines are loaded once and matched to DTOs by LineNo, not by database
                // ID. A DTO whose LineNo matches no stored line is ignored, and stored lines that
                // no DTO mentions stay as they are.
                var dbLines = ctx.pickingOrderLines.Where(l => l.PickingOrderId == orderId).ToList();
                foreach (var dto in lines)
                {
                    var dbLine = dbLines.FirstOrDefault(l => l.LineNo == dto.LineNo);
                    if (dbLine != null)
                    {
                        dbLine.PickedQty = dto.PickedQty;
                        // ActualLocationId is overwritten even when the DTO carries null, which
                        // clears a location recorded earlier.
                        dbLine.ActualLocationId = dto.ActualLocationId;
                    }
                }

                // The order stays InProgress; only the audit fields change.
                order.UpdateDate = DateTime.Now;
                order.UpdatedBy = updatedBy;
                ctx.SaveChanges();
            }
        }

        /// <summary>Completes picking and generates stock voucher.</summary>
        public int CompleteOrder(int orderId, string completedBy)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
            using (var tx = ctx.Database.BeginTransaction())
            {
                // Lines are included so the picked quantities can be read without further queries.
                var order = ctx.pickingOrders
                    .Include(o => o.Lines)
                    .FirstOrDefault(o => o.ID == orderId);

                if (order == null) throw new InvalidOperationException(LanguageManager.T("Validation.RecordNotFound"));
                if (order.Status != PickingOrderStatus.InProgress)
                    throw new InvalidOperationException(LanguageManager.T("Form.PickingOrder.OnlyInProgressCanComplete"));

                // Validate picked lines
                var pickedLines = order.Lines.Where(l => l.PickedQty > 0).ToList();
                if (!pickedLines.Any())
                    throw new InvalidOperationException(LanguageManager.T("Form.PickingOrder.NoPickedItems"));

                // Create stock voucher (outgoing -- picking is a warehouse process)
                var voucher = new StockVoucher
                {
                    SlipType = StockVoucherType.ToplamaCikis,
                    VoucherNo = order.OrderNo,
                    VoucherDate = DateTime.Now,
                    Description = "Toplama Emri #" + order.OrderNo,
                    WarehouseId = order.WarehouseId,
                    IsApproved = true,
                    CompanyId = order.CompanyId,
                    CreateDate = DateTime.Now,
                    CreatedBy = completedBy
                };
                ctx.stockVouchers.Add(voucher);
                // Saved before the lines so that voucher.ID exists for StockVoucherLine.VoucherId
                // and for order.StockVoucherId.
                ctx.SaveChanges();

                // Create voucher lines and update location stock
                var locationSvc = new LocationStockService(_connectionString);
                foreach (var line in pickedLines.OrderBy(l => l.LineNo))
                {
                    ctx.stockVoucherLines.Add(new StockVoucherLine
                    {
                        VoucherId = voucher.ID,
                        LineNo = line.LineNo,
                        ProductId = line.ProductId,
                        Quantity = line.PickedQty,
                        VariantId = line.VariantId,
                        WarehouseLocationId = line.ActualLocationId ?? line.SourceLocationId
                    });

                    // Decrease location stock
                    int? locId = line.ActualLocationId ?? line.SourceLocationId;
                    if (locId.HasValue)
                    {
                        locationSvc.Decrease(ctx, line.ProductId, line.VariantId, order.WarehouseId, locId.Value, line.PickedQty, order.CompanyId);
                    }
                }

                order.Status = PickingOrderStatus.Completed;
                order.CompletedBy = completedBy;
                order.CompletedDate = DateTime.Now;
                // Links the completed order to the voucher it produced. The voucher ID is also
                // what this method returns.
                order.StockVoucherId = voucher.ID;
                order.UpdateDate = DateTime.Now;
                order.UpdatedBy = completedBy;

                ctx.SaveChanges();
                // The voucher, its lines, the stock decreases and the status change are committed
                // together, or none of them are.
                tx.Commit();
                return voucher.ID;
            }
        }

        /// <summary>Cancels a picking order.</summary>
        public void CancelOrder(int orderId, string cancelledBy)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
            {
                var order = ctx.pickingOrders.Find(orderId);
                if (order == null) throw new InvalidOperationException(LanguageManager.T("Validation.RecordNotFound"));
                // Draft and InProgress orders can both be cancelled. No stock or voucher is
                // touched, since stock moves only on completion.
                if (order.Status == PickingOrderStatus.Completed || order.Status == PickingOrderStatus.Cancelled)
                    throw new InvalidOperationException(LanguageManager.T("Form.PickingOrder.CannotCancel"));

                order.Status = PickingOrderStatus.Cancelled;
                order.UpdateDate = DateTime.Now;
                order.UpdatedBy = cancelledBy;
                ctx.SaveChanges();
            }
        }

        /// <summary>Validates picking order before save.</summary>
        public string ValidateOrder(PickingOrder header, List<PickingOrderLineDto> lines)
        {
            // Checks run in a fixed order and stop at the first failure: order number, date,
            // warehouse, line presence, then each line in list order.
            if (string.IsNullOrWhiteSpace(header.OrderNo))
                return LanguageManager.T("Validation.OrderNoRequired");

            // An unset DateTime holds default(DateTime), which is treated as missing.
            if (header.OrderDate == default(DateTime))
                return LanguageManager.T("Validation.OrderDateRequired");

            if (header.WarehouseId <= 0)
                return LanguageManager.T("Validation.SelectWarehouse");

            if (lines == null || lines.Count == 0)
                return LanguageManager.T("Validation.AtLeastOneRow");

            foreach (var line in lines)
            {
                // Row messages are format strings that receive the line's LineNo, not its position
                // in the list.
                if (line.ProductId <= 0)
                    return string.Format(LanguageManager.T("Validation.InvalidProductOnRow"), line.LineNo);
                if (line.RequestedQty <= 0)
                    return string.Format(LanguageManager.T("Validation.QuantityMustBePositiveOnRow"), line.LineNo);
            }

            return null;
        }

        /// <summary>Creates a picking order from an existing order.</summary>
        public int CreateFromOrder(int orderId, string createdBy)
        {
            // No explicit transaction is used here. The header is saved before its lines, so a
            // failure between the two SaveChanges calls leaves a header with no lines.
            using (var ctx = new SuiteDbContext(_connectionString))
            {
                var order = ctx.orders.FirstOrDefault(o => o.ID == orderId);
                if (order == null)
                    throw new InvalidOperationException(LanguageManager.T("Validation.RecordNotFound"));

                // The source order's WarehouseId is nullable. A null value, or one of zero or
                // less, is rejected before anything is written.
                if (order.WarehouseId == null || order.WarehouseId <= 0)
                    throw new InvalidOperationException(LanguageManager.T("Form.PickingOrder.OrderNoWarehouse"));

                // Get order details that have a product and a positive quantity
                var details = ctx.orderDetails
                    .Where(d => d.OrderId == orderId && d.ProductId != null && d.ProductId > 0 && d.Quantity > 0)
                    .OrderBy(d => d.LineNr)
                    .ToList();

                if (!details.Any())
                    throw new InvalidOperationException(LanguageManager.T("Form.PickingOrder.OrderNoProducts"));

                // Generate picking order number
                string orderNo;
                // Asks the numberator for a per-company number under the GLOBAL scope that resets
                // yearly, using the "TP-{YYYY}-{SEQ:5}" template when no other template applies.
                try
                {
                    orderNo = new SqlServerDocumentNumberator().GetNext(_connectionString, new DocumentNumberRequest
                    {
                        DocumentKey = "PickingOrder",
                        CompanyId = order.CompanyId,
                        ScopeKey = "GLOBAL",
                        DocumentDate = DateTime.Today,
                        ResetPolicy = DocumentNumberResetPolicy.Yearly,
                        DefaultTemplate = "TP-{YYYY}-{SEQ:5}",
                        StartNumber = 1,
                        Step = 1
                    }).Number;
                }
                catch
                {
                    // Any numbering failure falls back to a number built from the date and the
                    // clock ticks modulo 10000, padded to four digits. A remainder of 42 gives the
                    // suffix "0042".
                    orderNo = "TP-" + DateTime.Now.ToString("yyyyMMdd") + "-" + (DateTime.Now.Ticks % 10000).ToString("D4");
                }

                // Create picking order header
                var pickingOrder = new PickingOrder
                {
                    OrderNo = orderNo,
                    OrderDate = DateTime.Now,
                    Status = PickingOrderStatus.Draft,
                    Description = string.Format(LanguageManager.T("Form.PickingOrder.CreatedFromOrder"), order.OrderNumber),
                    WarehouseId = order.WarehouseId.Value,
                    SourceOrderId = order.ID,
                    RequestedBy = createdBy,
                    CompanyId = order.CompanyId ?? 0,
                    CreateDate = DateTime.Now,
                    CreatedBy = createdBy
                };
                ctx.pickingOrders.Add(pickingOrder);
                ctx.SaveChanges();

                // Create lines from order details
                var lines = new List<PickingOrderLineDto>();
                int lineNo = 1;
                foreach (var det in details)
                {
                    var dto = new PickingOrderLineDto
                    {
                        LineNo = lineNo++,
                        ProductId = det.ProductId.Value,
                        VariantId = det.VariantId,
                        RequestedQty = det.Quantity,
                        PickedQty = 0
                    };
                    lines.Add(dto);
                }

                // Auto-suggest warehouse locations for each product
                SuggestLocations(ctx, order.WarehouseId.Value, lines);

                // Save lines
                foreach (var dto in lines)
                {
                    ctx.pickingOrderLines.Add(new PickingOrderLine
                    {
                        PickingOrderId = pickingOrder.ID,
                        LineNo = dto.LineNo,
                        ProductId = dto.ProductId,
                        VariantId = dto.VariantId,
                        RequestedQty = dto.RequestedQty,
                        PickedQty = 0,
                        SourceLocationId = dto.SourceLocationId,
                        Description = dto.Description
                    });
                }
                ctx.SaveChanges();

                return pickingOrder.ID;
            }
        }

        /// <summary>Suggests warehouse locations from product-location mapping.</summary>
        public void SuggestLocations(SuiteDbContext ctx, int warehouseId, List<PickingOrderLineDto> lines)
        {
            // One query fetches primary-location mappings for all distinct products at once,
            // limited to locations in the given warehouse.
            var productIds = lines.Select(l => l.ProductId).Distinct().ToList();
            var mappings = ctx.productWarehouseLocations
                .Where(p => productIds.Contains(p.ProductId) && p.IsPrimaryLocation && p.WarehouseLocation.WarehouseId == warehouseId)
                .Select(p => new { p.ProductId, p.WarehouseLocationId })
                .ToList();

            foreach (var line in lines)
            {
                // Lines that already have a source location keep it. If a product has several
                // primary mappings, the first one the unordered query returns is used; if it has
                // none, the line stays null.
                if (!line.SourceLocationId.HasValue)
                {
                    var match = mappings.FirstOrDefault(p => p.ProductId == line.ProductId);
                    if (match != null)
                    {
                        line.SourceLocationId = match.WarehouseLocationId;
                    }
                }
            }
        }
    }

    /// <summary>DTO for picking order line.</summary>
    public class PickingOrderLineDto
    {
        /// <summary>
        /// LineNo is the key UpdatePickedQuantities uses to match a DTO to a stored line. In
        /// CompleteOrder it sets the order of the voucher lines.
        /// </summary>
        public int LineNo { get; set; }
        public int ProductId { get; set; }
        public int? VariantId { get; set; }
        public decimal RequestedQty { get; set; }
        public decimal PickedQty { get; set; }
        /// <summary>
        /// This is the suggested location from SuggestLocations or the caller. CompleteOrder falls
        /// back to it when ActualLocationId is null.
        /// </summary>
        public int? SourceLocationId { get; set; }
        public int? ActualLocationId { get; set; }
        public string Description { get; set; }
    }
}
