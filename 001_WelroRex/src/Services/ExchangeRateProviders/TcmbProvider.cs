/*
 * Downloads the Turkish central bank's daily XML bulletins and turns them into per-unit TRY rates,
 * with one FetchedRate for each currency and rate category. FetchRatesAsync chooses the URLs. When
 * the request is for today it tries today's bulletin first, then walks back through dated
 * bulletins one day at a time. FetchFromUrlAsync downloads one bulletin, and ParseBulletin reads
 * its Currency elements. ActualRateDate is instance state written during a fetch, so it only
 * describes the call that just finished.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using WelroRex.Core.Entities;

namespace WelroRex.Services.ExchangeRateProviders;

/// <summary>
/// TRY bazlı TCMB kurlarını ileten provider (Türkiye şirketleri).
/// Kurlar TCMB'nin günlük XML bülteninden (today.xml veya kurlar/yyyyMM/ddMMyyyy.xml) okunur;
/// hafta sonu/tatil günlerinde bülten olmadığından önceki günlere gidilir.
/// Adres App.config'deki "TcmbRatesUrl" ayarıdır, yoksa TCMB'nin kendi adresi.
/// </summary>
public class TcmbProvider : IExchangeRateProvider
{
    private const string DefaultBaseUrl = "https://www.tcmb.gov.tr/kurlar";
    /// <summary>
    /// i runs from 0 to this value inclusive, so up to 11 dated bulletins are tried: the requested
    /// day and the ten days before it.
    /// </summary>
    private const int MaxFallbackDays = 10;

    /// <summary>
    /// Static, so every provider instance reuses one client and its connections; the 30 second
    /// timeout applies to each bulletin request.
    /// </summary>
    private static readonly HttpClient _httpClient = new()
    {
        Timeout = TimeSpan.FromSeconds(30)
    };

    /// <summary>
    /// Read from config on every use; the trailing slash is trimmed so the "/today.xml" and
    /// "/yyyyMM/..." suffixes never produce a double slash.
    /// </summary>
    private static string BaseUrl => (ConfigurationManager.AppSettings["TcmbRatesUrl"] ?? DefaultBaseUrl).TrimEnd('/');

    public string Name => "TCMB";
    public string BaseCurrencyCode => "TRY";

    /// <summary>
    /// Date of the bulletin that actually supplied the rates; null when nothing was found, or when
    /// a today.xml bulletin with rates had no parsable Tarih attribute.
    /// </summary>
    public DateTime? ActualRateDate { get; private set; }

    public async Task<List<FetchedRate>> FetchRatesAsync(DateTime date)
    {
        // Cleared first so an empty fetch never reports the date of an earlier call.
        ActualRateDate = null;

        // Bugün için önce günün bülteni
        if (date.Date == DateTime.Today)
        {
            var todayRates = await FetchFromUrlAsync(BaseUrl + "/today.xml").ConfigureAwait(false);
            // When today.xml has no rates, control falls through to the dated loop, whose i = 0
            // pass retries today's own dated file.
            if (todayRates.Count > 0) return todayRates;
        }

        // Tarihsel: istenen günden geriye doğru ilk yayımlanmış bülten
        for (int i = 0; i <= MaxFallbackDays; i++)
        {
            var day = date.Date.AddDays(-i);
            // Folder name is year and month, file name is day, month and year, both taken from the
            // same day.
            var url = $"{BaseUrl}/{day:yyyyMM}/{day:ddMMyyyy}.xml";
            var rates = await FetchFromUrlAsync(url).ConfigureAwait(false);
            if (rates.Count > 0)
            {
                // Only takes effect when the bulletin had no readable Tarih; otherwise
                // FetchFromUrlAsync already stored the bulletin's own date. Asked for a Sunday:
                // Sunday and Saturday give 404 and empty lists, Friday's file returns rates, and
                // the date becomes Friday.
                ActualRateDate ??= day;
                return rates;
            }
        }

        // Empty when none of the 11 days had a bulletin; ActualRateDate then stays null.
        return [];
    }

    // -------------------------------------------------------------------------
    // Bir bülteni indir ve ayrıştır (bülten yoksa boş liste)
    // -------------------------------------------------------------------------
    private async Task<List<FetchedRate>> FetchFromUrlAsync(string url)
    {
        using (var response = await _httpClient.GetAsync(url).ConfigureAwait(false))
        {
            // 404 means no bulletin for that day, so it returns empty and the caller steps back
            // one more day; any other error status throws out of FetchRatesAsync.
            if (response.StatusCode == HttpStatusCode.NotFound) return [];
            response.EnsureSuccessStatusCode();

            var xml = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            var root = XDocument.Parse(xml).Root;
            if (root == null) return [];

            var results = ParseBulletin(root);
            if (results.Count > 0
                && DateTime.TryParseExact((string)root.Attribute("Tarih"), "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var bulletinDate))
            {
                // Set only when rates were parsed, so an empty bulletin leaves the date untouched.
                ActualRateDate = bulletinDate.Date;
            }

            return results;
        }
    }

    // -------------------------------------------------------------------------
    // <Tarih_Date><Currency Kod="USD"><Unit/><Isim/><ForexBuying/>...</Currency></Tarih_Date>
    // Her kur kategorisi ayrı satır; kur 1 birim içindir (JPY gibi 100 birimlik kurlar bölünür)
    // -------------------------------------------------------------------------
    private static List<FetchedRate> ParseBulletin(XElement root)
    {
        var results = new List<FetchedRate>();
        var categories = new[]
        {
            ("ForexBuying", ExchangeRateCategory.ForexBuying),
            ("ForexSelling", ExchangeRateCategory.ForexSelling),
            ("BanknoteBuying", ExchangeRateCategory.BanknoteBuying),
            ("BanknoteSelling", ExchangeRateCategory.BanknoteSelling)
        };

        foreach (var currency in root.Elements("Currency"))
        {
            // The CurrencyCode attribute is preferred and Kod is the fallback; a currency with
            // neither is skipped.
            var currCode = (string)currency.Attribute("CurrencyCode") ?? (string)currency.Attribute("Kod");
            if (string.IsNullOrEmpty(currCode)) continue;

            // A missing, non-numeric, zero or negative Unit becomes 1, so the division below
            // always has a positive divisor.
            int unit = int.TryParse((string)currency.Element("Unit"), out var u) && u > 0 ? u : 1;
            var currName = (string)currency.Element("Isim") ?? currCode;

            foreach (var (element, category) in categories)
            {
                var rateStr = (string)currency.Element(element);
                if (string.IsNullOrEmpty(rateStr)) continue;
                // AllowDecimalPoint with the invariant culture accepts only digits and a dot, so
                // values with a sign, group separators or a comma decimal are skipped.
                if (!decimal.TryParse(rateStr, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var value)) continue;
                if (value <= 0) continue;

                // Normalized to one unit at six decimals: a value of 25.5 quoted for Unit 100
                // becomes Rate 0.255 with Unit 1.
                results.Add(new FetchedRate
                {
                    CurrencyCode = currCode,
                    CurrencyName = currName.Trim(),
                    Rate = Math.Round(value / unit, 6),
                    Unit = 1,
                    RateCategory = category,
                });
            }
        }

        return results;
    }
}
