/*
 * Tracks the cost of stock and prices sales using one of two costing methods, chosen by an active
 * parameter row: a weighted average kept on the product, or FIFO cost layers kept for each
 * product. A purchase either adds a layer or blends its cost into the product average, and a sale
 * either uses up the oldest layers or is priced at the current average. Each public method opens
 * its own context from the connection string. FIFO paths save layer changes before recomputing the
 * product's AverageCost from its open layers, then save again. RebuildFifoLayers deletes a
 * company's layers and replays invoices in date order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Helpers;


namespace WelroRex.Services
{
    public static class StockCostingService
    {
        /// <summary>
        /// The parameter code that GetCostingMethod looks up; its Value must parse as an int that
        /// is a defined CostingMethod value.
        /// </summary>
        private const string PARAM_COSTING_METHOD = "STOCK_COSTING_METHOD";

        /// <summary>
        /// Every public costing call reads this again, so a change to the parameter takes effect on
        /// the next call.
        /// </summary>
        public static CostingMethod GetCostingMethod(string connectionString)
        {
            using (var ctx = new SuiteDbContext(connectionString))
            {
                var param = ctx.parameters.FirstOrDefault(p => p.Code == PARAM_COSTING_METHOD && p.IsActive);
                // A missing row, a non-numeric value or an undefined enum value all fall through
                // to WeightedAverage.
                if (param != null && int.TryParse(param.Value, out int val) && Enum.IsDefined(typeof(CostingMethod), val))
                    return (CostingMethod)val;
            }
            return CostingMethod.WeightedAverage;
        }

        public static void RecordPurchase(string connectionString, int? companyId,
            int productId, int warehouseId, decimal quantity, decimal unitCost,
            string sourceType, int? sourceDocumentId, DateTime movementDate,
            string currencyCode = null, decimal? exchangeRate = null)
        {
            // A zero or negative quantity or cost is ignored without error: no layer is added and
            // the average does not change.
            if (quantity <= 0 || unitCost <= 0) return;

            decimal rate = exchangeRate ?? 1m;
            // Converts the cost to the base currency and rounds it to six decimals, with a null
            // rate treated as 1. For example, 2.5 at rate 1.2 gives 3.000000.
            decimal costInBase = Math.Round(unitCost * rate, 6);

            var method = GetCostingMethod(connectionString);
            using (var ctx = new SuiteDbContext(connectionString))
            {
                if (method == CostingMethod.FIFO)
                {
                    // The original cost and the rate are stored only when the rate is not 1. A
                    // null companyId is stored as 0, which matches the cid filters that every
                    // layer query uses.
                    ctx.stockCostLayers.Add(new StockCostLayer
                    {
                        ProductId = productId,
                        WarehouseId = warehouseId,
                        UnitCost = costInBase,
                        OriginalUnitCost = rate == 1m ? (decimal?)null : unitCost,
                        CurrencyCode = currencyCode,
                        ExchangeRate = rate == 1m ? (decimal?)null : rate,
                        OriginalQuantity = quantity,
                        RemainingQuantity = quantity,
                        SourceType = sourceType,
                        SourceDocumentId = sourceDocumentId,
                        MovementDate = movementDate,
                        CompanyId = companyId ?? 0,
                        CreatedDate = DateTime.Now,
                        CreatedBy = MainForm.ActiveUserLogin
                    });
                    // The layer must be saved before UpdateProductCostFromLayers queries
                    // stockCostLayers; the second save persists the recomputed AverageCost.
                    ctx.SaveChanges();
                    UpdateProductCostFromLayers(ctx, connectionString, companyId, productId);
                    ctx.SaveChanges();
                }
                else
                {
                    // This path only rewrites product.AverageCost and creates no layer.
                    UpdateWeightedAverageCost(ctx, connectionString, companyId, productId, quantity, costInBase);
                }
            }
        }

        public static decimal RecordSale(string connectionString, int? companyId,
            int productId, int warehouseId, decimal quantity)
        {
            if (quantity <= 0) return 0;

            var method = GetCostingMethod(connectionString);
            // FIFO costing reduces the layers' remaining quantities, so this call changes stored
            // data.
            if (method == CostingMethod.FIFO)
                return ConsumeFifoLayers(connectionString, companyId, productId, warehouseId, quantity);

            using (var ctx = new SuiteDbContext(connectionString))
            {
                var product = ctx.products.FirstOrDefault(p => p.ID == productId);
                // Only reads data: it returns the quantity times the current average, or 0 if the
                // product is missing or AverageCost is null. For example, 4 × 12.5 gives 50.
                return quantity * (product != null ? product.AverageCost ?? 0 : 0);
            }
        }

        public static decimal GetUnitCost(string connectionString, int? companyId, int productId)
        {
            var method = GetCostingMethod(connectionString);
            using (var ctx = new SuiteDbContext(connectionString))
            {
                if (method == CostingMethod.FIFO)
                {
                    int cid = companyId ?? 0;
                    // Picks the oldest open layer, ordered by MovementDate with ID breaking ties,
                    // which is the layer the next FIFO sale draws from first; returns 0 when there
                    // is none.
                    var oldest = ctx.stockCostLayers
                        .Where(l => l.ProductId == productId && l.CompanyId == cid && l.RemainingQuantity > 0)
                        .OrderBy(l => l.MovementDate).ThenBy(l => l.ID)
                        .FirstOrDefault();
                    return oldest?.UnitCost ?? 0;
                }
                var product = ctx.products.FirstOrDefault(p => p.ID == productId);
                return product?.AverageCost ?? 0;
            }
        }

        public static decimal GetInventoryValue(string connectionString, int? companyId, int productId)
        {
            var method = GetCostingMethod(connectionString);
            using (var ctx = new SuiteDbContext(connectionString))
            {
                if (method == CostingMethod.FIFO)
                {
                    int cid = companyId ?? 0;
                    // Sums remaining quantity times unit cost over the open layers;
                    // DefaultIfEmpty(0) keeps the result 0 when there are no layers.
                    return ctx.stockCostLayers
                        .Where(l => l.ProductId == productId && l.CompanyId == cid && l.RemainingQuantity > 0)
                        .Select(l => l.RemainingQuantity * l.UnitCost)
                        .DefaultIfEmpty(0)
                        .Sum();
                }
                var product = ctx.products.FirstOrDefault(p => p.ID == productId);
                decimal avgCost = product?.AverageCost ?? 0;
                // On the average path, uses the company's total stock from StockHelper balances
                // multiplied by the product's average cost.
                var balances = StockHelper.GetStockBalances(connectionString, companyId);
                return StockHelper.GetTotalStock(productId, balances) * avgCost;
            }
        }

        public static List<StockCostLayer> GetCostLayers(string connectionString, int? companyId, int productId)
        {
            using (var ctx = new SuiteDbContext(connectionString))
            {
                int cid = companyId ?? 0;
                // Returns only layers with remaining quantity, in the same oldest-first order that
                // ConsumeFifoLayersInternal uses.
                return ctx.stockCostLayers
                    .Where(l => l.ProductId == productId && l.CompanyId == cid && l.RemainingQuantity > 0)
                    .OrderBy(l => l.MovementDate).ThenBy(l => l.ID)
                    .ToList();
            }
        }

        public static void RebuildFifoLayers(string connectionString, int? companyId)
        {
            int cid = companyId ?? 0;
            using (var ctx = new SuiteDbContext(connectionString))
            {
                // All of the company's layers are deleted and saved before the replay. The layers
                // use a null companyId as 0, while the invoice filters below treat null as every
                // company.
                var existing = ctx.stockCostLayers.Where(l => l.CompanyId == cid).ToList();
                ctx.stockCostLayers.RemoveRange(existing);
                ctx.SaveChanges();

                InvoiceType[] salesTypes = { InvoiceType.Satis };

                var currencyMap = ctx.fixedDefinitions
                    .Where(fd => fd.Type == 3 && fd.IsActive && !fd.IsDeleted)
                    .ToDictionary(fd => fd.Id, fd => fd.Code);

                // The inbound replay takes invoices of type 11, oldest first; each detail line
                // that has a product becomes one layer.
                var inbounds = ctx.invoices
                    .Where(i => (int)i.InvoiceType == 11 && (companyId == null || i.CompanyId == companyId))
                    .OrderBy(i => i.InvoiceDate).ThenBy(i => i.ID)
                    .ToList();

                foreach (var inv in inbounds)
                {
                    var invDetails = ctx.invoiceDetails
                        .Where(d => d.InvoiceId == inv.ID && d.ProductId.HasValue).ToList();

                    decimal rate = inv.ExchangeRate ?? 1m;
                    // Currency ids are resolved through fixed definitions of type 3; an id that is
                    // unknown or null leaves the code null.
                    string ccyCode = inv.Currency != null && currencyMap.ContainsKey(inv.Currency.Value)
                        ? currencyMap[inv.Currency.Value]
                        : null;

                    // Original cost and rate are kept only when the rate differs from 1 and a
                    // currency code was found, but CurrencyCode is stored whenever it resolves.
                    bool hasFx = rate != 1m && ccyCode != null;

                    foreach (var d in invDetails)
                    {
                        ctx.stockCostLayers.Add(new StockCostLayer
                        {
                            ProductId = d.ProductId.Value,
                            WarehouseId = inv.WarehouseId ?? 0,
                            UnitCost = Math.Round(d.UnitPrice * rate, 6),
                            OriginalUnitCost = hasFx ? (decimal?)d.UnitPrice : null,
                            CurrencyCode = ccyCode,
                            ExchangeRate = hasFx ? (decimal?)rate : null,
                            OriginalQuantity = d.Quantity,
                            RemainingQuantity = d.Quantity,
                            SourceType = "Invoice",
                            SourceDocumentId = inv.ID,
                            MovementDate = inv.InvoiceDate,
                            CompanyId = cid,
                            CreatedDate = DateTime.Now,
                            CreatedBy = MainForm.ActiveUserLogin
                        });
                    }
                }
                // The new layers are saved before the outbound replay so that the consumption
                // queries can see them.
                ctx.SaveChanges();

                // Sales invoices are consumed line by line in date order, and the returned cost is
                // discarded. Layers are not filtered by date, so a sale draws from whichever open
                // layer is oldest.
                var outbounds = ctx.invoices
                    .Where(i => salesTypes.Contains(i.InvoiceType) && (companyId == null || i.CompanyId == companyId))
                    .OrderBy(i => i.InvoiceDate).ThenBy(i => i.ID)
                    .ToList();

                foreach (var inv in outbounds)
                {
                    var invDetails = ctx.invoiceDetails
                        .Where(d => d.InvoiceId == inv.ID && d.ProductId.HasValue).ToList();

                    foreach (var d in invDetails)
                        ConsumeFifoLayersInternal(ctx, cid, d.ProductId.Value, inv.WarehouseId ?? 0, d.Quantity);
                }
                ctx.SaveChanges();

                // Only products that still have open layers get their average refreshed; a product
                // whose layers are fully used up keeps its earlier AverageCost.
                var productIds = ctx.stockCostLayers
                    .Where(l => l.CompanyId == cid && l.RemainingQuantity > 0)
                    .Select(l => l.ProductId).Distinct().ToList();

                foreach (int pid in productIds)
                    UpdateProductCostFromLayers(ctx, connectionString, companyId, pid);

                ctx.SaveChanges();
            }
        }

        /// <summary>
        /// Used by RecordSale: it runs in its own context, consumes the layers, saves, recomputes
        /// the average, then saves again.
        /// </summary>
        private static decimal ConsumeFifoLayers(string connectionString, int? companyId,
            int productId, int warehouseId, decimal quantity)
        {
            decimal totalCost = 0;
            int cid = companyId ?? 0;
            using (var ctx = new SuiteDbContext(connectionString))
            {
                totalCost = ConsumeFifoLayersInternal(ctx, cid, productId, warehouseId, quantity);
                ctx.SaveChanges();
                UpdateProductCostFromLayers(ctx, connectionString, companyId, productId);
                ctx.SaveChanges();
            }
            return totalCost;
        }

        /// <summary>
        /// Walks the open layers oldest first and takes min(remaining, layer remaining) from each.
        /// For example, layers of 5@10 and 10@12 with a sale of 8 cost 5×10 + 3×12 = 86, leaving 0
        /// and 7. Quantity beyond the open layers adds no cost. The method does not save; the
        /// caller must.
        /// </summary>
        private static decimal ConsumeFifoLayersInternal(SuiteDbContext ctx, int companyId,
            int productId, int warehouseId, decimal quantity)
        {
            decimal remaining = quantity;
            decimal totalCost = 0;
            var layers = ctx.stockCostLayers
                .Where(l => l.ProductId == productId && l.CompanyId == companyId && l.RemainingQuantity > 0)
                .OrderBy(l => l.MovementDate).ThenBy(l => l.ID)
                .ToList();

            foreach (var layer in layers)
            {
                if (remaining <= 0) break;
                decimal consume = Math.Min(remaining, layer.RemainingQuantity);
                totalCost += consume * layer.UnitCost;
                layer.RemainingQuantity -= consume;
                remaining -= consume;
            }
            return totalCost;
        }

        private static void UpdateWeightedAverageCost(SuiteDbContext ctx, string connectionString,
            int? companyId, int productId, decimal purchasedQty, decimal unitPrice)
        {
            // A missing product leaves nothing changed and nothing saved.
            var product = ctx.products.FirstOrDefault(p => p.ID == productId);
            if (product == null) return;

            var balances = StockHelper.GetStockBalances(connectionString, companyId);
            decimal currentStock = StockHelper.GetTotalStock(productId, balances) - purchasedQty; // the balances already hold this purchase
            decimal currentAvgCost = product.AverageCost ?? 0;

            // When stock before the purchase is zero or negative, the previous average is dropped
            // and the new cost is taken. Otherwise the result is a quantity-weighted blend: 10
            // units at 5 plus a purchase of 10 at 7 gives (50+70)/20 = 6.
            if (currentStock <= 0)
            {
                product.AverageCost = unitPrice;
            }
            else
            {
                product.AverageCost = (currentStock * currentAvgCost + purchasedQty * unitPrice)
                                      / (currentStock + purchasedQty);
            }

            // This method saves on its own, unlike UpdateProductCostFromLayers.
            ctx.SaveChanges();
        }

        /// <summary>
        /// Sets AverageCost to the quantity-weighted mean cost of the open layers; for example,
        /// 7@12 and 3@10 give (84+30)/10 = 11.4. Nothing is saved here.
        /// </summary>
        private static void UpdateProductCostFromLayers(SuiteDbContext ctx, string connectionString,
            int? companyId, int productId)
        {
            int cid = companyId ?? 0;
            var layers = ctx.stockCostLayers
                .Where(l => l.ProductId == productId && l.CompanyId == cid && l.RemainingQuantity > 0)
                .ToList();

            var product = ctx.products.FirstOrDefault(p => p.ID == productId);
            if (product == null) return;

            decimal totalQty = layers.Sum(l => l.RemainingQuantity);
            // With no open quantity, AverageCost is left as it was, which also avoids dividing by
            // zero.
            if (totalQty > 0)
            {
                decimal totalValue = layers.Sum(l => l.RemainingQuantity * l.UnitCost);
                product.AverageCost = totalValue / totalQty;
            }
        }
    }
}
