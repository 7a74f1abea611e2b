using System.Collections.Generic;

namespace WelroRex.Services.ExchangeRateProviders;

/// <summary>
/// Ülke koduna göre uygun kur sağlayıcısını döndürür.
/// Boş kod veya TR → TCMB, diğer tüm ülkeler → ECB.
/// </summary>
public static class ExchangeRateProviderFactory
{
    private static readonly TcmbProvider _tcmb = new();
    private static readonly EcbProvider _ecb = new();

    // ISO 3166-1 alpha-2 — AB üyesi ülkeler
    private static readonly HashSet<string> _euCountries = new()
    {
        "AT","BE","BG","HR","CY","CZ","DK","EE","FI","FR","DE","GR",
        "HU","IE","IT","LV","LT","LU","MT","NL","PL","PT","RO","SK","SI","ES","SE"
    };

    /// <summary>
    /// Ülke koduna uygun kur sağlayıcısı seçer.
    /// TR=TCMB, diğerleri(AB dahil bilinmeyen)=ECB.
    /// </summary>
    public static IExchangeRateProvider GetProvider(string? countryCode)
    {
        // A null or empty code falls back to TCMB.
        if (string.IsNullOrEmpty(countryCode))
            return _tcmb; // Geriye dönük uyumluluk

        // Whitespace and case are normalised first, so " tr " also selects TCMB.
        var cc = countryCode.Trim().ToUpperInvariant();
        if (cc == "TR")
            return _tcmb;

        // AB üyeleri + bilinmeyen ülkeler ECB'yi kullanır
        return _ecb;
    }

    /// <summary>
    /// Tüm provider'ları dizi olarak döndürür.
    /// </summary>
    public static IExchangeRateProvider[] GetAllProviders() => [_tcmb, _ecb];
}
