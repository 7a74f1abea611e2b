using System.Collections.Generic;
using WelroRex.Core.Entities;

namespace WelroRex.Core.Interfaces
{
    /// <summary>
    /// Döviz kuru operasyonları
    /// </summary>
    public interface ICurrencyService
    {
        /// <summary>
        /// İki para birimi arasındaki kuru getirir.
        /// </summary>
        /// <param name="sourceCurrencyId">Kaynak para birimi (from)</param>
        /// <param name="targetCurrencyId">Hedef para birimi (to)</param>
        /// <param name="date">Geçerlilik tarihi</param>
        /// <returns>Kur değeri veya null (kur bulunamazsa)</returns>
        decimal? GetRate(int sourceCurrencyId, int targetCurrencyId, System.DateTime date);

        /// <summary>
        /// İki para birimi arasındaki kuru getirir.
        /// Tam tarih eşleşmesi yoksa ±3 gün fallback yapar.
        /// </summary>
        /// <param name="sourceCurrencyId">Kaynak para birimi</param>
        /// <param name="targetCurrencyId">Hedef para birimi</param>
        /// <param name="date">Geçerlilik tarihi</param>
        decimal? GetRateOrLatest(int sourceCurrencyId, int targetCurrencyId, System.DateTime date);

        /// <summary>
        /// Kur kaydeder veya günceller.
        /// </summary>
        /// <param name="sourceCurrencyId">Kaynak para birimi</param>
        /// <param name="targetCurrencyId">Hedef para birimi</param>
        /// <param name="date">Geçerlilik tarihi</param>
        /// <param name="rate">Kur değeri</param>
        /// <param name="rateType">Kur tipi</param>
        /// <param name="companyId">Şirket ID (null olabilir)</param>
        /// <param name="rateCategory">Kur kategorisi (varsayılan: ForexSelling)</param>
        /// <returns>Kaydedilen kur kaydı</returns>
        CurrencyExchangeRate SaveRate(int sourceCurrencyId, int targetCurrencyId, System.DateTime date, decimal rate, ExchangeRateType rateType, int? companyId, ExchangeRateCategory rateCategory = ExchangeRateCategory.ForexSelling);

        /// <summary>
        /// Toplu kur kaydetme (Forex ve Banknote ayrı)
        /// </summary>
        /// <param name="entries">Kur girişleri listesi</param>
        /// <param name="companyId">Şirket ID (null olabilir)</param>
        void SaveRatesBatch(List<ExchangeRateEntry> entries, int? companyId);

        /// <summary>
        /// Belirli döviz tipi için tarih aralığındaki kurları getirir
        /// </summary>
        /// <param name="sourceCurrencyId">Kaynak para birimi</param>
        /// <param name="targetCurrencyId">Hedef para birimi</param>
        /// <param name="fromDate">Başlangıç tarihi</param>
        /// <param name="toDate">Bitiş tarihi</param>
        /// <returns>Kur listesi</returns>
        List<CurrencyExchangeRate> GetRates(int sourceCurrencyId, int targetCurrencyId, System.DateTime fromDate, System.DateTime toDate);

        /// <summary>
        /// Belirli tarih için tüm kurları getirir
        /// </summary>
        /// <param name="date">Tarih</param>
        /// <param name="companyId">Şirket ID (null ise tüm şirketler)</param>
        /// <returns>O tarihteki tüm kurlar</returns>
        List<CurrencyExchangeRate> GetAllRatesForDate(System.DateTime date, int? companyId);

        /// <summary>
        /// Kur kaydını siler
        /// </summary>
        /// <param name="exchangeRateId">Kur ID</param>
        void DeleteRate(int exchangeRateId);

        /// <summary>
        /// Aktif para birimlerini getirir (pickup dropdown için)
        /// </summary>
        /// <returns>Aktif para birimleri listesi</returns>
        List<CurrencyInfo> GetActiveCurrencies();

        /// <summary>
        /// Şirketin base currency'sini getirir
        /// </summary>
        /// <param name="companyId">Şirket ID</param>
        /// <returns>Base currency bilgisi veya null</returns>
        CurrencyInfo GetBaseCurrency(int companyId);

        /// <summary>
        /// Belirli bir tutarı ve kuru base currency'ye çevirir
        /// </summary>
        /// <param name="amount">Tutar</param>
        /// <param name="exchangeRate">Kur</param>
        /// <returns>Base currency'ye çevrilmiş tutar</returns>
        decimal ConvertToBaseCurrency(decimal amount, decimal exchangeRate);
    }
}
