/*
 * Builds, loads and stores price offers for a firm through Entity Framework, and records when an
 * offer was sent by mail or WhatsApp. Each public method opens its own SuiteDbContext from the
 * stored connection string, so no tracked entities carry over between calls. Both read paths work
 * out which products the firm may see from FirmProducts rows and group them by category. They put
 * prices saved in an offer ahead of current product prices and drop zero or missing prices. They
 * then map category IDs 1 to 7 onto the model's fixed category slots through
 * AssignCategoriesToModel. SaveOffer reads those same seven slots back and writes one detail row
 * per product.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using WelroRex.Core.Entities;
using WelroRex.Core.Interfaces;
using WelroRex.Core.Models;
using WelroRex.Data;

namespace WelroRex.Business.Services
{
    public class OfferService : IOfferService
    {
        /// <summary>
        /// Only state of the service; every method creates and disposes its own context from it, so
        /// one instance can serve repeated calls without sharing entities between them.
        /// </summary>
        private readonly string _connectionString;

        public OfferService(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Firma bazlı dinamik teklif modeli oluşturur.
        /// Önce FirmProducts tablosundaki ürünlere öncelik verilir, bunlarda yoksa Products üzerinden çekilir.
        /// </summary>
        public OfferModel BuildOfferModelForFirm(int firmId)
        {
            using (var db = new SuiteDbContext(_connectionString))
            {
                // The firm lookup and the category query below are both scoped to this value, so
                // the active company decides which firm and which categories can appear in the
                // model.
                var companyId = SuiteDbContext.GetActiveCompanyId?.Invoke();

                // 1) Firma bilgisi
                var firm = db.firms.AsNoTracking()
                    .FirstOrDefault(f => f.ID == firmId && f.CompanyId == companyId);

                // An unknown firm, or one outside the active company, gives null rather than an
                // empty model, so callers must check for it.
                if (firm == null)
                    return null;

                var model = new OfferModel
                {
                    FirmId = firm.ID,
                    FirmName = firm.Definition,
                    EmailAdres = firm.Email,
                    FirmPhone = firm.GSM
                };

                // 2) Son kaydedilen teklif (kayıt etmeden önce bakılır)
                var offer = db.offers.AsNoTracking()
                    .Where(o => o.FirmID == firmId)
                    .OrderByDescending(o => o.OfferDate)
                    .FirstOrDefault();

                // The latest offer is chosen by OfferDate alone; its date goes into the model and
                // its ID drives the saved-price lookup in step 6.
                if (offer != null)
                {
                    model.OfferDate = offer.OfferDate;
                }

                // 3) Firmaya özel FirmProducts (teklif sepetinde bu ürünler firmaya öncelikli dahil edilir)
                var allFirmProducts = db.firmProducts.AsNoTracking()
                    .Select(fp => new { fp.FirmID, fp.ProductID })
                    .ToList();

                // Every FirmProducts row is loaded once and split in memory. Example, building for
                // firm 1 with rows (firm 1, product 10), (firm 2, product 10) and (firm 2, product
                // 20): firmProductIds is {10} and the exclusive set below is {20}. Product 10
                // stays visible because it is also assigned to firm 1.
                var firmProductIds = new HashSet<int>(
                    allFirmProducts.Where(fp => fp.FirmID == firm.ID).Select(fp => fp.ProductID));

                // 4) Başka firmalara ait olup bu firmanın kendi FirmProducts'unda olmayan ürünler
                var exclusiveOtherFirmsProductIds = new HashSet<int>(
                    allFirmProducts
                        .Where(fp => fp.FirmID != firm.ID)
                        .Select(fp => fp.ProductID)
                        .Distinct()
                        .Except(firmProductIds));

                // 5) Kategoriler
                var categories = db.categories.AsNoTracking()
                    .Where(c => c.CompanyId == companyId)
                    .ToList();

                // 6) Eski teklifin detaylarını yükle (revize için kayıtlı fiyatlar)
                Dictionary<int, OfferDetailDTO> offerDetailsDict = null;
                if (offer != null)
                {
                    // Saved prices from the latest offer, keyed by product ID. Rows with a null
                    // price and products exclusive to other firms are left out. If a product has
                    // several rows, the first one in its group is kept, and a null detail ID
                    // becomes 0.
                    offerDetailsDict = db.offersDetails.AsNoTracking()
                        .Join(db.products.AsNoTracking(), od => od.ProductID, p => p.ID, (od, p) => new { od, p })
                        .Where(x => x.od.OfferID == offer.ID && x.od.Price != null && !exclusiveOtherFirmsProductIds.Contains(x.p.ID))
                        .Select(x => new OfferDetailDTO
                        {
                            ID = x.od.ID ?? 0,
                            ProductID = x.p.ID,
                            OfferID = x.od.OfferID,
                            Price = x.od.Price
                        })
                        .GroupBy(x => x.ProductID)
                        .ToDictionary(g => g.Key, g => g.First());
                }

                // 7) Tüm ürünler (Products tablosundan)
                var allFirmProductIds = allFirmProducts.Select(fp => fp.ProductID).ToList();
                // Keeps products assigned to this firm plus products that have no FirmProducts row
                // at all; a product assigned only to other firms is dropped.
                var allProducts = db.products.AsNoTracking()
                    .Where(p => !exclusiveOtherFirmsProductIds.Contains(p.ID)
                        && (firmProductIds.Contains(p.ID)
                            || !allFirmProductIds.Contains(p.ID)
                            || firmProductIds.Contains(p.ID)))
                    .ToList();

                // 8) Ürün - kategori eşleşmeleri
                var allProductIds = allProducts.Select(p => p.ID).ToList();
                // Category links are fetched only for the kept products. In the dictionary built
                // next, a product linked to several categories appears in each category's list as
                // the same object, which is why step 1 clones it before changing its price.
                var allProductCategories = db.productCategories.AsNoTracking()
                    .Where(pc => allProductIds.Contains(pc.ProductId))
                    .ToList();

                // Kategoriye göre ürünleri grupla (performans için dictionary kullanıyoruz)
                var productsByCategory = allProductCategories
                    .GroupBy(pc => pc.CategoryId)
                    .ToDictionary(
                        g => g.Key,
                        g => allProducts.Where(p => g.Select(pc => pc.ProductId).Contains(p.ID)).ToList());

                // 8) Kategori bazlı ürün teklifi oluştur
                var products = new List<CategoryProductModel>();

                // Iterates the active company's categories; a category with no linked product is
                // absent from productsByCategory and adds nothing.
                foreach (var category in categories)
                {
                    var catModel = new CategoryProductModel
                    {
                        CategoryName = category.Name,
                        CategoryID = category.ID
                    };

                    // Per-category guard: a product that belongs to several categories is added
                    // once in each of them, not once overall.
                    var addedProductIds = new HashSet<int>();

                    // 1. Adım: Eski teklifi revize ediyorsak önce teklifte mevcut olan ürünleri ekle
                    if (offerDetailsDict != null && productsByCategory.TryGetValue(category.ID, out var offerCategoryProducts))
                    {
                        foreach (var p in offerCategoryProducts)
                        {
                            if (offerDetailsDict.TryGetValue(p.ID, out var detail))
                            {
                                // A saved price of zero counts as no saved price, so the product
                                // falls through to step 2 and its current price.
                                if (detail.Price.HasValue && detail.Price.Value != 0m)
                                {
                                    // Cloning keeps the saved price off the shared Product object
                                    // that other categories and step 2 read. Example: current
                                    // price 50 and saved price 45 give a cloned entry at 45. Its
                                    // ID in addedProductIds then stops step 2 from adding it again
                                    // at 50.
                                    var cloned = CloneProductWithPrice(p, detail.Price);
                                    catModel.products.Add(cloned);
                                    addedProductIds.Add(p.ID);
                                }
                            }
                        }
                    }

                    // 2. Adım: Geri kalan ürünleri Firma Öncelikli mantığıyla ekle
                    if (productsByCategory.TryGetValue(category.ID, out var catProducts))
                    {
                        foreach (var p in catProducts)
                        {
                            if (!addedProductIds.Contains(p.ID) && !exclusiveOtherFirmsProductIds.Contains(p.ID))
                            {
                                // Products with no current price or a price of zero are left out
                                // of the offer. Unlike step 1, the original entity is added, not a
                                // copy.
                                if (p.Price.HasValue && p.Price.Value != 0m)
                                {
                                    catModel.products.Add(p);
                                    addedProductIds.Add(p.ID);
                                }
                            }
                        }
                    }

                    // Bu kategoride en az 1 ürün olsa ekle
                    if (catModel.products.Any())
                        products.Add(catModel);
                }

                // Only categories that received at least one product reach this call, which then
                // fills the model's fixed slots by category ID.
                AssignCategoriesToModel(model, products);
                return model;
            }
        }

        /// <summary>
        /// Kaydedilmiş bir teklifi detay tablosuyla (OfferDetails) birlikte çeker.
        /// </summary>
        public OfferModel LoadExistingOffer(int offerId)
        {
            using (var db = new SuiteDbContext(_connectionString))
            {
                var offer = db.offers.AsNoTracking()
                    .FirstOrDefault(o => o.ID == offerId);

                if (offer == null)
                    return null;

                // The offer is found by ID alone, and an unknown ID returns null. The company
                // check happens through its firm, so an offer whose firm is outside the active
                // company also returns null.
                var companyId = SuiteDbContext.GetActiveCompanyId?.Invoke();
                var firm = db.firms.AsNoTracking()
                    .FirstOrDefault(f => f.ID == offer.FirmID && f.CompanyId == companyId);

                if (firm == null)
                    return null;

                var model = new OfferModel
                {
                    FirmId = firm.ID,
                    FirmName = firm.Definition,
                    EmailAdres = firm.Email,
                    FirmPhone = firm.GSM,
                    OfferDate = offer.OfferDate
                };

                // Firmaya özel FirmProducts
                var allFirmProducts = db.firmProducts.AsNoTracking()
                    .Select(fp => new { fp.FirmID, fp.ProductID })
                    .ToList();

                // Same split into this firm's products and products exclusive to other firms as in
                // BuildOfferModelForFirm, computed for the offer's firm.
                var firmProductIds = new HashSet<int>(
                    allFirmProducts.Where(fp => fp.FirmID == firm.ID).Select(fp => fp.ProductID));

                var exclusiveOtherFirmsProductIds = new HashSet<int>(
                    allFirmProducts
                        .Where(fp => fp.FirmID != firm.ID)
                        .Select(fp => fp.ProductID)
                        .Distinct()
                        .Except(firmProductIds));

                // Kategoriler
                var categories = db.categories.AsNoTracking()
                    .Where(c => c.CompanyId == companyId)
                    .ToList();

                // Teklifteki ürünler (her ürün için en son kaydedilen detay)
                var offerProductIds = db.offersDetails.AsNoTracking()
                    .Join(db.products.AsNoTracking(), od => od.ProductID, p => p.ID, (od, p) => new { od, p })
                    .Where(x => x.od.OfferID == offerId && !exclusiveOtherFirmsProductIds.Contains(x.p.ID))
                    .Select(x => new
                    {
                        x.od.ID,
                        x.od.ProductID,
                        x.od.OfferID,
                        x.od.Price,
                        ProductName = x.p.Name,
                        x.p.Unit
                    })
                    .ToList()
                    .GroupBy(x => x.ProductID)
                    .Select(g => g.OrderByDescending(x => x.ID).First())
                    .ToList();

                // Ürün - kategori eşleşmeleri (teklifte olan ürünler için)
                var offerProductIds2 = offerProductIds.Select(x => x.ProductID).ToList();

                // These links cover only products already in the offer, one row each, chosen above
                // by the highest detail ID after grouping in memory. They decide under which
                // category each saved row appears in the loop's first pass.
                var allProductCategories = db.productCategories.AsNoTracking()
                    .Where(pc => offerProductIds2.Contains(pc.ProductId))
                    .ToList();

                // Tüm ürünler (FirmProducts + exclusive-dışı Products)
                var allCategoryProducts = db.products.AsNoTracking()
                    .Where(p => firmProductIds.Contains(p.ID) || !exclusiveOtherFirmsProductIds.Contains(p.ID))
                    .ToList();

                // allCategoryProducts holds products assigned to this firm or not exclusive to
                // another firm. These IDs fetch the category links for the second pass, which adds
                // products that are not in the saved offer.
                var allCatProductIds = allCategoryProducts.Select(p => p.ID).ToList();

                // Tüm kategorilerdeki ürünler için de product_category eşleşmesi
                var allProductCategoriesForAll = db.productCategories.AsNoTracking()
                    .Where(pc => allCatProductIds.Contains(pc.ProductId))
                    .ToList();

                // Kategoriye göre ürünleri grupla
                var productsByCategory = allProductCategoriesForAll
                    .GroupBy(pc => pc.CategoryId)
                    .ToDictionary(
                        g => g.Key,
                        g => allCategoryProducts
                            .Where(p => g.Select(pc => pc.ProductId).Contains(p.ID))
                            .ToList());

                // OfferDetail'lerdeki kaydedilmiş fiyatları almak için
                var offerDetailsDict = db.offersDetails.AsNoTracking()
                    .Where(od => od.OfferID == offerId)
                    .ToDictionary(od => od.ProductID, od => od.Price);

                // Kategori bazlı ürün listesi
                var products = new List<CategoryProductModel>();

                // offerDetailsDict, built just above, uses ToDictionary on ProductID, which throws
                // on a repeated key. SaveOffer writes one detail per product, so offers it stored
                // load without that error.
                foreach (var category in categories)
                {
                    var catModel = new CategoryProductModel
                    {
                        CategoryName = category.Name,
                        CategoryID = category.ID
                    };

                    var addedProductIds = new HashSet<int>();

                    // Bu kategoriye ait ürünlerin ID'leri
                    var categoryProductIds = allProductCategories
                        .Where(pc => pc.CategoryId == category.ID)
                        .Select(pc => pc.ProductId)
                        .ToHashSet();

                    // Önce teklifte olan ürünleri ekle (OfferDetails'den)
                    foreach (var x in offerProductIds.Where(x => categoryProductIds.Contains(x.ProductID)))
                    {
                        // Saved rows with a null or zero price are skipped. Each shown row becomes
                        // a new Product with the saved price and Status forced to true; no other
                        // product fields are copied.
                        if (x.Price.HasValue && x.Price.Value != 0m)
                        {
                            catModel.products.Add(new Product
                            {
                                ID = x.ProductID,
                                Name = x.ProductName,
                                Price = x.Price, // Kaydedilmiş fiyat
                                Status = true,
                                Unit = x.Unit
                            });
                            addedProductIds.Add(x.ProductID);
                        }
                    }

                    // Sonra tüm kategoridekiler içinden teklifte olmayanları ekle
                    if (productsByCategory.TryGetValue(category.ID, out var allCatProducts))
                    {
                        // Candidates come from the wider set of products this firm can see, so a
                        // category can list products that were never part of the saved offer.
                        foreach (var p in allCatProducts)
                        {
                            // Eğer bu ürün zaten teklifte varsa veya başka bir firmaya aitse tekrar ekleme
                            if (!addedProductIds.Contains(p.ID) && !exclusiveOtherFirmsProductIds.Contains(p.ID))
                            {
                                // A saved detail wins over the current price even when its price
                                // is null; that null then fails the check below and hides the
                                // product. Example: saved 45 and current 50 give 45; with no
                                // detail row, the current 50 is used.
                                var effectivePrice = offerDetailsDict.TryGetValue(p.ID, out var savedPrice) ? savedPrice : p.Price;
                                if (effectivePrice.HasValue && effectivePrice.Value != 0m)
                                {
                                    catModel.products.Add(new Product
                                    {
                                        ID = p.ID,
                                        Name = p.Name,
                                        Price = effectivePrice,
                                        Status = true,
                                        Unit = p.Unit
                                    });
                                    addedProductIds.Add(p.ID);
                                }
                            }
                        }
                    }

                    // Bu kategoride en az 1 ürün varsa ekle
                    if (catModel.products.Any())
                        products.Add(catModel);
                }

                AssignCategoriesToModel(model, products);
                return model;
            }
        }

        /// <summary>
        /// Teklifi ve teklif detaylarını kaydeder.
        /// </summary>
        public int? SaveOffer(OfferModel offerModel)
        {
            using (var db = new SuiteDbContext(_connectionString))
            {
                // The header is saved first so the database assigns offer.ID, which every detail
                // row below needs. Only FirmID and OfferDate are taken from the model.
                var offer = new Offer
                {
                    FirmID = offerModel.FirmId,
                    OfferDate = offerModel.OfferDate
                };
                db.offers.Add(offer);
                db.SaveChanges();

                // Collects products from the seven fixed slots in this order, skipping null slots
                // or lists. A model with no products still saves an offer header with no details.
                var allProducts = new List<Product>();
                if (offerModel.Dana?.products != null) allProducts.AddRange(offerModel.Dana.products);
                if (offerModel.Kuzu?.products != null) allProducts.AddRange(offerModel.Kuzu.products);
                if (offerModel.KuzuSakatat?.products != null) allProducts.AddRange(offerModel.KuzuSakatat.products);
                if (offerModel.IslenmisUrun?.products != null) allProducts.AddRange(offerModel.IslenmisUrun.products);
                if (offerModel.Tavuk?.products != null) allProducts.AddRange(offerModel.Tavuk.products);
                if (offerModel.TumYag?.products != null) allProducts.AddRange(offerModel.TumYag.products);
                if (offerModel.DanaSakatat?.products != null) allProducts.AddRange(offerModel.DanaSakatat.products);

                // ProductID'ye gore tekrar edenleri cikar, ilk olani birak
                foreach (var product in allProducts.GroupBy(p => p.ID).Select(g => g.First()).ToList())
                {
                    // Duplicate product IDs keep the first occurrence in slot order, so its price
                    // wins. Example: product 10 at 45 in Dana and at 50 in Tavuk is saved at 45. A
                    // null price is stored as it is.
                    db.offersDetails.Add(new OfferDetail
                    {
                        OfferID = offer.ID.Value,
                        ProductID = product.ID,
                        Price = product.Price
                    });
                }

                // The second save writes all detail rows in one call.
                db.SaveChanges();

                return offer.ID;
            }
        }

        /// <summary>
        /// Teklifin mail gönderildiği bilgisini günceller.
        /// </summary>
        public void UpdateMailSendInfo(int offerId, string emailAddress, bool isManuelOffer = false)
        {
            using (var db = new SuiteDbContext(_connectionString))
            {
                // The flag picks the table: the ID is looked up in manualOffers when true and in
                // offers otherwise, so the same number can point to different records.
                if (isManuelOffer)
                {
                    // The query is tracked (no AsNoTracking), so SaveChanges picks up the property
                    // changes made below.
                    var manualOffer = db.manualOffers.FirstOrDefault(x => x.ID == offerId);
                    // An unknown ID changes nothing and reports nothing to the caller.
                    if (manualOffer != null)
                    {
                        // Uses local time from DateTime.Now; each send overwrites the previous
                        // time and recipient.
                        manualOffer.MailSendTime = DateTime.Now;
                        manualOffer.MailSendTo = emailAddress;
                        db.SaveChanges();
                    }
                }
                else
                {
                    var offer = db.offers.FirstOrDefault(x => x.ID == offerId);
                    if (offer != null)
                    {
                        offer.MailSendTime = DateTime.Now;
                        offer.MailSendTo = emailAddress;
                        db.SaveChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Teklifin WhatsApp ile gönderildiği bilgisini günceller.
        /// </summary>
        public void UpdateWhatsAppSendInfo(int offerId, string phoneNumber, bool isManuelOffer = false)
        {
            using (var db = new SuiteDbContext(_connectionString))
            {
                // Mirrors UpdateMailSendInfo but writes the WhatsApp fields. The same table
                // choice, tracked query and silent no-op on an unknown ID apply.
                if (isManuelOffer)
                {
                    var manualOffer = db.manualOffers.FirstOrDefault(x => x.ID == offerId);
                    if (manualOffer != null)
                    {
                        manualOffer.WhatsAppSendTime = DateTime.Now;
                        manualOffer.WhatsAppSendTo = phoneNumber;
                        db.SaveChanges();
                    }
                }
                else
                {
                    var offer = db.offers.FirstOrDefault(x => x.ID == offerId);
                    if (offer != null)
                    {
                        offer.WhatsAppSendTime = DateTime.Now;
                        offer.WhatsAppSendTo = phoneNumber;
                        db.SaveChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Helper: Clone product'ın price'ını değiştirir
        /// </summary>
        private static Product CloneProductWithPrice(Product source, decimal? price)
        {
            // Copies only ID, Name, Status and Unit together with the new price; any other Product
            // property keeps its default in the copy.
            return new Product
            {
                ID = source.ID,
                Name = source.Name,
                Price = price,
                Status = source.Status,
                Unit = source.Unit
            };
        }

        /// <summary>
        /// Helper: Liste halindeki kategorileri modele atar
        /// </summary>
        private static void AssignCategoriesToModel(OfferModel model, List<CategoryProductModel> products)
        {
            // Category IDs 1 to 7 map to fixed slots, and categories with other IDs are left out
            // of the model. A missing category gets a fresh empty CategoryProductModel instead of
            // null, so every slot holds an object. If two entries share an ID, the first is used.
            model.Dana = products.FirstOrDefault(x => x.CategoryID == 1) ?? new CategoryProductModel();
            model.Kuzu = products.FirstOrDefault(x => x.CategoryID == 2) ?? new CategoryProductModel();
            model.KuzuSakatat = products.FirstOrDefault(x => x.CategoryID == 3) ?? new CategoryProductModel();
            model.IslenmisUrun = products.FirstOrDefault(x => x.CategoryID == 4) ?? new CategoryProductModel();
            model.Tavuk = products.FirstOrDefault(x => x.CategoryID == 5) ?? new CategoryProductModel();
            model.TumYag = products.FirstOrDefault(x => x.CategoryID == 6) ?? new CategoryProductModel();
            model.DanaSakatat = products.FirstOrDefault(x => x.CategoryID == 7) ?? new CategoryProductModel();
        }
    }
}
