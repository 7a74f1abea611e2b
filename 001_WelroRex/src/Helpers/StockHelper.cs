/*
 * Derives stock, consignment and sales quantities by summing grouped invoice, stock voucher and
 * consignment rows, and records serial and lot movements. Each reporting method opens its own
 * short-lived SuiteDbContext from a connection string, groups quantities in the database, then
 * applies signs in memory by type code. GetStockBalances builds a (product, warehouse) dictionary
 * that GetTotalStock and GetWarehouseStock only read, so it must be called first. The serial and
 * lot methods work on a caller's context instead and leave most changes pending, so the caller
 * decides when they are saved.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using WelroRex.Core.Entities;
using WelroRex.Data;

namespace WelroRex.Helpers
{
    /// <summary>
    /// Helper class for calculating stock balances from invoices and stock vouchers
    /// </summary>
    public static class StockHelper
    {
        /// <summary>
        /// Gets stock balance for all products from invoices and stock vouchers
        /// Returns Dictionary with (ProductId, WarehouseId) as key and Total Balance as value
        /// </summary>
        public static Dictionary<(int ProductId, int WarehouseId), decimal> GetStockBalances(string connectionString, int? companyId)
        {
            // Keys are (ProductId, WarehouseId) and values are signed running totals. A pair with
            // no counted movement never gets a key.
            var balances = new Dictionary<(int, int), decimal>();

            // Invoice types
            // Incoming: Alis (11), AlisIade (2) -> + Quantity
            // Outgoing: Satis (1), SatisIade (12) -> - Quantity
            int typeAlis = 11;
            int typeAlisIade = 2;
            int typeSatis = 1;
            int typeSatisIade = 12;

            // Stock voucher types
            int typeTransfer = 5;
            // Voucher codes are only compared with SlipType, and invoice codes only with
            // InvoiceType. Voucher values 2 and 1 can therefore equal invoice values without
            // clashing.
            int typeGiris = 2;
            int typeSayimArtis = 4;
            int typeCikis = 1;
            int typeSayimEksi = 3;

            // One context serves both queries and is disposed before the dictionary is returned.
            using (var db = new SuiteDbContext(connectionString))
            {
                // Invoice movements
                var invoiceMovements = db.invoiceDetails
                    .Where(d => d.ProductId != null)
                    .Join(db.invoices,
                        d => d.InvoiceId,
                        i => i.ID,
                        (d, i) => new { d, i })
                    .Where(x => (companyId == null || x.i.CompanyId == companyId) && x.i.WarehouseId != null) // Optional company filter
                    .GroupBy(x => new 
                    { 
                        ProductId = (int)x.d.ProductId, 
                        WarehouseId = (int)x.i.WarehouseId, 
                        Type = (int)x.i.InvoiceType 
                    })
                    .Select(g => new 
                    { 
                        g.Key.ProductId, 
                        g.Key.WarehouseId, 
                        g.Key.Type, 
                        TotalQty = g.Sum(x => x.d.Quantity) 
                    })
                    .ToList();

                // Rows arrive already summed per product, warehouse and invoice type. Detail lines
                // with no product, and invoices with no warehouse, never reach this loop. A null
                // companyId lets every company through.
                foreach (var m in invoiceMovements)
                {
                    decimal change;
                    int type = m.Type;

                    // Example for one key: type 11 rows totalling 10 and type 1 rows totalling 4
                    // give 10 - 4 = 6. Any other invoice type is skipped and does not touch the
                    // balance.
                    if (type == typeAlis || type == typeAlisIade)
                        change = m.TotalQty;
                    else if (type == typeSatis || type == typeSatisIade)
                        change = -m.TotalQty;
                    else
                        continue;

                    var key = (m.ProductId, m.WarehouseId);
                    // The key is created at zero first, because += on a missing key would throw.
                    if (!balances.ContainsKey(key)) balances[key] = 0;
                    balances[key] += change;
                }

                // Stock Voucher movements
                var stockMovements = db.stockVoucherLines
                    .Join(db.stockVouchers,
                        l => l.VoucherId,
                        v => v.ID,
                        (l, v) => new { l, v })
                    .Where(x => companyId == null || x.v.CompanyId == companyId)
                    .GroupBy(x => new
                    {
                        ProductId = x.l.ProductId,
                        WarehouseId = x.v.WarehouseId, 
                        TargetWarehouseId = x.v.TargetWarehouseId,
                        Type = (int)x.v.SlipType
                    })
                    .Select(g => new
                    {
                        g.Key.ProductId,
                        g.Key.WarehouseId,
                        g.Key.TargetWarehouseId,
                        g.Key.Type,
                        TotalQty = g.Sum(x => x.l.Quantity)
                    })
                    .ToList();

                // Groups also split on TargetWarehouseId, so transfers from one warehouse to
                // different targets arrive as separate rows.
                foreach (var m in stockMovements)
                {
                    decimal change = 0;
                    int type = m.Type;

                    // Types 2 and 4 add to the voucher's own warehouse, and types 1 and 3 subtract
                    // from it. The result is applied after the if chain.
                    if (type == typeGiris || type == typeSayimArtis)
                    {
                        change = m.TotalQty;
                    }
                    else if (type == typeCikis || type == typeSayimEksi)
                    {
                        change = -m.TotalQty;
                    }
                    else if (type == typeTransfer)
                    {
                        // Out from WarehouseId
                        if (!balances.ContainsKey((m.ProductId, m.WarehouseId))) balances[(m.ProductId, m.WarehouseId)] = 0;
                        // A transfer moves quantity between two keys. For example, 5 units from
                        // warehouse 3 to warehouse 7 give (p,3) -5 and (p,7) +5. With no target,
                        // only the source decreases.
                        balances[(m.ProductId, m.WarehouseId)] -= m.TotalQty;

                        // In to TargetWarehouseId
                        if (m.TargetWarehouseId.HasValue)
                        {
                            if (!balances.ContainsKey((m.ProductId, m.TargetWarehouseId.Value))) balances[(m.ProductId, m.TargetWarehouseId.Value)] = 0;
                            balances[(m.ProductId, m.TargetWarehouseId.Value)] += m.TotalQty;
                        }
                        // Skips the shared update below, which would otherwise apply change = 0 to
                        // the source a second time.
                        continue; 
                    }
                    else
                    {
                        // Any slip type outside the five known codes is ignored.
                        continue;
                    }

                    // For Giris, Cikis, Sayim
                    if (!balances.ContainsKey((m.ProductId, m.WarehouseId))) balances[(m.ProductId, m.WarehouseId)] = 0;
                    // Reached only for types 1 to 4, with change already signed.
                    balances[(m.ProductId, m.WarehouseId)] += change;
                }
            }

            // Balances can be negative when outgoing quantities exceed incoming ones. Keys whose
            // movements cancel out remain, with the value 0.
            return balances;
        }
        
        /// <summary>
        /// Gets total stock for a specific product across all warehouses from provided balances
        /// </summary>
        public static decimal GetTotalStock(int productId, Dictionary<(int, int), decimal> balances)
        {
            // Scans every entry and adds those for this product across all warehouses. For
            // example, (p,1)=4 and (p,2)=-1 give 3. A product with no entries gives 0.
            return balances.Where(b => b.Key.Item1 == productId).Sum(b => b.Value);
        }

        /// <summary>
        /// Gets stock for a specific product in a specific warehouse
        /// </summary>
        public static decimal GetWarehouseStock(int productId, int warehouseId, Dictionary<(int, int), decimal> balances)
        {
            var key = (productId, warehouseId);
            // A pair with no recorded movement reads as 0 instead of throwing.
            return balances.ContainsKey(key) ? balances[key] : 0;
        }

        /// <summary>
        /// Gets detailed stock breakdown by warehouse for a specific product
        /// </summary>
        public static List<(string WarehouseName, decimal Stock)> GetProductStockByWarehouse(string connectionString, int? companyId, int productId)
        {
            using (var db = new SuiteDbContext(connectionString))
            {
                // Only non-deleted warehouses in the company scope, ordered by name, become rows
                // in the result. This holds even for warehouses with no movement.
                var warehouses = db.warehouses.Where(w => !w.IsDeleted && (companyId == null || w.CompanyId == companyId)).OrderBy(w => w.Name).ToList();
                
                // Calculate stock from invoices (Same logic as above)
                var invoiceMoves = db.invoiceDetails
                    .Where(d => d.ProductId == productId)
                    .Join(db.invoices, d => d.InvoiceId, i => i.ID, (d, i) => new { d, i })
                    .Where(x => (companyId == null || x.i.CompanyId == companyId) && x.i.WarehouseId != null)
                    .GroupBy(x => new { 
                        WarehouseId = (int)x.i.WarehouseId, 
                        Type = (int)x.i.InvoiceType
                    })
                    .Select(g => new {
                         g.Key.WarehouseId,
                         g.Key.Type,
                         TotalQty = g.Sum(x => x.d.Quantity)
                    })
                    .ToList();

                // Applies the same per-type sign rules as GetStockBalances, but filters to one
                // product before the join. Grouping is therefore by warehouse and type only.
                int typeTransfer = 5;
                   
                var stockMoves = db.stockVoucherLines
                    .Where(l => l.ProductId == productId)
                    .Join(db.stockVouchers, l => l.VoucherId, v => v.ID, (l, v) => new { l, v })
                    .Where(x => companyId == null || x.v.CompanyId == companyId)
                    .GroupBy(x => new {
                        x.v.WarehouseId,
                        TargetId = x.v.TargetWarehouseId,
                        Type = (int)x.v.SlipType
                    })
                    .Select(g => new {
                        g.Key.WarehouseId,
                        g.Key.TargetId,
                        g.Key.Type,
                        TotalQty = g.Sum(x => x.l.Quantity)
                    })
                    .ToList();

                // Keyed by warehouse ID alone because the product is fixed.
                var dictionary = new Dictionary<int, decimal>();
                int typeAlis = 11;
                int typeAlisIade = 2;
                int typeSatis = 1;
                int typeSatisIade = 12;
                int typeGiris = 2;
                int typeSayimArtis = 4;
                int typeCikis = 1;
                int typeSayimEksi = 3;
                
                // Add invoice movements
                foreach (var item in invoiceMoves)
                {
                    decimal change;
                    if (item.Type == typeAlis || item.Type == typeAlisIade)
                        change = item.TotalQty;
                    else if (item.Type == typeSatis || item.Type == typeSatisIade)
                        change = -item.TotalQty;
                    else
                        continue;

                    // Creates the warehouse entry at zero before adding the signed invoice
                    // quantity.
                    if (!dictionary.ContainsKey(item.WarehouseId)) dictionary[item.WarehouseId] = 0;
                    dictionary[item.WarehouseId] += change;
                }

                foreach (var item in stockMoves)
                {
                    decimal change = 0;

                     if (item.Type == typeGiris || item.Type == typeSayimArtis)
                        change = item.TotalQty;
                     else if (item.Type == typeCikis || item.Type == typeSayimEksi)
                        change = -item.TotalQty;
                     else if (item.Type == typeTransfer)
                     {
                          // Same transfer handling: subtract from the source, add to the target if
                          // there is one, then skip the shared update.
                          if (!dictionary.ContainsKey(item.WarehouseId)) dictionary[item.WarehouseId] = 0;
                          dictionary[item.WarehouseId] -= item.TotalQty;

                          if (item.TargetId.HasValue)
                          {
                              if (!dictionary.ContainsKey(item.TargetId.Value)) dictionary[item.TargetId.Value] = 0;
                              dictionary[item.TargetId.Value] += item.TotalQty;
                          }
                          continue;
                     }
                     else
                        continue;

                    // Only types 1 to 4 reach this point.
                    if (!dictionary.ContainsKey(item.WarehouseId)) dictionary[item.WarehouseId] = 0;
                    dictionary[item.WarehouseId] += change;
                }
                
                // Totals for warehouses missing from the filtered list are dropped, for example
                // deleted ones. Listed warehouses with no movement show 0.
                var list = new List<(string, decimal)>();
                foreach (var wh in warehouses)
                {
                    decimal stock = dictionary.ContainsKey(wh.ID) ? dictionary[wh.ID] : 0;
                    list.Add((wh.Name, stock));
                }
                
                return list;
            }
        }

        /// <summary>
        /// Gets the quantity of a product held in consignment (emanet): received on consignment receipts that are not
        /// cancelled, less what has been delivered back.
        /// </summary>
        public static decimal GetConsignmentBalance(string connectionString, int? companyId, int productId)
        {
            // Uses one context for all three queries, so the ID query below can be embedded in
            // both sums.
            using (var db = new SuiteDbContext(connectionString))
            {
                // Stays an unexecuted IQueryable, so each Contains below becomes a subquery in SQL
                // rather than a loaded list. Receipts with status Cancelled are excluded.
                var lineIds = db.consignmentReceiptLines
                    .Where(l => l.ProductId == productId)
                    .Join(db.consignmentReceipts, l => l.ConsignmentReceiptId, r => r.ID, (l, r) => new { l, r })
                    .Where(x => (companyId == null || x.r.CompanyId == companyId) && x.r.Status != ConsignmentStatus.Cancelled)
                    .Select(x => x.l.ID);

                // The cast to decimal? lets an empty set sum to null, which becomes 0. A
                // non-nullable Sum over no rows would throw in Entity Framework.
                decimal received = db.consignmentReceiptLines
                    .Where(l => lineIds.Contains(l.ID))
                    .Sum(l => (decimal?)l.ReceivedQty) ?? 0;
                // Counts only deliveries tied to the same non-cancelled receipt lines.
                decimal delivered = db.consignmentDeliveryLines
                    .Where(d => lineIds.Contains(d.ConsignmentReceiptLineId))
                    .Sum(d => (decimal?)d.DeliveredQty) ?? 0;
                // For example, 10 received and 3 delivered leave 7. The result goes negative if
                // deliveries exceed receipts.
                return received - delivered;
            }
        }

        /// <summary>
        /// Records a purchase through the stock costing service.
        /// </summary>
        public static void UpdateAverageCost(string connectionString, int? companyId, int productId, decimal purchasedQty, decimal unitPrice)
        {
            // Forwards to StockCostingService.RecordPurchase with fixed extra arguments: 0, the
            // tag "Legacy", null and the current local time. Only the product, quantity and price
            // come from the caller.
            WelroRex.Services.StockCostingService.RecordPurchase(
                connectionString, companyId, productId, 0, purchasedQty, unitPrice, "Legacy", null, DateTime.Now
            );
        }

        // =================================================================
        // SERIAL NUMBER / LOT MOVEMENT TRACKING
        // =================================================================

        /// <summary>
        /// Saves serial/lot movement records when a StockVoucherLine is saved.
        /// Also updates ProductSerialNumber.Status and WarehouseId.
        /// </summary>
        public static void SaveSerialLotMovements(SuiteDbContext ctx, int stockVoucherLineId,
            int productId, int? warehouseId, bool isIncoming,
            List<int> serialIds, List<string> newSerialNumbers, List<(int lotId, decimal qty)> lotSelections)
        {
            // Links every created row to the stock voucher line and leaves the waybill and invoice
            // links null.
            SaveMovementsInternal(ctx, productId, warehouseId, isIncoming, serialIds, newSerialNumbers, lotSelections,
                stockVoucherLineId: stockVoucherLineId);
        }

        /// <summary>
        /// Saves serial/lot movement records linked to a WaybillDetail (Irsaliye).
        /// </summary>
        public static void SaveSerialLotMovementsForWaybill(SuiteDbContext ctx, int waybillDetailId,
            int productId, int? warehouseId, bool isIncoming,
            List<int> serialIds, List<string> newSerialNumbers, List<(int lotId, decimal qty)> lotSelections)
        {
            // Links every created row to the waybill detail and leaves the other two links null.
            SaveMovementsInternal(ctx, productId, warehouseId, isIncoming, serialIds, newSerialNumbers, lotSelections,
                waybillDetailId: waybillDetailId);
        }
        /// <summary>
        /// Invoice-detail counterpart of the two methods above: rows get InvoiceDetailId set and
        /// the other two links left null.
        /// </summary>
        public static void SaveSerialLotMovementsForInvoice(SuiteDbContext ctx, int invoiceDetailId,
            int productId, int? warehouseId, bool isIncoming,
            List<int> serialIds, List<string> newSerialNumbers, List<(int lotId, decimal qty)> lotSelections)
        {
            SaveMovementsInternal(ctx, productId, warehouseId, isIncoming, serialIds, newSerialNumbers, lotSelections,
                invoiceDetailId: invoiceDetailId);
        }

        /// <summary>
        /// Each public wrapper sets exactly one link ID, which is copied onto every
        /// StockMovementSerial row. The three input lists are handled in order, and each may be
        /// null or empty. Apart from the per-serial save below, changes stay pending on ctx until
        /// the caller saves.
        /// </summary>
        private static void SaveMovementsInternal(SuiteDbContext ctx, int productId, int? warehouseId, bool isIncoming,
            List<int> serialIds, List<string> newSerialNumbers, List<(int lotId, decimal qty)> lotSelections,
            int? stockVoucherLineId = null, int? waybillDetailId = null, int? invoiceDetailId = null)
        {
            // Existing serials selected from popup
            if (serialIds != null && serialIds.Count > 0)
            {
                // One movement row per selected serial, each with quantity 1. A duplicated ID in
                // the list yields duplicate rows.
                foreach (var serialId in serialIds)
                {
                    ctx.stockMovementSerials.Add(new StockMovementSerial
                    {
                        StockVoucherLineId = stockVoucherLineId,
                        WaybillDetailId = waybillDetailId,
                        InvoiceDetailId = invoiceDetailId,
                        SerialNumberId = serialId,
                        Quantity = 1
                    });

                    // Loads the serial so its status change is tracked by ctx. An unknown ID still
                    // gets a movement row but no status update.
                    var serial = ctx.productSerialNumbers.FirstOrDefault(s => s.ID == serialId);
                    if (serial != null)
                    {
                        // Incoming marks the serial InStock and moves it to this warehouse.
                        // Outgoing marks it Sold but leaves WarehouseId as it was.
                        if (isIncoming)
                        {
                            serial.Status = SerialNumberStatus.InStock;
                            serial.WarehouseId = warehouseId;
                        }
                        else
                        {
                            serial.Status = SerialNumberStatus.Sold;
                        }
                    }
                }
            }

            // New serials typed by user
            if (newSerialNumbers != null && newSerialNumbers.Count > 0)
            {
                // Typed serials are always created as InStock in the given warehouse, whatever
                // isIncoming is.
                foreach (var sn in newSerialNumbers)
                {
                    var newSerial = new ProductSerialNumber
                    {
                        ProductId = productId,
                        SerialNumber = sn,
                        WarehouseId = warehouseId,
                        Status = SerialNumberStatus.InStock,
                        IsActive = true,
                        CompanyId = MainForm.ActiveCompanyId ?? 0,
                        CreatedDate = DateTime.Now,
                        CreatedBy = MainForm.ActiveUserLogin
                    };
                    ctx.productSerialNumbers.Add(newSerial);
                    // Saving here gives newSerial a database ID for the movement row. It also
                    // saves everything already pending on ctx, including earlier movement rows and
                    // status changes.
                    ctx.SaveChanges(); // Assign ID

                    // Added after the save, so this row stays pending until the next SaveChanges,
                    // either in a later loop pass or by the caller.
                    ctx.stockMovementSerials.Add(new StockMovementSerial
                    {
                        StockVoucherLineId = stockVoucherLineId,
                        WaybillDetailId = waybillDetailId,
                        InvoiceDetailId = invoiceDetailId,
                        SerialNumberId = newSerial.ID,
                        Quantity = 1
                    });
                }
            }

            // Lot selections
            if (lotSelections != null && lotSelections.Count > 0)
            {
                // Lot rows carry LotId and the chosen quantity, leave SerialNumberId unset, and
                // change no lot or serial record.
                foreach (var (lotId, qty) in lotSelections)
                {
                    ctx.stockMovementSerials.Add(new StockMovementSerial
                    {
                        StockVoucherLineId = stockVoucherLineId,
                        WaybillDetailId = waybillDetailId,
                        InvoiceDetailId = invoiceDetailId,
                        LotId = lotId,
                        Quantity = qty
                    });
                }
            }
        }

        /// <summary>
        /// Deletes serial/lot movements and reverts serial status.
        /// Call before deleting a StockVoucherLine or during edit.
        /// </summary>
        public static void DeleteSerialLotMovements(SuiteDbContext ctx, int? stockVoucherLineId = null, int? waybillDetailId = null, int? invoiceDetailId = null)
        {
            // Only one link is used, with priority stock voucher line, then waybill detail, then
            // invoice detail. The other IDs are ignored even if given.
            IQueryable<StockMovementSerial> query = ctx.stockMovementSerials.AsQueryable();
            
            if (stockVoucherLineId.HasValue)
            {
                query = query.Where(m => m.StockVoucherLineId == stockVoucherLineId.Value);
            }
            else if (waybillDetailId.HasValue)
            {
                query = query.Where(m => m.WaybillDetailId == waybillDetailId.Value);
            }
            else if (invoiceDetailId.HasValue)
            {
                query = query.Where(m => m.InvoiceDetailId == invoiceDetailId.Value);
            }
            else
            {
                // With no ID given, nothing is queried or changed.
                return;
            }

            // Loaded into memory so each row can be inspected and then passed to RemoveRange.
            var movements = query.ToList();

            // Revert serial statuses
            foreach (var m in movements)
            {
                // Lot rows have no SerialNumberId and are only removed.
                if (m.SerialNumberId.HasValue)
                {
                    // Every linked serial goes back to InStock, whatever the movement direction
                    // was. WarehouseId is not restored.
                    var serial = ctx.productSerialNumbers.FirstOrDefault(s => s.ID == m.SerialNumberId.Value);
                    if (serial != null)
                    {
                        // Whether it was sold or transferred, set it back to Active
                        serial.Status = SerialNumberStatus.InStock;
                    }
                }
            }

            // Only marks the rows for deletion. Nothing is removed until the caller calls
            // SaveChanges on ctx.
            ctx.stockMovementSerials.RemoveRange(movements);
        }

        /// <summary>
        /// Gets the total annual sales quantity (last 12 months) for a product.
        /// </summary>
        public static decimal GetAnnualSalesQty(string connectionString, int? companyId, int productId)
        {
            using (var db = new SuiteDbContext(connectionString))
            {
                // The cutoff is local time minus 12 calendar months. A call on the 15th counts
                // invoices dated from the 15th of that month a year earlier, at the same time of
                // day.
                var cutoff = DateTime.Now.AddMonths(-12);
                // Only invoices of type 1 are counted. Type 12 invoices, which the balance methods
                // also subtract, are not included here.
                int typeSatis = 1;
                
                var qty = db.invoiceDetails
                    .Where(d => d.ProductId == productId)
                    .Join(db.invoices, d => d.InvoiceId, i => i.ID, (d, i) => new { d, i })
                    .Where(x => (int)x.i.InvoiceType == typeSatis && x.i.InvoiceDate >= cutoff && (companyId == null || x.i.CompanyId == companyId))
                    .Sum(x => (decimal?)x.d.Quantity) ?? 0;
                
                // The decimal? cast in the Sum makes a product with no matching sales return 0
                // rather than throw.
                return qty;
            }
        }
    }
}
