/*
 * Works out a sales-tax result for a product or service sold by a company to a firm, by reading
 * company, firm, address, tax-class, zone and rule rows from the database. DetermineTax runs the
 * lookups in order: tax class, firm, customer category, destination country, zone, then the
 * highest-priority active rule valid today. Each lookup opens from one shared context created per
 * call. Any missing step or thrown exception ends in Fallback, whose result carries the configured
 * default VAT rate and FallbackToDefault set to true.
 */
using WelroRex.Core.Entities;
using WelroRex.Core.Models;
using WelroRex.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelroRex.Services
{
    public class EuTaxService
    {
        /// <summary>
        /// EU üye ülke kodları listesi (ISO 3166-1 alpha-2)
        /// </summary>
        public static readonly HashSet<string> EuCountryCodes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "AT", "BE", "BG", "HR", "CY", "CZ", "DK", "EE", "FI", "FR",
            "DE", "GR", "HU", "IE", "IT", "LV", "LT", "LU", "MT", "NL",
            "PL", "PT", "RO", "SK", "SI", "ES", "SE"
        };

        /// <summary>
        /// Only stored here; every DetermineTax call opens and disposes its own SuiteDbContext with
        /// it.
        /// </summary>
        private readonly string _connectionString;

        public EuTaxService(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Ürün/Hizmet + Firm + Company bilgisine göre vergi belirler.
        /// TaxClassId VARSA: CustomerCategory × TaxClass × Zone matrisi
        /// TaxClassId YOKSA: Company'nin varsayılan TaxClass'ı
        /// </summary>
        public TaxDeterminationResult DetermineTax(int? productId, int? serviceId,
            int firmId, int companyId)
        {
            try
            {
                // Every helper below receives this context, so all reads in one determination
                // share it and end when it is disposed.
                using (var context = new SuiteDbContext(_connectionString))
                {
                    // 1. Company bilgilerini yükle
                    var company = context.companies.FirstOrDefault(c => c.ID == companyId);
                    if (company == null) return Fallback();

                    // 2. TaxClassId'yi bul
                    int? taxClassId = GetTaxClassId(context, productId, serviceId, companyId);

                    // 3. Firm bilgilerini yükle
                    var firm = context.firms.FirstOrDefault(f => f.ID == firmId && f.CompanyId == companyId);
                    if (firm == null) return Fallback();

                    // 4. Müşteri vergi kategorisini belirle
                    var category = DetectCustomerTaxCategory(context, firm, company);

                    // 5. Hedef ülkeyi belirle (Firm'in adresinden)
                    string firmCountry = GetFirmCountryCode(context, firm.ID);
                    // The destination is the firm's trimmed address country; without one it is the
                    // company's trimmed code, or "TR" when that is null. A company code of only
                    // spaces trims to "", which the next check turns into Fallback.
                    string destinationCountry = !string.IsNullOrEmpty(firmCountry)
                        ? firmCountry
                        : company.CountryCode?.Trim() ?? "TR";

                    if (string.IsNullOrEmpty(destinationCountry)) return Fallback();

                    // 6. TaxZoneCountry'den zone'u bul
                    var companyZoneIds = context.taxZones
                        .Where(z => z.CompanyId == companyId && z.IsActive)
                        .Select(z => z.ID)
                        .ToList();

                    // Only zones of this company that are active count; if the country sits in
                    // several of them, whichever row the query returns first decides the zone.
                    var zoneCountry = context.taxZoneCountries
                        .FirstOrDefault(tzc => tzc.CountryCode == destinationCountry
                            && companyZoneIds.Contains(tzc.TaxZoneId));
                    if (zoneCountry == null) return Fallback();

                    int taxZoneId = zoneCountry.TaxZoneId;

                    // 7. Kural ara
                    var now = DateTime.Today;

                    var query = context.taxRules
                        .Where(r => r.TaxZoneId == taxZoneId
                            && r.CustomerTaxCategoryId == category.ID
                            && r.CompanyId == companyId
                            && r.IsActive);

                    // TaxClassId VARSA: TaxClass ile eşleştir (matriste yeri var)
                    if (taxClassId.HasValue)
                    {
                        // This branch is taken whenever GetTaxClassId produced any value,
                        // including the company default it falls back to.
                        query = query.Where(r => r.TaxClassId == taxClassId.Value);
                    }
                    else
                    {
                        // TaxClassId YOKSA: Company'nin varsayılan'ını kullan
                        var defaultClass = context.taxClasses
                            .FirstOrDefault(tc => tc.IsDefault && tc.CompanyId == companyId && tc.IsActive);
                        // When no default class exists either, no class filter is added and rules
                        // of every class in the zone and category compete.
                        if (defaultClass != null)
                            query = query.Where(r => r.TaxClassId == defaultClass.ID);
                    }

                    // A missing ValidFrom or ValidTo leaves that side open, and both bounds are
                    // inclusive of today, so a rule ending today still applies.
                    query = query.Where(r => (!r.ValidFrom.HasValue || r.ValidFrom.Value <= now)
                        && (!r.ValidTo.HasValue || r.ValidTo.Value >= now));

                    // Higher Priority wins, so a rule with priority 10 is chosen over one with 5
                    // when both match.
                    var rule = query.OrderByDescending(r => r.Priority).FirstOrDefault();

                    // TaxClass ile eşleşme bulunamadı ise: TaxClass olmadan dene (daha generic)
                    if (rule == null && taxClassId.HasValue)
                    {
                        // Second pass repeats the zone, category, company, active and date filters
                        // but drops the class filter, so a rule written for any class can serve as
                        // the answer.
                        rule = context.taxRules
                            .Where(r => r.TaxZoneId == taxZoneId
                                && r.CustomerTaxCategoryId == category.ID
                                && r.CompanyId == companyId
                                && r.IsActive
                                && (!r.ValidFrom.HasValue || r.ValidFrom.Value <= now)
                                && (!r.ValidTo.HasValue || r.ValidTo.Value >= now))
                            .OrderByDescending(r => r.Priority)
                            .FirstOrDefault();
                    }

                    if (rule == null) return Fallback();

                    return new TaxDeterminationResult
                    {
                        Rate = rule.Rate,
                        InvoiceText = rule.InvoiceText,
                        IsReverseCharge = rule.IsReverseCharge,
                        TaxRuleId = rule.ID,
                        TaxClassId = taxClassId,
                        CustomerTaxCategoryCode = category.Code,
                        FallbackToDefault = false
                    };
                }
            }
            catch (Exception)
            {
                // Every exception, from the database or elsewhere, becomes the default-rate result
                // rather than reaching the caller.
                return Fallback();
            }
        }

        /// <summary>
        /// Firm için müşteri vergi kategorisini belirle
        /// </summary>
        private CustomerTaxCategory DetectCustomerTaxCategory(SuiteDbContext context, Firm firm, Company company)
        {
            // 1. Firm'de manuel olarak kategori seçilmiş ise
            if (firm.CustomerTaxCategoryId.HasValue)
            {
                // A manual category id that points to no row is ignored and automatic detection
                // runs instead.
                var manual = context.customerTaxCategories
                    .FirstOrDefault(c => c.ID == firm.CustomerTaxCategoryId.Value);
                if (manual != null) return manual;
            }

            // 2. Otomatik tespit: ülke ve VAT ID bazlı
            string categoryCode = AutoDetectCategoryCode(firm, company, context);

            // Categories are looked up by code alone, with no company filter.
            var category = context.customerTaxCategories
                .FirstOrDefault(c => c.Code == categoryCode);

            // Bulunamadı ise: DOMESTIC'e düş
            if (category == null)
            {
                category = context.customerTaxCategories
                    .FirstOrDefault(c => c.Code == "DOMESTIC");
            }

            // Can still be null when no category with code "DOMESTIC" exists.
            return category;
        }

        /// <summary>
        /// Firma ve Şirket bilgilerine göre otomatik müşteri vergi kategorisi belirle
        /// </summary>
        private string AutoDetectCategoryCode(Firm firm, Company company, SuiteDbContext context = null)
        {
            // Without a context the customer country stays null, which makes the result
            // "DOMESTIC".
            string customerCountry = context != null
                ? GetFirmCountryCode(context, firm.ID)?.ToUpperInvariant()
                : null;
            // Company country is trimmed and upper-cased, and is "TR" only when the stored code is
            // null.
            string companyCountry = company.CountryCode?.Trim().ToUpperInvariant() ?? "TR";

            // Yurt içi (Firma ülkesi boş veya aynı ülke)
            if (string.IsNullOrEmpty(customerCountry) || customerCountry == companyCountry)
            {
                // An empty customer country or one equal to the company's counts as domestic; for
                // example a company in "DE" selling to a firm in "de" gets "DOMESTIC" because both
                // sides are upper-cased.
                return "DOMESTIC";
            }

            bool isCustomerEu = EuCountryCodes.Contains(customerCountry);
            bool isCompanyEu = EuCountryCodes.Contains(companyCountry);

            // EU dışı
            if (!isCustomerEu)
            {
                // Any customer outside the EU set, such as "US", gets "THIRD_COUNTRY".
                return "THIRD_COUNTRY";
            }

            // EU'da ve şirket de EU'da mı? (B2C/B2B ayrımı)
            if (isCompanyEu)
            {
                // Example: company "DE", customer "FR" with a VAT ID gives "EU_B2B"; without one
                // it gives "EU_B2C".
                if (!HasVatIdForCountry(firm, customerCountry, context))
                {
                    return "EU_B2C"; // B2C (bireysel müşteri)
                }
                return "EU_B2B";     // B2B (VAT ID olan müşteri)
            }

            // Reached when the customer is in the EU but the company is not, e.g. company "TR" and
            // customer "DE".
            return "THIRD_COUNTRY";
        }

        /// <summary>
        /// Firm'in ilgili ülke için VAT ID'si var mı
        /// </summary>
        private bool HasVatIdForCountry(Firm firm, string countryCode,
            SuiteDbContext context)
        {
            if (context != null && !string.IsNullOrEmpty(countryCode))
            {
                // An active registration in the given country with a non-empty VatId is enough on
                // its own.
                var registration = context.firmTaxRegistrations
                    .FirstOrDefault(r => r.FirmId == firm.ID
                        && r.CountryCode == countryCode
                        && r.IsActive
                        && !string.IsNullOrEmpty(r.VatId));
                if (registration != null) return true;
            }
            // Otherwise the firm's general VatId decides, and a value of only spaces counts as
            // absent.
            return !string.IsNullOrWhiteSpace(firm.VatId);
        }

        /// <summary>
        /// Ürün veya Hizmetten TaxClassId bul
        /// Fallback: CompanyVarsayılan (IsDefault=true)
        /// </summary>
        private int? GetTaxClassId(SuiteDbContext context, int? productId, int? serviceId, int companyId)
        {
            // 1. Önce Ürün'ün TaxClassId'ı
            if (productId.HasValue)
            {
                // Products are matched by ID alone, while services below must also belong to the
                // company.
                var product = context.products.FirstOrDefault(p => p.ID == productId.Value);
                // A product without a class does not stop the search; the service and then the
                // company default are tried next.
                if (product?.TaxClassId != null)
                    return product.TaxClassId;
            }

            // 2. Sonra Hizmet'in TaxClassId'ı
            if (serviceId.HasValue)
            {
                var service = context.services.FirstOrDefault(s => s.ID == serviceId.Value && s.CompanyId == companyId);
                if (service?.TaxClassId != null)
                    return service.TaxClassId;
            }

            // 3. Fallback: Company varsayılan TaxClass
            var defaultClass = context.taxClasses
                .FirstOrDefault(tc => tc.IsDefault && tc.CompanyId == companyId && tc.IsActive);
            // Null only when the company has no active default class.
            return defaultClass?.ID;
        }

        /// <summary>
        /// Hata durumunda varsayılan kural
        /// </summary>
        private static TaxDeterminationResult Fallback()
        {
            // Only Rate and FallbackToDefault are set; rule id, class, category and invoice text
            // stay at their defaults.
            return new TaxDeterminationResult
            {
                Rate = Helpers.ParameterHelper.GetDefaultVatRate(),
                FallbackToDefault = true
            };
        }

        /// <summary>
        /// Belirtilen ülke koduna göre hedef ülkenin EU üyesi olup olmadığını kontrol eder.
        /// </summary>
        public static bool IsEuCountry(string countryCode)
        {
            // Trimming lets " de " match; upper-casing is not needed for the lookup because the
            // set ignores case.
            return !string.IsNullOrEmpty(countryCode) && EuCountryCodes.Contains(countryCode.Trim().ToUpperInvariant());
        }

        /// <summary>
        /// Firma'nin aktif adresinden ülke kodunu çek (öncelik: Fatura)
        /// </summary>
        private static string GetFirmCountryCode(SuiteDbContext context, int firmId)
        {
            // Only addresses with Status true count; billing addresses sort first, then default
            // ones, so a non-default billing address beats a default delivery one.
            var address = context.firmAddresses
                .Where(a => a.FirmId == firmId && a.Status)
                .OrderBy(a => a.AddressType == Core.Entities.AddressType.Billing ? 0 : 1) // Fatura öncelikli
                .ThenByDescending(a => a.IsDefault) // Yoksa varsayılan adres
                .FirstOrDefault();
            // Returns null when the firm has no active address or the address has no country code.
            return address?.CountryCode?.Trim();
        }
    }
}
