/*
 * Builds an in-memory lookup from barcode text to product details, so a scanned code is resolved
 * without a database query. LoadAllBarcodes reads the active barcodes of active products first,
 * then the variant barcodes of active products, and returns them in one dictionary; FindFromCache
 * looks a scan up in that dictionary. Both sources go through Add, which trims keys and keeps the
 * first entry for a barcode, so a product barcode wins over a variant barcode with the same text.
 * The dictionary is a snapshot: barcodes added to the database later are found only after
 * LoadAllBarcodes runs again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelroRex.Data;

namespace WelroRex.Helpers
{
    /// <summary>
    /// Barkod arama yardımcısı (kasa satış ekranı).
    /// Ürün barkodları ve varyant barkodları bir kez belleğe alınır, okutulan barkod bellekten bulunur.
    /// </summary>
    public static class BarcodeHelper
    {
        /// <summary>
        /// Bir barkodun gösterdiği ürün (ve varsa varyant) bilgisi
        /// </summary>
        public class BarcodeResult
        {
            public string Barcode { get; set; }
            public int ProductId { get; set; }
            public string ProductCode { get; set; }
            public string ProductName { get; set; }
            public int UnitId { get; set; }
            public string UnitName { get; set; }
            public decimal? ProductPrice { get; set; }
            public int? VariantId { get; set; }
            public string VariantCode { get; set; }
        }

        /// <summary>
        /// Aktif ürünlerin aktif barkodlarını ve varyant barkodlarını yükler (anahtar: barkod, büyük/küçük harf duyarsız)
        /// </summary>
        public static Dictionary<string, BarcodeResult> LoadAllBarcodes(string connectionString)
        {
            var cache = new Dictionary<string, BarcodeResult>(StringComparer.OrdinalIgnoreCase);

            // One context serves all three queries. The unit join is a left join, so a product
            // barcode whose unit row is missing is still loaded, with UnitName null.
            using (var db = new SuiteDbContext(connectionString))
            {
                // Ürün barkodları (barkodun birimiyle)
                var productBarcodes = (from b in db.productBarcodes
                                       join p in db.products on b.ProductId equals p.ID
                                       join u in db.units on b.UnitId equals u.ID into unitJoin
                                       from u in unitJoin.DefaultIfEmpty()
                                       where b.IsActive && p.Status
                                       select new BarcodeResult
                                       {
                                           Barcode = b.Barcode,
                                           ProductId = p.ID,
                                           ProductCode = p.Code,
                                           ProductName = p.Name,
                                           UnitId = b.UnitId,
                                           UnitName = u.Name,
                                           ProductPrice = p.Price
                                       }).ToList();

                // Product barcodes go in before variant barcodes, so on a clash the product entry
                // stays and the variant is dropped.
                foreach (var result in productBarcodes)
                {
                    Add(cache, result);
                }

                // Varyant barkodları (ürünün temel birimiyle, varyant fiyatı yoksa ürün fiyatı)
                var variantBarcodes = (from v in db.productVariants
                                       join p in db.products on v.ProductId equals p.ID
                                       where v.IsActive && p.Status && v.Barcode != null && v.Barcode != ""
                                       select new
                                       {
                                           v.Barcode,
                                           ProductId = p.ID,
                                           ProductCode = p.Code,
                                           ProductName = p.Name,
                                           Price = v.Price ?? p.Price,
                                           VariantId = v.ID,
                                           VariantCode = v.Code
                                       }).ToList();

                // With no variant barcodes, the base-unit query is skipped entirely.
                if (variantBarcodes.Count > 0)
                {
                    // This in-memory list is used by Contains in the next query to limit it to the
                    // products that have variant barcodes.
                    var productIds = variantBarcodes.Select(v => v.ProductId).Distinct().ToList();
                    // Grouping runs in memory after ToList; if a product has more than one row
                    // flagged as base unit, First keeps whichever row the database returned first.
                    var baseUnits = (from pu in db.productUnits
                                     join u in db.units on pu.UnitId equals u.ID
                                     where productIds.Contains(pu.ProductId) && pu.IsBaseUnit
                                     select new { pu.ProductId, pu.UnitId, u.Name })
                                    .ToList()
                                    .GroupBy(x => x.ProductId)
                                    .ToDictionary(g => g.Key, g => g.First());

                    foreach (var v in variantBarcodes)
                    {
                        // A product with no base unit leaves unit null, so the entry gets UnitId 0
                        // and UnitName null.
                        baseUnits.TryGetValue(v.ProductId, out var unit);
                        Add(cache, new BarcodeResult
                        {
                            Barcode = v.Barcode,
                            ProductId = v.ProductId,
                            ProductCode = v.ProductCode,
                            ProductName = v.ProductName,
                            UnitId = unit?.UnitId ?? 0,
                            UnitName = unit?.Name,
                            ProductPrice = v.Price,
                            VariantId = v.VariantId,
                            VariantCode = v.VariantCode
                        });
                    }
                }
            }

            return cache;
        }

        /// <summary>
        /// Okutulan barkodu bellekte arar; bulunamazsa null döner
        /// </summary>
        public static BarcodeResult FindFromCache(Dictionary<string, BarcodeResult> cache, string barcode)
        {
            // A missing cache or a blank scan gives null instead of throwing.
            if (cache == null || string.IsNullOrWhiteSpace(barcode))
                return null;

            BarcodeResult result;
            // The scan is trimmed the same way Add trims keys, so " 8690 " matches the key "8690".
            return cache.TryGetValue(barcode.Trim(), out result) ? result : null;
        }

        private static void Add(Dictionary<string, BarcodeResult> cache, BarcodeResult result)
        {
            var key = result.Barcode?.Trim();
            // A null, empty or all-space barcode is skipped, and an existing key is never
            // overwritten, so the first entry added for a barcode is kept.
            if (string.IsNullOrEmpty(key) || cache.ContainsKey(key))
                return;
            cache[key] = result;
        }
    }
}
