using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using WelroRex.Core.Entities;
using WelroRex.Data;

namespace WelroRex.Helpers
{
    /// <summary>
    /// PARAMETELER tablosundan sistem genelinde kullanılan parametre değerlerini okur.
    /// Cache mekanizması ile performans optimizasyonu sağlar.
    /// </summary>
    public static class ParameterHelper
    {
        /// <summary>
        /// Only a value read and parsed successfully is cached. A missing parameter, a parse
        /// failure or a database error returns 20 without caching, so the database is queried again
        /// on the next call.
        /// </summary>
        private static decimal? _cachedDefaultVatRate = null;
        private static DateTime _cacheTime = DateTime.MinValue;
        /// <summary>
        /// A changed parameter can take up to five minutes to be seen in this process. The cache is
        /// static and shared by all companies.
        /// </summary>
        private static readonly TimeSpan CacheExpiry = TimeSpan.FromMinutes(5);

        /// <summary>
        /// PARAMETELER tablosundan DEFAULT_VAT_RATE değerini okur (cache ile)
        /// </summary>
        /// <returns>Varsayılan KDV oranı (%)</returns>
        public static decimal GetDefaultVatRate()
        {
            if (_cachedDefaultVatRate.HasValue && (DateTime.Now - _cacheTime) < CacheExpiry)
                return _cachedDefaultVatRate.Value;

            try
            {
                using (var ctx = new Data.SuiteDbContext(MainForm.ConnectionString))
                {
                    var param = ctx.parameters
                        .FirstOrDefault(p => p.Code == "DEFAULT_VAT_RATE" && p.IsActive);
                    // decimal.TryParse uses the current culture, so the decimal separator stored
                    // in the value must match it.
                    if (param != null && decimal.TryParse(param.Value, out decimal rate))
                    {
                        _cachedDefaultVatRate = rate;
                        _cacheTime = DateTime.Now;
                        return rate;
                    }
                }
            }
            catch (Exception)
            {
                // DB okunamazsa fallback kullan
            }

            // Fallback: Türkiye standart KDV oranı
            return 20m;
        }
    }

    /// <summary>
    /// Aktif firma ayarlarından Türk/AB vergi modunu okur.
    /// </summary>
    public static class TaxModeHelper
    {
        private static string _cachedTaxMode = null;
        private static int? _cachedCompanyId = null;
        private static DateTime _cacheTime = DateTime.MinValue;
        private static readonly TimeSpan CacheExpiry = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Aktif firmanın vergi modunu döner: "TR" veya "EU"
        /// </summary>
        public static string GetTaxMode()
        {
            int? companyId = MainForm.ActiveCompanyId;
            // With no active company the result is "TR", and nothing is cached.
            if (companyId == null) return "TR";

            // Cache kontrolü
            if (_cachedTaxMode != null && _cachedCompanyId == companyId && (DateTime.Now - _cacheTime) < CacheExpiry)
                return _cachedTaxMode;

            try
            {
                using (var ctx = new Data.SuiteDbContext(MainForm.ConnectionString))
                {
                    var company = ctx.companies.FirstOrDefault(c => c.ID == companyId.Value);
                    if (company != null && !string.IsNullOrEmpty(company.TaxMode))
                    {
                        // The stored value is trimmed and upper-cased. A value other than TR or EU
                        // makes both IsEuMode and IsTrMode return false.
                        _cachedTaxMode = company.TaxMode.Trim().ToUpperInvariant();
                        _cachedCompanyId = companyId;
                        _cacheTime = DateTime.Now;
                        return _cachedTaxMode;
                    }
                }
            }
            catch (Exception)
            {
                // DB okunamazsa varsayılan TR
            }

            // This fallback is not cached, so a missing setting is read again on every call.
            return "TR";
        }

        /// <summary>
        /// AB modu mu kontrol eder
        /// </summary>
        public static bool IsEuMode() => GetTaxMode() == "EU";

        /// <summary>
        /// TR modu mu kontrol eder
        /// </summary>
        public static bool IsTrMode() => GetTaxMode() == "TR";

        /// <summary>
        /// Cache'i temizler (firma değiştirildiğinde)
        /// </summary>
        public static void ClearCache()
        {
            _cachedTaxMode = null;
            _cachedCompanyId = null;
            _cacheTime = DateTime.MinValue;
        }
    }

    /// <summary>
    /// XtraReport layout'ları için güvenli yükleme yardımcısı.
    /// Önce layout doğrudan yüklenir; başarısız olursa XML içinde System.Data.DataSet
    /// referansı içeren elementler ayıklanıp layout tekrar yüklenir.
    /// </summary>
    internal static class ReportLayoutHelper
    {
        public static void TryLoadLayout(DevExpress.XtraReports.UI.XtraReport report, byte[] layoutBytes)
        {
            if (report == null) throw new ArgumentNullException(nameof(report));
            // An empty array throws ArgumentNullException as well, not only null.
            if (layoutBytes == null || layoutBytes.Length == 0) throw new ArgumentNullException(nameof(layoutBytes));

            // 1) Doğrudan yüklemeyi dene.
            try
            {
                using (var ms = new MemoryStream(layoutBytes))
                {
                    report.LoadLayoutFromXml(ms, false);
                }
                return;
            }
            catch
            {
                // Devam; temizleme sonraki deneme tarafından ele alınacak.
            }

            // 2) DataSet referanslarını bulup çıkar; kalan layout'u tekrar yükle.
            try
            {
                // The layout bytes are decoded as UTF-8 for the cleanup pass.
                var xdoc = XDocument.Parse(Encoding.UTF8.GetString(layoutBytes), LoadOptions.PreserveWhitespace);

                // XML düğüm değerlerinde veya niteliklerinde "System.Data.DataSet" içeren elementleri kaldır.
                foreach (var el in xdoc.Descendants().Where(d =>
                {
                    // Only an element's own text nodes are checked here. Text in nested elements
                    // is matched when those elements are visited themselves.
                    var val = string.Concat(d.Nodes().OfType<XText>().Select(t => t.Value));
                    return (val != null && val.IndexOf("System.Data.DataSet", StringComparison.OrdinalIgnoreCase) >= 0)
                           || d.Attributes().Any(a => a.Value.IndexOf("System.Data.DataSet", StringComparison.OrdinalIgnoreCase) >= 0);
                }).ToList())
                {
                    el.Remove();
                }

                using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(xdoc.ToString(SaveOptions.DisableFormatting))))
                {
                    report.LoadLayoutFromXml(ms, false);
                }
            }
            catch (Exception)
            {
                // Dayanıklılık: layout yüklenemezse sessizce devam et.
            }
        }
    }
}
