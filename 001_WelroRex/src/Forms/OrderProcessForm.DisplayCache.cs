using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid.Columns;
using WelroRex.Business.Services;
using WelroRex.Core.Entities;
using WelroRex.Data;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace WelroRex.Forms
{
    public partial class OrderProcessForm : Base.BaseProcessForm
    {
        // ── Async display label resolution ──────────────────────────────────

        /// <summary>
        /// Loads the display labels of all products, services and variants referenced
        /// by the order detail list with one query per entity type and stores them in
        /// _productDisplayCache, _serviceDisplayCache and _variantDisplayCache.
        /// </summary>
        private async Task PreloadProductDisplayCacheAsync(
            System.Collections.Generic.List<WelroRex.Core.Entities.OrderDetail> details,
            WelroRex.Data.SuiteDbContext context)
        {
            // Null IDs are skipped and duplicates removed, so each referenced product is requested
            // once however many lines share it.
            var productIds = details
                .Where(d => d.ProductId.HasValue)
                .Select(d => d.ProductId.Value)
                .Distinct()
                .ToList();

            // With no IDs the query is skipped entirely, and nothing is added to the cache.
            if (productIds.Count > 0)
            {
                // Only ID, Code and Name are loaded. An ID with no matching row gets no cache
                // entry.
                var products = await context.products
                    .Where(p => productIds.Contains(p.ID))
                    .Select(p => new { p.ID, p.Code, p.Name })
                    .ToListAsync();

                // Assigning through the indexer overwrites an earlier entry, so running this again
                // for the same IDs does not throw.
                foreach (var p in products)
                    _productDisplayCache[p.ID] = new ProductDisplayInfo { Code = p.Code, Name = p.Name };
            }

            // Preload service display labels (same pattern as products)
            var serviceIds = details
                .Where(d => d.ServiceId.HasValue)
                .Select(d => d.ServiceId.Value)
                .Distinct()
                .ToList();

            if (serviceIds.Count > 0)
            {
                // Services have their own cache because a service ID and a product ID can have the
                // same number.
                var services = await context.services
                    .Where(s => serviceIds.Contains(s.ID))
                    .Select(s => new { s.ID, s.Code, s.Name })
                    .ToListAsync();

                foreach (var s in services)
                    _serviceDisplayCache[s.ID] = new ProductDisplayInfo { Code = s.Code, Name = s.Name };
            }

            // Preload variant display labels — gösterim, seçilen varyant kombinasyonunun
            // değer adlarından üretilir.
            var variantIds = details
                .Where(d => d.VariantId.HasValue)
                .Select(d => d.VariantId.Value)
                .Distinct()
                .ToList();

            if (variantIds.Count > 0)
            {
                var variants = await context.productVariants
                    .Where(v => variantIds.Contains(v.ID))
                    .Select(v => new { v.ID, v.Code, v.ValueCombination, v.ProductId })
                    .ToListAsync();

                // 1️⃣ Varyantların ait olduğu ürün ID'leri.
                var variantProductIds = variants.Select(v => v.ProductId).Distinct().ToList();

                // 2️⃣ Ürünlerin tüm grupları — her biri birden fazla değer içerebilir
                var groupIds = await context.productVariantGroups
                    .Where(g => variantProductIds.Contains(g.ProductId))
                    .Select(g => g.ID)
                    .ToListAsync();

                // 3️⃣ Gruplara ait tüm değer adları (değer ID → değer adı).
                var valueLabels = new System.Collections.Generic.Dictionary<int, string>();
                // Without groups the map stays empty, so each combination token appears as its raw
                // ID text.
                if (groupIds.Count > 0)
                {
                    var valueRows = await context.productVariantGroupValues
                        .Where(gv => groupIds.Contains(gv.GroupId))
                        .Select(gv => new { gv.ID, gv.Value })
                        .ToListAsync();

                    foreach (var row in valueRows)
                        valueLabels[row.ID] = row.Value;
                }

                // Label precedence: code and combination, then code alone, then combination alone,
                // then the variant ID. For example, code "V1" with combination "Red / XL" gives
                // "V1  —  Red / XL".
                foreach (var v in variants)
                {
                    var combinationLabel = BuildVariantCombinationLabel(v.ValueCombination, valueLabels);
                    // Kod varsa başa eklenir → "KOD  —  kombinasyon" biçiminde yazılır.
                    var label = string.IsNullOrEmpty(v.Code) ? (string.IsNullOrEmpty(combinationLabel) ? v.ID.ToString() : combinationLabel)
                                                             : (string.IsNullOrEmpty(combinationLabel) ? v.Code : $"{v.Code}  —  {combinationLabel}");
                    _variantDisplayCache[v.ID] = label;
                }
            }
        }
    }
}
