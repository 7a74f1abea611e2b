/*
 * Fills the form's display caches for a set of invoice detail lines, running one query per kind of
 * referenced entity on the given context. Product, service and variant IDs are each collected from
 * the details without duplicates, and each query runs only when its list is non-empty. Variant
 * text combines each variant's code with a label that BuildVariantCombinationLabel builds from its
 * value combination and the value names of all groups belonging to the variants' products. Cache
 * entries are set by key, so reloading an ID overwrites its entry.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using System.Collections.Generic;
using System.Data.Entity;

namespace WelroRex.Forms
{
    public partial class InvoiceProcessForm : BaseProcessForm
    {
        /// <summary>
        /// The queries are awaited one after another on the same context; an ID with no matching
        /// row gets no cache entry.
        /// </summary>
        private async System.Threading.Tasks.Task LoadLookupDataAsync(
    List<InvoiceDetail> details, SuiteDbContext context)
        {
            // Load all referenced products at once
            var productIds = details.Where(d => d.ProductId.HasValue)
                                     .Select(d => d.ProductId.Value).Distinct().ToList();
            // An empty list skips the round trip instead of sending an empty Contains query.
            if (productIds.Count > 0)
            {
                var products = await context.products
                    .Where(p => productIds.Contains(p.ID))
                    .Select(p => new { p.ID, p.Code, p.Name, p.TrackingType })
                    .ToListAsync();
                foreach (var p in products)
                {
                    _productDisplayCache[p.ID] = new ProductDisplayInfo
                    {
                        Code = p.Code,
                        Name = p.Name
                    };
                    // Tracking type is cached under the same product ID as the display info.
                    _productTrackingCache[p.ID] = p.TrackingType;
                }
            }

            // Same for services
            var serviceIds = details.Where(d => d.ServiceId.HasValue)
                                     .Select(d => d.ServiceId.Value).Distinct().ToList();
            if (serviceIds.Count > 0)
            {
                var services = await context.services
                    .Where(s => serviceIds.Contains(s.ID))
                    .Select(s => new { s.ID, s.Code, s.Name })
                    .ToListAsync();
                // Services reuse ProductDisplayInfo but live in their own cache, so a service and
                // a product with equal IDs do not collide.
                foreach (var s in services)
                    _serviceDisplayCache[s.ID] = new ProductDisplayInfo
                    {
                        Code = s.Code,
                        Name = s.Name
                    };
            }

            // Load variants and their groups
            var variantIds = details.Where(d => d.VariantId.HasValue)
                                     .Select(d => d.VariantId.Value).Distinct().ToList();
            if (variantIds.Count > 0)
            {
                var variants = await context.productVariants
                    .Where(v => variantIds.Contains(v.ID))
                    .Select(v => new
                    {
                        v.ID,
                        v.Code,
                        v.ValueCombination,
                        v.ProductId
                    })
                    .ToListAsync();

                // Varyantların benzersiz ürün ID'leri
                var variantProductIds = variants.Select(v => v.ProductId).Distinct().ToList();
                // O ürünlere ait grupları çek
                var groupIds = await context.productVariantGroups
                    .Where(g => variantProductIds.Contains(g.ProductId))
                    .Select(g => g.ID)
                    .ToListAsync();

                // Değer ID → Değer ismi
                var groupValueMap = new Dictionary<int, string>();
                // With no groups the map stays empty, and labels are still built from it.
                if (groupIds.Count > 0)
                {
                    var groupValues = await context.productVariantGroupValues
                        .Where(gv => groupIds.Contains(gv.GroupId))
                        .Select(gv => new { gv.ID, gv.Value })
                        .ToListAsync();
                    foreach (var gv in groupValues)
                        groupValueMap[gv.ID] = gv.Value;
                }

                foreach (var v in variants)
                {
                    string variantLabel = BuildVariantCombinationLabel(v.ValueCombination, groupValueMap);
                    // For example, code V1 with label L gives "V1  —  L", code V1 with no label
                    // gives "V1", and no code with no label for variant 42 gives "42".
                    string display = string.IsNullOrEmpty(v.Code)
                        ? (string.IsNullOrEmpty(variantLabel) ? v.ID.ToString() : variantLabel)
                        : (string.IsNullOrEmpty(variantLabel) ? v.Code : $"{v.Code}  —  {variantLabel}");
                    _variantDisplayCache[v.ID] = display;
                }
            }
        }
    }
}
