/*
 * Loads, saves and validates products, and lists the categories and firms a product form needs.
 * Each public method opens its own SuiteDbContext from the stored connection string and disposes
 * it before returning, so no context or tracked entity is shared between calls. Company scoping
 * comes from the static SuiteDbContext.GetActiveCompanyId delegate. SaveProduct stamps new and
 * updated products with it, and GetCategories and GetFirms filter on it. ValidateProduct works
 * only in memory, and SaveProduct does not call it.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Migrations;
using System.Linq;
using WelroRex.Core.Entities;
using WelroRex.Core.Interfaces;
using WelroRex.Data;

namespace WelroRex.Business.Services
{
    /// <summary>
    /// Ürün işlemlerini yöneten business servis implementasyonu.
    /// </summary>
    public class ProductService : IProductService
    {
        /// <summary>
        /// This string is the only state the instance keeps; every method builds a fresh context
        /// from it.
        /// </summary>
        private readonly string _connectionString;

        public ProductService(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Belirtilen ID'ye sahip ürünü ilişkili verileriyle birlikte getirir.
        /// </summary>
        public ProductLoadResult LoadProduct(int productId)
        {
            using (var context = new SuiteDbContext(_connectionString))
            {
                // Ana ürün kaydını AsNoTracking ile yükle (entity tracking istenmediğinde)
                var product = context.products
                    .AsNoTracking()
                    .FirstOrDefault(p => p.ID == productId);

                // A missing product yields null rather than an empty result, and the related
                // queries are skipped. Callers have to check for null before reading Units or
                // Barcodes.
                if (product == null)
                    return null;

                // İlişkili verileri aynı context üzerinden sırayla yükle
                var units = context.productUnits
                    .AsNoTracking()
                    .Where(pu => pu.ProductId == productId)
                    .ToList();

                var barcodes = context.productBarcodes
                    .AsNoTracking()
                    .Where(pb => pb.ProductId == productId)
                    .ToList();

                // Unit conversions are read here, but SaveProduct neither takes nor rewrites them,
                // so saving leaves the stored conversions as they are.
                var unitConversions = context.productUnitConversions
                    .AsNoTracking()
                    .Where(pc => pc.ProductId == productId)
                    .ToList();

                // Ürüne atanmış firma ID'leri
                var assignedFirmIds = context.firmProducts
                    .AsNoTracking()
                    .Where(fp => fp.ProductID == productId)
                    .Select(fp => fp.FirmID)
                    .ToList();

                // Because each related query ends in ToList, a product with no units, barcodes,
                // conversions or firms gets empty lists, not nulls.
                return new ProductLoadResult
                {
                    Product = product,
                    Units = units,
                    Barcodes = barcodes,
                    UnitConversions = unitConversions,
                    AssignedFirmIds = assignedFirmIds
                };
            }
        }

        /// <summary>
        /// Ürünü kaydeder. Yeni ürün ise ekler, mevcut ise günceller.
        /// İlişkili tablolar (birimler, barkodlar, firma atamaları) silinip yeniden eklenir.
        /// </summary>
        public int SaveProduct(Product product, List<int> assignedFirmIds, List<ProductUnit> units, List<ProductBarcode> barcodes)
        {
            using (var context = new SuiteDbContext(_connectionString))
            {
                // Aktif şirket ID'sini set et
                product.CompanyId = SuiteDbContext.GetActiveCompanyId?.Invoke();

                // Ana ürünü ekle veya güncelle
                context.products.AddOrUpdate(product);
                // This first save happens before product.ID is read below, so the child rows that
                // follow are keyed by the ID of the stored row.
                context.SaveChanges();

                var productId = product.ID;

                // Mevcut firma atamalarını temizle
                var existingFirmProducts = context.firmProducts.Where(fp => fp.ProductID == productId).ToList();
                // RemoveRange only marks rows for deletion; the deletes run together with the
                // inserts at the final SaveChanges. For example, if the stored firms are 3 and 5
                // and the list passed in is [5, 7], rows 3 and 5 are deleted and rows 5 and 7 are
                // inserted.
                context.firmProducts.RemoveRange(existingFirmProducts);

                // Yeni firma atamalarını ekle
                if (assignedFirmIds != null)
                {
                    // A null list removes every firm assignment and adds none. Repeated IDs in the
                    // list are each added as a separate FirmProduct. Units and barcodes below
                    // follow the same rules.
                    foreach (var firmId in assignedFirmIds)
                    {
                        context.firmProducts.Add(new FirmProduct
                        {
                            FirmID = firmId,
                            ProductID = productId
                        });
                    }
                }

                // Mevcut birimleri temizle
                var existingUnits = context.productUnits.Where(pu => pu.ProductId == productId).ToList();
                context.productUnits.RemoveRange(existingUnits);

                // Yeni birimleri ekle
                if (units != null)
                {
                    foreach (var unit in units)
                    {
                        // The caller's objects are changed in place. ProductId is overwritten, and
                        // CreatedDate is reset to the current local time on every save, so an
                        // earlier creation time is not kept.
                        unit.ProductId = productId;
                        unit.CreatedDate = DateTime.Now;
                        context.productUnits.Add(unit);
                    }
                }

                // Mevcut barkodları temizle
                var existingBarcodes = context.productBarcodes.Where(pb => pb.ProductId == productId).ToList();
                context.productBarcodes.RemoveRange(existingBarcodes);

                // Yeni barkodları ekle
                if (barcodes != null)
                {
                    foreach (var barcode in barcodes)
                    {
                        barcode.ProductId = productId;
                        barcode.CreatedDate = DateTime.Now;
                        context.productBarcodes.Add(barcode);
                    }
                }

                // One save applies all the child deletes and inserts queued above.
                context.SaveChanges();

                return productId;
            }
        }

        /// <summary>
        /// Aktif şirketin kategorilerini getirir.
        /// </summary>
        public List<Category> GetCategories()
        {
            using (var context = new SuiteDbContext(_connectionString))
            {
                // The company ID is read once per call from the same delegate SaveProduct uses to
                // stamp products, so listings match what was saved under the active company.
                var companyId = SuiteDbContext.GetActiveCompanyId?.Invoke();
                return context.categories
                    .AsNoTracking()
                    .Where(c => c.CompanyId == companyId)
                    .OrderBy(c => c.Name)
                    .ToList();
            }
        }

        /// <summary>
        /// Aktif şirketin aktif firmalarını getirir.
        /// </summary>
        public List<Firm> GetFirms()
        {
            using (var context = new SuiteDbContext(_connectionString))
            {
                var companyId = SuiteDbContext.GetActiveCompanyId?.Invoke();
                // Only firms whose Status is true are returned, sorted by Definition.
                return context.firms
                    .AsNoTracking()
                    .Where(f => f.Status == true && f.CompanyId == companyId)
                    .OrderBy(f => f.Definition)
                    .ToList();
            }
        }

        /// <summary>
        /// Ürün verisini validasyon kurallarına göre doğrular.
        /// </summary>
        public List<string> ValidateProduct(Product product)
        {
            var errors = new List<string>();

            // A null product returns this one message at once. Otherwise every check below runs,
            // so several messages can come back together.
            if (product == null)
            {
                errors.Add("Urun bilgisi bos olamaz.");
                return errors;
            }

            if (string.IsNullOrWhiteSpace(product.Code))
            {
                errors.Add("Urun kodu bos olamaz.");
            }

            if (string.IsNullOrWhiteSpace(product.Name))
            {
                errors.Add("Urun adi bos olamaz.");
            }

            // A null Price passes; only a set value below zero is rejected.
            if (product.Price.HasValue && product.Price.Value < 0)
            {
                errors.Add("Fiyat negatif olamaz.");
            }

            if (product.MinimumStock.HasValue && product.MaximumStock.HasValue)
            {
                // The limits are compared only when both are set, and equal values pass. For
                // example, a minimum of 10 with a maximum of 5 adds this error.
                if (product.MinimumStock.Value > product.MaximumStock.Value)
                {
                    errors.Add("Minimum stok, maksimum stoktan buyuk olamaz.");
                }
            }

            // An empty list means the product passed every check.
            return errors;
        }
    }
}
