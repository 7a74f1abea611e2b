/*
 * Fills the form's ID-keyed display caches for every product, service and variant that the given
 * waybill details reference, so that rows can show codes, names and labels without querying per
 * row. Each of the three blocks collects distinct non-null IDs from the details, skips the
 * database when there are none, and projects only the columns it needs. Variants need two more
 * queries, for group IDs and then value texts, which BuildVariantCombinationLabel uses. The caches
 * are only added to or overwritten here, never cleared, so entries from earlier calls stay.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraReports.UI;
using DevExpress.XtraSplashScreen;
using WelroRex.Business.Services;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Services;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace WelroRex.Forms
{
    public partial class WaybillProcessForm : BaseProcessForm
    {
        /// <summary>
        /// Builds the four display caches (_productDisplayCache, _productTrackingCache,
        /// _serviceDisplayCache, _variantDisplayCache) for the given waybill.
        /// </summary>
        private async System.Threading.Tasks.Task LoadCachesForWaybillAsync(List<WelroRex.Core.Entities.WaybillDetail> details, WelroRex.Data.SuiteDbContext context)
        {
            // --- Products ---
            var productIds = details.Where(d => d.ProductId.HasValue).Select(d => d.ProductId.Value).Distinct().ToList();
            // Skipping the query when no detail has a product avoids a round trip for an empty
            // Contains filter.
            if (productIds.Count > 0)
            {
                // The Contains over the ID list becomes an IN filter, and the projection loads
                // only ID, Code, Name and TrackingType.
                var prods = await context.products
                    .Where(p => productIds.Contains(p.ID))
                    .Select(p => new { p.ID, p.Code, p.Name, p.TrackingType })
                    .ToListAsync();
                foreach (var prod in prods)
                {
                    // Indexer assignment replaces an existing entry instead of throwing, so
                    // reloading a product already cached is harmless.
                    _productDisplayCache[prod.ID] = new ProductDisplayInfo { Code = prod.Code, Name = prod.Name };
                    _productTrackingCache[prod.ID] = prod.TrackingType;
                }
            }

            // --- Services ---
            var serviceIds = details.Where(d => d.ServiceId.HasValue).Select(d => d.ServiceId.Value).Distinct().ToList();
            if (serviceIds.Count > 0)
            {
                var svcs = await context.services
                    .Where(s => serviceIds.Contains(s.ID))
                    .Select(s => new { s.ID, s.Code, s.Name })
                    .ToListAsync();
                foreach (var svc in svcs)
                    _serviceDisplayCache[svc.ID] = new ProductDisplayInfo { Code = svc.Code, Name = svc.Name };
            }

            // --- Variants ---
            var variantIds = details.Where(d => d.VariantId.HasValue).Select(d => d.VariantId.Value).Distinct().ToList();
            if (variantIds.Count > 0)
            {
                var variants = await context.productVariants
                    .Where(v => variantIds.Contains(v.ID))
                    .Select(v => new { v.ID, v.Code, v.ValueCombination, v.ProductId })
                    .ToListAsync();

                // Load group→value mapping so we can translate ValueCombination IDs to real value text.
                var allVariantProductIds = variants.Select(v => v.ProductId).Distinct().ToList();

                // Groups are fetched for each product that owns a loaded variant, so valueTextById
                // may hold more values than these variants use.
                var allGroupIds = await context.productVariantGroups
                    .Where(g => allVariantProductIds.Contains(g.ProductId))
                    .Select(g => g.ID)
                    .ToListAsync();

                var valueTextById = new Dictionary<int, string>();
                // With no groups the dictionary stays empty, so every variant falls back to its
                // code or ID below.
                if (allGroupIds.Count > 0)
                {
                    var gvRows = await context.productVariantGroupValues
                        .Where(gv => allGroupIds.Contains(gv.GroupId))
                        .Select(gv => new { gv.ID, gv.Value })
                        .ToListAsync();
                    foreach (var gvRow in gvRows)
                        valueTextById[gvRow.ID] = gvRow.Value;
                }

                foreach (var v in variants)
                {
                    string labelFromValues = BuildVariantCombinationLabel(v.ValueCombination, valueTextById);
                    // Code "V1" with label "Red" gives "V1  —  Red", code "V1" alone gives "V1",
                    // and no code and no label on variant 42 gives "42".
                    string comboLabel = string.IsNullOrEmpty(v.Code)
                        ? (string.IsNullOrEmpty(labelFromValues) ? v.ID.ToString() : labelFromValues)
                        : (string.IsNullOrEmpty(labelFromValues) ? v.Code : v.Code + "  —  " + labelFromValues);
                    _variantDisplayCache[v.ID] = comboLabel;
                }
            }
        }
    }
}
