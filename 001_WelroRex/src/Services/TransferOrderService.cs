/*
 * Manages warehouse transfer orders through their life cycle: saving a draft header with its
 * lines, approving it into a stock voucher of slip type 5, cancelling it, and validating input.
 * SaveOrder calls ValidateOrder before it opens its transaction. ApproveOrder reads the saved
 * lines and writes a voucher with one line per order line. When the active company tracks
 * locations, it also moves per-location balances through LocationStockService on the same context,
 * so those changes commit or roll back with the voucher. LocationStockService keeps one
 * WarehouseLocationStock row per product, variant and location and creates that row the first time
 * it is touched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Localization;

namespace WelroRex.Services
{
    /// <summary>
    /// Depo Emri servisi — transfer emirlerini yönetir.
    /// Sevkiyat Emri + Giriş Emri ile aynı iş akışı paterni.
    ///
    /// İŞ AKIŞI:
    ///   Taslak → (Onayla) → StockVoucher(SlipType=5) oluştur
    ///     → Kaynak depo/yerden çıkış, hedef depo/yere giriş
    ///     → Status=Completed
    /// </summary>
    public class TransferOrderService
    {
        /// <summary>
        /// Connection string used for every SuiteDbContext this service opens. No context is held
        /// between calls, so each public method runs as its own unit of work.
        /// </summary>
        private readonly string _connectionString;

        public TransferOrderService(string connectionString)
        {
            _connectionString = connectionString;
        }
        /// <summary>
        /// Siparişi satırları, lokasyonları ve depoları ile getirir.
        /// </summary>
        public TransferOrder LoadOrder(int orderId)
        {
            // Returns null when no order has the ID. Lines with their product and both locations,
            // and both warehouses, are loaded eagerly here because the context is disposed before
            // the caller uses the result.
            using (var ctx = new SuiteDbContext(_connectionString))
            {
                return ctx.transferOrders
                    .Include(o => o.Lines.Select(l => l.Product))
                    .Include(o => o.Lines.Select(l => l.SourceLocation))
                    .Include(o => o.Lines.Select(l => l.TargetLocation))
                    .Include(o => o.SourceWarehouse)
                    .Include(o => o.TargetWarehouse)
                    .FirstOrDefault(o => o.ID == orderId);
            }
        }

        /// <summary>
        /// Depo Emri kaydet (Taslak oluştur veya güncelle).
        /// </summary>
        public int SaveOrder(TransferOrder header, List<TransferOrderLineDto> lines)
        {
            // Validation runs before any database work, so an invalid request throws the localized
            // message from ValidateOrder without opening a transaction.
            string validationError = ValidateOrder(header, lines);
            if (!string.IsNullOrEmpty(validationError))
                throw new InvalidOperationException(validationError);

            // All writes below share one transaction. If anything throws before Commit, disposing
            // the transaction rolls back the header, the deleted lines and the new lines together.
            using (var ctx = new SuiteDbContext(_connectionString))
            using (var tx = ctx.Database.BeginTransaction())
            {
                TransferOrder order;

                // An ID of 0 means a new order. Any other ID must match an existing order that is
                // still in Draft status.
                if (header.ID == 0)
                {
                    order = new TransferOrder
                    {
                        OrderNo = header.OrderNo,
                        OrderDate = header.OrderDate,
                        Status = TransferOrderStatus.Draft,
                        Description = header.Description,
                        SourceWarehouseId = header.SourceWarehouseId,
                        TargetWarehouseId = header.TargetWarehouseId,
                        RequestedBy = header.RequestedBy,
                        CompanyId = header.CompanyId,
                        CreateDate = DateTime.Now,
                        CreatedBy = header.CreatedBy
                    };
                    ctx.transferOrders.Add(order);
                    // Saving here lets the database assign order.ID, which the new lines below
                    // need as their TransferOrderId.
                    ctx.SaveChanges();
                }
                else
                {
                    order = ctx.transferOrders.Find(header.ID);
                    if (order == null)
                        throw new InvalidOperationException(LanguageManager.T("Validation.RecordNotFound"));
                    // Only Draft orders may be edited. PendingApproval, Approved, Completed and
                    // Cancelled orders all throw here.
                    if (order.Status != TransferOrderStatus.Draft)
                        throw new InvalidOperationException(LanguageManager.T("Form.TransferOrder.OnlyDraftCanEdit"));

                    // Existing lines are deleted and flushed rather than merged, so after the save
                    // the order holds exactly the incoming list. Any stored line missing from that
                    // list is removed.
                    var oldLines = ctx.transferOrderLines.Where(l => l.TransferOrderId == order.ID).ToList();
                    ctx.transferOrderLines.RemoveRange(oldLines);
                    ctx.SaveChanges();

                    // Only these header fields are overwritten on update. Status, RequestedBy,
                    // CompanyId and the creation fields keep their stored values.
                    order.OrderNo = header.OrderNo;
                    order.OrderDate = header.OrderDate;
                    order.Description = header.Description;
                    order.SourceWarehouseId = header.SourceWarehouseId;
                    order.TargetWarehouseId = header.TargetWarehouseId;
                    order.UpdateDate = DateTime.Now;
                    order.UpdatedBy = header.UpdatedBy;
                }

                // Line numbers, quantities and locations are copied as given, since ValidateOrder
                // has already checked them.
                foreach (var lineDto in lines)
                {
                    ctx.transferOrderLines.Add(new TransferOrderLine
                    {
                        TransferOrderId = order.ID,
                        LineNo = lineDto.LineNo,
                        ProductId = lineDto.ProductId,
                        Quantity = lineDto.Quantity,
                        Description = lineDto.Description,
                        VariantId = lineDto.VariantId,
                        SourceLocationId = lineDto.SourceLocationId,
                        TargetLocationId = lineDto.TargetLocationId
                    });
                }

                ctx.SaveChanges();
                tx.Commit();
                // For a new order this is the identity assigned at the first SaveChanges.
                return order.ID;
            }
        }

        /// <summary>
        /// Siparişi onayla ve stok hareketi oluştur.
        /// StockVoucher (SlipType=5) olarak kaydedilir.
        /// </summary>
        public int ApproveOrder(int orderId, string approvedBy)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
            using (var tx = ctx.Database.BeginTransaction())
            {
                // Only the lines are loaded, because products and locations are referenced by ID
                // when building the voucher and moving stock.
                var order = ctx.transferOrders
                    .Include(o => o.Lines)
                    .FirstOrDefault(o => o.ID == orderId);

                if (order == null)
                    throw new InvalidOperationException(LanguageManager.T("Validation.RecordNotFound"));
                // Only Draft and PendingApproval orders can be approved. Any other status throws
                // before anything is written.
                if (order.Status != TransferOrderStatus.Draft && order.Status != TransferOrderStatus.PendingApproval)
                    throw new InvalidOperationException(LanguageManager.T("Form.TransferOrder.OnlyDraftCanApprove"));

                // 1) Stok Fişi oluştur (SlipType=5)
                var stockVoucher = new StockVoucher
                {
                    SlipType = StockVoucherType.DepoAktarim, // 5
                    VoucherNo = order.OrderNo,
                    VoucherDate = DateTime.Now,
                    Description = $"Transfer Emri #{order.OrderNo} - {order.Description}",
                    WarehouseId = order.SourceWarehouseId,
                    TargetWarehouseId = order.TargetWarehouseId,
                    IsApproved = true,
                    CompanyId = order.CompanyId,
                    CreateDate = DateTime.Now,
                    CreatedBy = approvedBy
                };
                ctx.stockVouchers.Add(stockVoucher);
                // Saved immediately so that stockVoucher.ID is known for the voucher lines and for
                // order.StockVoucherId.
                ctx.SaveChanges();

                // 2) Sipariş satırlarındaki lokasyon bilgisini Fiş satırlarına taşı
                foreach (var line in order.Lines.OrderBy(l => l.LineNo))
                {
                    // Each order line becomes one voucher line, in LineNo order. The source
                    // location goes to WarehouseLocationId and the target location to
                    // TargetWarehouseLocationId.
                    ctx.stockVoucherLines.Add(new StockVoucherLine
                    {
                        VoucherId = stockVoucher.ID,
                        LineNo = line.LineNo,
                        ProductId = line.ProductId,
                        Quantity = line.Quantity,
                        Description = line.Description,
                        VariantId = line.VariantId,
                        WarehouseLocationId = line.SourceLocationId,
                        TargetWarehouseLocationId = line.TargetLocationId
                    });
                }

                // 3) Lokasyon bazlı stok aktarımı
                var settings = MainForm.ActiveCompanySettings;
                // Location balances move only when the active company settings exist and enable
                // location tracking. With null settings the voucher is still written, but no
                // WarehouseLocationStock row changes.
                bool locationEnabled = settings != null && settings.LocationTrackingEnabled;

                if (locationEnabled)
                {
                    var locationService = new LocationStockService(_connectionString);
                    // Example of the branch choice: source and target warehouses 4 and 4 make
                    // sameWarehouse true, so a line needs both locations to move stock. Warehouses
                    // 4 and 9 make it false, and each side moves on its own.
                    bool sameWarehouse = order.SourceWarehouseId == order.TargetWarehouseId;

                    foreach (var line in order.Lines)
                    {
                        // Within one warehouse, a line missing either location matches neither
                        // branch and moves no location stock.
                        if (sameWarehouse && line.SourceLocationId.HasValue && line.TargetLocationId.HasValue)
                        {
                            // Transfer decreases the source first, so insufficient stock throws
                            // before the target is increased. The exception aborts the whole
                            // approval, because Commit is never reached.
                            locationService.Transfer(
                                ctx, line.ProductId, line.VariantId,
                                order.SourceWarehouseId, line.SourceLocationId.Value,
                                order.TargetWarehouseId, line.TargetLocationId.Value,
                                line.Quantity, order.CompanyId);
                        }
                        else if (!sameWarehouse)
                        {
                            // Between warehouses each side is optional: a missing source location
                            // skips the decrease and a missing target location skips the increase.
                            // For example, a 10-unit line with only a target location adds 10
                            // there without taking any from a location.
                            if (line.SourceLocationId.HasValue)
                            {
                                locationService.Decrease(
                                    ctx, line.ProductId, line.VariantId,
                                    order.SourceWarehouseId, line.SourceLocationId.Value,
                                    line.Quantity, order.CompanyId);
                            }
                            if (line.TargetLocationId.HasValue)
                            {
                                locationService.Increase(
                                    ctx, line.ProductId, line.VariantId,
                                    order.TargetWarehouseId, line.TargetLocationId.Value,
                                    line.Quantity, order.CompanyId);
                            }
                        }
                    }
                }

                // 4) Sipariş durumunu güncelle
                order.Status = TransferOrderStatus.Approved;
                // Status passes through Approved but ends as Completed in the same save. The
                // stored order is Completed, approved and completed at the same moment, and linked
                // to the new voucher.
                order.ApprovedBy = approvedBy;
                order.ApprovedDate = DateTime.Now;
                order.CompletedDate = DateTime.Now;
                order.StockVoucherId = stockVoucher.ID;
                order.Status = TransferOrderStatus.Completed;
                order.UpdateDate = DateTime.Now;
                order.UpdatedBy = approvedBy;

                // This single save writes the voucher lines, every location balance change tracked
                // by LocationStockService on this context, and the order update, all before the
                // commit.
                ctx.SaveChanges();
                tx.Commit();

                // Returns the voucher ID, not the order ID.
                return stockVoucher.ID;
            }
        }

        /// <summary>
        /// Siparişi iptal et.
        /// </summary>
        public void CancelOrder(int orderId, string cancelledBy)
        {
            // Cancellation uses no explicit transaction, since it updates a single row.
            using (var ctx = new SuiteDbContext(_connectionString))
            {
                var order = ctx.transferOrders.Find(orderId);

                if (order == null)
                    throw new InvalidOperationException(LanguageManager.T("Validation.RecordNotFound"));
                // Completed orders, which include every approved one, cannot be cancelled, and
                // cancelling twice throws. Draft and PendingApproval orders become Cancelled.
                if (order.Status == TransferOrderStatus.Completed)
                    throw new InvalidOperationException(LanguageManager.T("Form.TransferOrder.CannotCancel"));
                if (order.Status == TransferOrderStatus.Cancelled)
                    throw new InvalidOperationException(LanguageManager.T("Form.TransferOrder.AlreadyCancelled"));

                order.Status = TransferOrderStatus.Cancelled;
                order.UpdateDate = DateTime.Now;
                order.UpdatedBy = cancelledBy;

                ctx.SaveChanges();
            }
        }

        /// <summary>
        /// Depo Emri doğrulama.
        /// </summary>
        public string ValidateOrder(TransferOrder header, List<TransferOrderLineDto> lines)
        {
            // Returns the first failing rule's localized message, or null when the order is valid.
            // Checks run header first, then each line in list order, then duplicates, so only one
            // error is reported at a time.
            if (string.IsNullOrWhiteSpace(header.OrderNo))
                return LanguageManager.T("Validation.OrderNoRequired");

            // The default value here is DateTime.MinValue, which is treated as no date entered.
            if (header.OrderDate == default)
                return LanguageManager.T("Validation.OrderDateRequired");

            if (header.SourceWarehouseId <= 0)
                return LanguageManager.T("Validation.SelectWarehouse");

            if (header.TargetWarehouseId <= 0)
                return LanguageManager.T("Validation.SelectTargetWarehouse");

            // A transfer inside one warehouse is allowed, but it then moves stock between
            // locations, which is why the line checks below demand both locations.
            bool sameWarehouse = header.SourceWarehouseId == header.TargetWarehouseId;

            if (lines == null || lines.Count == 0)
                return LanguageManager.T("Validation.AtLeastOneRow");

            foreach (var line in lines)
            {
                // Row messages use line.LineNo as their format argument, so the number shown is
                // the caller's LineNo, not the position in the list.
                if (line.ProductId <= 0)
                    return string.Format(LanguageManager.T("Validation.InvalidProductOnRow"), line.LineNo);

                if (line.Quantity <= 0)
                    return string.Format(LanguageManager.T("Validation.QuantityMustBePositiveOnRow"), line.LineNo);

                if (sameWarehouse && (!line.SourceLocationId.HasValue || !line.TargetLocationId.HasValue))
                    return string.Format(LanguageManager.T("Form.TransferOrder.SameWarehouseNeedsLocations"), line.LineNo);

                // Example: in warehouse 3, a line from location 7 to location 7 fails here, while
                // a line from 7 to 8 passes.
                if (sameWarehouse && line.SourceLocationId.HasValue && line.TargetLocationId.HasValue
                    && line.SourceLocationId == line.TargetLocationId)
                    return string.Format(LanguageManager.T("Form.TransferOrder.SameLocationError"), line.LineNo);
            }

            // Duplike ürün kontrolü
            var duplicates = lines.GroupBy(l => l.ProductId).Where(g => g.Count() > 1).ToList();
            // Lines are grouped by ProductId alone, so two lines with the same product and
            // different variants are also rejected.
            if (duplicates.Any())
                return LanguageManager.T("Validation.DuplicateProductInLines");

            // Null, not an empty string, signals success, and SaveOrder treats either as valid.
            return null;
        }
    }

    /// <summary>
    /// Carries one line's input into SaveOrder and ValidateOrder. SaveOrder copies every property
    /// onto a new TransferOrderLine.
    /// </summary>
    public class TransferOrderLineDto
    {
        public int LineNo { get; set; }
        public int ProductId { get; set; }
        public decimal Quantity { get; set; }
        public string Description { get; set; }
        public int? VariantId { get; set; }
        /// <summary>
        /// A null location means that side of the line gets no location movement on approval.
        /// Validation allows it only when the source and target warehouses differ.
        /// </summary>
        public int? SourceLocationId { get; set; }
        public int? TargetLocationId { get; set; }
    }

    /// <summary>
    /// Lokasyon bazlı stok aktarım servisi.
    /// Increase/Decrease/Transfer mantığının ortak kullanıma uyarlanmış halidir.
    /// </summary>
    public class LocationStockService
    {
        /// <summary>
        /// Used only by GetBalance. The other methods work on the caller's context, so their
        /// changes join the caller's transaction.
        /// </summary>
        private readonly string _connectionString;

        public LocationStockService(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Lokasyona stok girişi (artır).
        /// </summary>
        public void Increase(SuiteDbContext ctx, int productId, int? variantId,
            int warehouseId, int locationId, decimal quantity, int companyId)
        {
            // Quantities of zero or less are ignored rather than rejected.
            if (quantity <= 0) return;

            // The change is only tracked in ctx and nothing is saved here, so the caller's
            // SaveChanges persists it.
            var stock = GetOrCreate(ctx, productId, variantId, warehouseId, locationId, companyId);
            stock.Quantity += quantity;
            stock.LastMovementDate = DateTime.Now;
        }

        /// <summary>
        /// Lokasyondan stok çıkışı (azalt). Bakiye kontrolü yapar.
        /// </summary>
        public void Decrease(SuiteDbContext ctx, int productId, int? variantId,
            int warehouseId, int locationId, decimal quantity, int companyId)
        {
            if (quantity <= 0) return;

            // A missing row is created with zero quantity before the check. Decreasing from an
            // empty location therefore throws for any positive quantity, and the new row stays
            // tracked in ctx.
            var stock = GetOrCreate(ctx, productId, variantId, warehouseId, locationId, companyId);
            if (stock.Quantity < quantity)
            {
                // Product name and location path are looked up only for the error message, falling
                // back to the raw IDs when those rows are absent.
                string productName = ctx.products.Where(p => p.ID == productId)
                    .Select(p => p.Name).FirstOrDefault() ?? productId.ToString();
                string locationName = ctx.warehouseLocations.Where(l => l.ID == locationId)
                    .Select(l => l.FullPath).FirstOrDefault() ?? locationId.ToString();
                throw new InvalidOperationException(
                    string.Format(LanguageManager.T("Validation.InsufficientLocationStock"),
                        productName, locationName, stock.Quantity, quantity));
            }
            // Example: a balance of 12 with quantity 5 leaves 7. With quantity 15 the check above
            // throws and the balance stays 12.
            stock.Quantity -= quantity;
            stock.LastMovementDate = DateTime.Now;
        }

        /// <summary>
        /// Lokasyonlar arası aktarım: kaynaktan düşer, hedefe ekler.
        /// </summary>
        public void Transfer(SuiteDbContext ctx, int productId, int? variantId,
            int sourceWarehouseId, int sourceLocationId,
            int targetWarehouseId, int targetLocationId,
            decimal quantity, int companyId)
        {
            // Decrease runs first, so a shortage throws before any increase is tracked.
            Decrease(ctx, productId, variantId, sourceWarehouseId, sourceLocationId, quantity, companyId);
            Increase(ctx, productId, variantId, targetWarehouseId, targetLocationId, quantity, companyId);
        }

        /// <summary>
        /// Lokasyon bakiyesini getir.
        /// </summary>
        public decimal GetBalance(int productId, int? variantId, int locationId)
        {
            // Opens its own context, so it reads only saved data and not changes pending in
            // another context.
            using (var ctx = new SuiteDbContext(_connectionString))
            {
                // Returns 0 when no row exists, because FirstOrDefault on a decimal projection
                // yields the default value.
                var stock = ctx.warehouseLocationStocks
                    .Where(s => s.ProductId == productId
                        && s.WarehouseLocationId == locationId
                        && s.VariantId == variantId)
                    .Select(s => s.Quantity)
                    .FirstOrDefault();
                return stock;
            }
        }

        /// <summary>
        /// Lokasyonda yeterli stok var mı?
        /// </summary>
        public bool HasSufficientStock(SuiteDbContext ctx, int productId, int? variantId,
            int locationId, decimal requiredQty)
        {
            // Queries through the caller's context. A missing row counts as 0, so with no row only
            // a required quantity of 0 or less returns true.
            decimal available = ctx.warehouseLocationStocks
                .Where(s => s.ProductId == productId
                    && s.WarehouseLocationId == locationId
                    && s.VariantId == variantId)
                .Select(s => s.Quantity)
                .FirstOrDefault();
            return available >= requiredQty;
        }

        /// <summary>
        /// Mevcut lokasyon-stok kaydını bul, yoksa yeni oluştur.
        /// </summary>
        private WarehouseLocationStock GetOrCreate(SuiteDbContext ctx,
            int productId, int? variantId, int warehouseId, int locationId, int companyId)
        {
            // Rows are matched by product, location and variant only. warehouseId and companyId
            // are not part of the match and are set only on a newly created row.
            var stock = ctx.warehouseLocationStocks
                .FirstOrDefault(s => s.ProductId == productId
                    && s.WarehouseLocationId == locationId
                    && s.VariantId == variantId);

            if (stock == null)
            {
                stock = new WarehouseLocationStock
                {
                    ProductId = productId,
                    VariantId = variantId,
                    WarehouseId = warehouseId,
                    WarehouseLocationId = locationId,
                    Quantity = 0,
                    CompanyId = companyId,
                    LastMovementDate = DateTime.Now
                };
                // Added to ctx without saving, so the caller's next SaveChanges inserts the row
                // together with its quantity change.
                ctx.warehouseLocationStocks.Add(stock);
            }

            return stock;
        }
    }
}
