/*
 * Manages put-away orders, which record products entering a warehouse and the locations they are
 * placed in. An order moves from Draft to InProgress to Completed, or to Cancelled from Draft or
 * InProgress. Each public method opens its own context, loads the order, checks its status and
 * throws InvalidOperationException with a localized message when the step is not allowed.
 * SaveOrder creates or fully rewrites a draft, StartPutAway begins the work and
 * UpdatePlacedQuantities records progress. CompleteOrder adds the placed quantities to location
 * balances through LocationStockService, then marks the order completed.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Localization;

namespace WelroRex.Services
{
    /// <summary>
    /// Yerleştirme emirleri: depoya giren ürünlerin lokasyonlara yerleştirilmesi.
    /// Taslak → Yerleştirme Başladı → Tamamlandı (lokasyon bakiyeleri artar) / İptal.
    /// </summary>
    public class PutAwayOrderService
    {
        private readonly string _connectionString;

        public PutAwayOrderService(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Lines with their product and both locations, plus the warehouse, are eager-loaded
        /// because the context is disposed on return; returns null when the ID does not exist.
        /// </summary>
        public PutAwayOrder LoadOrder(int orderId)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
            {
                return ctx.putAwayOrders
                    .Include(o => o.Lines.Select(l => l.Product))
                    .Include(o => o.Lines.Select(l => l.SuggestedLocation))
                    .Include(o => o.Lines.Select(l => l.ActualLocation))
                    .Include(o => o.Warehouse)
                    .FirstOrDefault(o => o.ID == orderId);
            }
        }

        public int SaveOrder(PutAwayOrder header, List<PutAwayOrderLineDto> lines)
        {
            // Only the first validation failure is reported, as the exception message.
            var errors = ValidateOrder(header, lines);
            if (!string.IsNullOrEmpty(errors))
                throw new InvalidOperationException(errors);

            using (var ctx = new SuiteDbContext(_connectionString))
            using (var tx = ctx.Database.BeginTransaction())
            {
                PutAwayOrder entity;

                if (header.ID == 0)
                {
                    // A new order always starts as Draft, whatever status the incoming header
                    // carries.
                    entity = new PutAwayOrder
                    {
                        OrderNo = header.OrderNo,
                        OrderDate = header.OrderDate,
                        Status = PutAwayOrderStatus.Draft,
                        Description = header.Description,
                        WarehouseId = header.WarehouseId,
                        SourceInvoiceId = header.SourceInvoiceId,
                        SourceWaybillId = header.SourceWaybillId,
                        RequestedBy = header.RequestedBy,
                        CompanyId = header.CompanyId,
                        CreateDate = DateTime.Now,
                        CreatedBy = header.CreatedBy
                    };
                    ctx.putAwayOrders.Add(entity);
                    // Saved at once so the generated ID is available for the lines' PutAwayOrderId
                    // below.
                    ctx.SaveChanges();
                }
                else
                {
                    entity = ctx.putAwayOrders.Find(header.ID);
                    if (entity == null) throw new InvalidOperationException(LanguageManager.T("Validation.RecordNotFound"));

                    // Only drafts can be edited; once put-away has started, lines change only
                    // through UpdatePlacedQuantities.
                    if (entity.Status != PutAwayOrderStatus.Draft)
                        throw new InvalidOperationException(LanguageManager.T("Form.PutAwayOrder.OnlyDraftCanEdit"));

                    // An edit replaces all lines: the existing rows are deleted and the DTO list
                    // is inserted fresh, so any line left out of the list is gone.
                    var oldLines = ctx.putAwayOrderLines.Where(l => l.PutAwayOrderId == entity.ID).ToList();
                    ctx.putAwayOrderLines.RemoveRange(oldLines);
                    ctx.SaveChanges();

                    // Source documents, requester, company and creator are set only at creation;
                    // an edit does not change them.
                    entity.OrderNo = header.OrderNo;
                    entity.OrderDate = header.OrderDate;
                    entity.Description = header.Description;
                    entity.WarehouseId = header.WarehouseId;
                    entity.UpdateDate = DateTime.Now;
                    entity.UpdatedBy = header.UpdatedBy;
                }

                foreach (var dto in lines)
                {
                    ctx.putAwayOrderLines.Add(new PutAwayOrderLine
                    {
                        PutAwayOrderId = entity.ID,
                        LineNo = dto.LineNo,
                        ProductId = dto.ProductId,
                        VariantId = dto.VariantId,
                        Quantity = dto.Quantity,
                        PlacedQty = dto.PlacedQty,
                        SuggestedLocationId = dto.SuggestedLocationId,
                        ActualLocationId = dto.ActualLocationId,
                        Description = dto.Description
                    });
                }

                // Saves the lines and any header changes together, just before the commit.
                ctx.SaveChanges();
                tx.Commit();
                return entity.ID;
            }
        }

        /// <summary>Yerleştirmeyi başlatır: Taslak → Yerleştirme Başladı.</summary>
        public void StartPutAway(int orderId, string startedBy)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
            {
                var order = ctx.putAwayOrders.Find(orderId);
                if (order == null) throw new InvalidOperationException(LanguageManager.T("Validation.RecordNotFound"));
                if (order.Status != PutAwayOrderStatus.Draft)
                    throw new InvalidOperationException(LanguageManager.T("Form.PutAwayOrder.OnlyDraftCanStart"));

                // Only a Draft can start; the order's lines are not touched here.
                order.Status = PutAwayOrderStatus.InProgress;
                order.UpdateDate = DateTime.Now;
                order.UpdatedBy = startedBy;
                ctx.SaveChanges();
            }
        }

        /// <summary>Yerleştirme devam ederken yerleştirilen miktarları ve lokasyonları günceller.</summary>
        public void UpdatePlacedQuantities(int orderId, List<PutAwayOrderLineDto> lines, string updatedBy)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
            {
                var order = ctx.putAwayOrders.Find(orderId);
                if (order == null) throw new InvalidOperationException(LanguageManager.T("Validation.RecordNotFound"));
                if (order.Status != PutAwayOrderStatus.InProgress)
                    throw new InvalidOperationException(LanguageManager.T("Form.PutAwayOrder.OnlyInProgressCanUpdate"));

                // The order's lines are loaded once and matched in memory by LineNo.
                var dbLines = ctx.putAwayOrderLines.Where(l => l.PutAwayOrderId == orderId).ToList();
                foreach (var dto in lines)
                {
                    // A DTO row with no matching LineNo is ignored, and order lines absent from
                    // the DTO list keep their values; if two lines share a LineNo, only the first
                    // is updated.
                    var dbLine = dbLines.FirstOrDefault(l => l.LineNo == dto.LineNo);
                    if (dbLine != null)
                    {
                        dbLine.PlacedQty = dto.PlacedQty;
                        dbLine.ActualLocationId = dto.ActualLocationId;
                    }
                }

                order.UpdateDate = DateTime.Now;
                order.UpdatedBy = updatedBy;
                ctx.SaveChanges();
            }
        }

        /// <summary>Yerleştirmeyi tamamlar: yerleştirilen miktarlar lokasyon bakiyelerine eklenir.</summary>
        public void CompleteOrder(int orderId, string completedBy)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
            {
                var order = ctx.putAwayOrders
                    .Include(o => o.Lines)
                    .FirstOrDefault(o => o.ID == orderId);

                if (order == null) throw new InvalidOperationException(LanguageManager.T("Validation.RecordNotFound"));
                if (order.Status != PutAwayOrderStatus.InProgress)
                    throw new InvalidOperationException(LanguageManager.T("Form.PutAwayOrder.OnlyInProgressCanComplete"));

                // Only lines with a positive placed quantity count; completing an order with
                // nothing placed is refused.
                var placedLines = order.Lines.Where(l => l.PlacedQty > 0).ToList();
                if (!placedLines.Any())
                    throw new InvalidOperationException(LanguageManager.T("Form.PutAwayOrder.NoPlacedItems"));

                // Each Increase call receives this same context.
                var locationSvc = new LocationStockService(_connectionString);
                // Lines are processed in LineNo order, so balance updates happen in a repeatable
                // sequence.
                foreach (var line in placedLines.OrderBy(l => l.LineNo))
                {
                    // The actual location wins and the suggested one is the fallback; a line with
                    // neither adds nothing, yet the order still completes. Only PlacedQty is
                    // added: a line with Quantity 10 and PlacedQty 7 adds 7.
                    int? locId = line.ActualLocationId ?? line.SuggestedLocationId;
                    if (locId.HasValue)
                    {
                        locationSvc.Increase(ctx, line.ProductId, line.VariantId, order.WarehouseId, locId.Value, line.PlacedQty, order.CompanyId);
                    }
                }

                // The status changes only after every Increase call has run, so an exception there
                // leaves the order InProgress.
                order.Status = PutAwayOrderStatus.Completed;
                order.CompletedBy = completedBy;
                order.CompletedDate = DateTime.Now;
                order.UpdateDate = DateTime.Now;
                order.UpdatedBy = completedBy;
                ctx.SaveChanges();
            }
        }

        /// <summary>Yerleştirme emrini iptal eder.</summary>
        public void CancelOrder(int orderId, string cancelledBy)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
            {
                var order = ctx.putAwayOrders.Find(orderId);
                if (order == null) throw new InvalidOperationException(LanguageManager.T("Validation.RecordNotFound"));
                // Draft and InProgress orders can be cancelled; cancelling changes only the status
                // and audit fields, with no balance change.
                if (order.Status == PutAwayOrderStatus.Completed || order.Status == PutAwayOrderStatus.Cancelled)
                    throw new InvalidOperationException(LanguageManager.T("Form.PutAwayOrder.CannotCancel"));

                order.Status = PutAwayOrderStatus.Cancelled;
                order.UpdateDate = DateTime.Now;
                order.UpdatedBy = cancelledBy;
                ctx.SaveChanges();
            }
        }

        /// <summary>Kayıt öncesi doğrulama.</summary>
        public string ValidateOrder(PutAwayOrder header, List<PutAwayOrderLineDto> lines)
        {
            // Checks run in this order and return the first failing message; null means the order
            // is valid.
            if (string.IsNullOrWhiteSpace(header.OrderNo))
                return LanguageManager.T("Validation.OrderNoRequired");

            // default(DateTime) is the unset value, so a header whose date was never assigned
            // fails here.
            if (header.OrderDate == default(DateTime))
                return LanguageManager.T("Validation.OrderDateRequired");

            if (header.WarehouseId <= 0)
                return LanguageManager.T("Validation.SelectWarehouse");

            if (lines == null || lines.Count == 0)
                return LanguageManager.T("Validation.AtLeastOneRow");

            // Row messages are formatted with the line's LineNo, so the user sees the row number
            // the DTO carries.
            foreach (var line in lines)
            {
                if (line.ProductId <= 0)
                    return string.Format(LanguageManager.T("Validation.InvalidProductOnRow"), line.LineNo);
                if (line.Quantity <= 0)
                    return string.Format(LanguageManager.T("Validation.QuantityMustBePositiveOnRow"), line.LineNo);
            }

            return null;
        }
    }

    /// <summary>Yerleştirme emri satırı DTO.</summary>
    public class PutAwayOrderLineDto
    {
        public int LineNo { get; set; }
        public int ProductId { get; set; }
        public int? VariantId { get; set; }
        public decimal Quantity { get; set; }
        public decimal PlacedQty { get; set; }
        public int? SuggestedLocationId { get; set; }
        public int? ActualLocationId { get; set; }
        public string Description { get; set; }
    }
}
