/*
 * Fetches reference exchange rates from the ECB daily XML feeds and turns each EUR-based quote
 * into the EUR value of one unit of that currency. For today's date it tries the latest-rates file
 * first. If that is not today's date or yields no rates, it reads the 90-day history file and
 * chooses the best-matching day. Both paths parse the day's block through ParseTimeCube. After
 * each call, ActualRateDate holds the date the returned rates belong to.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using WelroRex.Core.Entities;

namespace WelroRex.Services.ExchangeRateProviders;

/// <summary>
/// EUR bazlı ECB kurlarını ileten provider.
/// Kur = 1 / (ECB EUR/X) — XML'den alınan kurlar EUR bazlıdır, ters çevrilerek kullanılır.
/// </summary>
public class EcbProvider : IExchangeRateProvider
{
    /// <summary>
    /// A single static client is shared by every instance and call, and each request is limited to
    /// 30 seconds.
    /// </summary>
    private static readonly HttpClient _httpClient = new()
    {
        Timeout = TimeSpan.FromSeconds(30)
    };

    /// <summary>
    /// Feed elements live in this XML namespace, so each Cube lookup must be qualified with it or
    /// it finds nothing.
    /// </summary>
    private static readonly XNamespace _ns = "http://www.ecb.int/vocabulary/2002-08-01/eurofxref";

    // Adres App.config'deki "EcbRatesUrl" ayarıdır, yoksa ECB'nin kendi adresi
    private static string BaseUrl => (ConfigurationManager.AppSettings["EcbRatesUrl"] ?? "https://www.ecb.europa.eu/stats/eurofxref").TrimEnd('/');

    public string Name => "ECB";
    public string BaseCurrencyCode => "EUR";

    /// <summary>
    /// Reset at the start of each fetch and set only when rates are returned, so it stays null
    /// after an empty result.
    /// </summary>
    public DateTime? ActualRateDate { get; private set; }

    public async Task<List<FetchedRate>> FetchRatesAsync(DateTime date)
    {
        ActualRateDate = null;

        // Bugün için önce son kurlar uç noktasını dene
        if (date.Date == DateTime.Today)
        {
            // Today is checked against the local clock's date, not against the date stamped in the
            // feed.
            var todayRates = await FetchFromUrlAsync(
                BaseUrl + "/eurofxref-daily.xml", date).ConfigureAwait(false);
            // An empty list falls through to the history file rather than being returned.
            if (todayRates.Count > 0) return todayRates;
        }

        // Tarihsel: son 90 günlük XML'den en yakın tarihi bul
        return await FetchFromHistoricalAsync(date).ConfigureAwait(false);
    }

    // -------------------------------------------------------------------------
    // Günlük/anlık kur uç noktasından çek
    // -------------------------------------------------------------------------
    private async Task<List<FetchedRate>> FetchFromUrlAsync(string url, DateTime targetDate)
    {
        // Network or parse failures propagate to the caller, since nothing here catches them.
        var xml = await _httpClient.GetStringAsync(url).ConfigureAwait(false);
        var doc = XDocument.Parse(xml);
        var root = doc.Root;
        if (root == null) return [];

        var outerCube = root.Element(_ns + "Cube");
        if (outerCube == null) return [];

        var timeCube = outerCube.Element(_ns + "Cube");
        if (timeCube == null) return [];

        var results = ParseTimeCube(timeCube);

        if (results.Count > 0)
        {
            // The block's own time attribute is preferred, because the latest file may carry an
            // earlier day's rates.
            var timeAttr = (string?)timeCube.Attribute("time");
            if (!string.IsNullOrEmpty(timeAttr)
                && DateTime.TryParse(timeAttr, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedDate))
            {
                ActualRateDate = parsedDate.Date;
            }
            // Used only when the time attribute is missing or cannot be parsed.
            ActualRateDate ??= targetDate;
        }

        return results;
    }

    // -------------------------------------------------------------------------
    // Tarihsel: son 90 gün XML
    // -------------------------------------------------------------------------
    private async Task<List<FetchedRate>> FetchFromHistoricalAsync(DateTime targetDate)
    {
        var url = BaseUrl + "/eurofxref-hist-90d.xml";
        var xml = await _httpClient.GetStringAsync(url).ConfigureAwait(false);
        var doc = XDocument.Parse(xml);
        var root = doc.Root;
        if (root == null) return [];

        var outerCube = root.Element(_ns + "Cube");
        if (outerCube == null) return [];

        // Tüm <Cube time="..."> elemanlarını tarih bilgisiyle al
        var timeCubes = outerCube.Elements(_ns + "Cube")
            .Select(c => new { Element = c, Date = ParseDate((string?)c.Attribute("time")) })
            .Where(x => x.Date != null)
            .OrderBy(x => Math.Abs((x.Date!.Value - targetDate.Date).TotalDays))
            .ToList();

        // With no dated blocks in the file, an empty list is returned and ActualRateDate stays
        // null.
        if (timeCubes.Count == 0) return [];

        // Önce tam eşleşme, yoksa önceki günlerden en yakınını al
        var best = timeCubes.FirstOrDefault(x => x.Date!.Value == targetDate.Date)
            ?? timeCubes.Where(x => x.Date!.Value <= targetDate.Date)
                        .OrderByDescending(x => x.Date!.Value).FirstOrDefault()
            ?? timeCubes.First();

        // Selection picks the exact day first, then the latest earlier day, and only then the
        // nearest later one. For a Sunday target in a feed with Friday and Monday, Friday is used.
        var results = ParseTimeCube(best.Element);
        if (results.Count > 0)
            ActualRateDate = best.Date!.Value;

        return results;
    }

    // -------------------------------------------------------------------------
    // Bir <Cube time="..."> bloğundan kurları ayrıştır, EUR karşılığına çevir
    // -------------------------------------------------------------------------
    private List<FetchedRate> ParseTimeCube(XElement timeCube)
    {
        var results = new List<FetchedRate>();

        foreach (var rateCube in timeCube.Elements(_ns + "Cube"))
        {
            var currCode = (string?)rateCube.Attribute("currency");
            var rateStr = (string?)rateCube.Attribute("rate");

            if (string.IsNullOrEmpty(currCode) || string.IsNullOrEmpty(rateStr)) continue;
            // Only a sign and a decimal point are accepted, with the invariant culture, so
            // "1.0850" parses but "1,0850" is skipped.
            if (!decimal.TryParse(rateStr, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var ecbRate)) continue;
            // Zero is skipped to avoid dividing by it, and negative quotes are skipped as well.
            if (ecbRate <= 0) continue;

            // Kur = 1 / (ECB EUR/X)
            decimal rate = Math.Round(1m / ecbRate, 6);

            // A quote of 1.0850 per EUR becomes 1 / 1.0850 = 0.921659 after rounding to six
            // decimals, stored per one unit.
            results.Add(new FetchedRate
            {
                CurrencyCode = currCode,
                CurrencyName = currCode, // ECB XML'de ad yok, ISO kodu göster
                Rate = rate,
                Unit = 1,
                RateCategory = ExchangeRateCategory.Reference,
            });
        }

        return results;
    }

    // -------------------------------------------------------------------------
    // Yardımcı
    // -------------------------------------------------------------------------
    private static DateTime? ParseDate(string? dateStr)
    {
        if (string.IsNullOrEmpty(dateStr)) return null;
        // Returns only the date part, so any time of day in the attribute is dropped.
        return DateTime.TryParse(dateStr, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d.Date : null;
    }
}
