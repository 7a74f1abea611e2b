/*
 * Contract for a named source that asynchronously fetches exchange rates for a given date and
 * exposes a base currency code.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WelroRex.Services.ExchangeRateProviders
{
    /// <summary>
    /// Döviz kuru sağlayıcısı
    /// </summary>
    public interface IExchangeRateProvider
    {
        string Name { get; }

        string BaseCurrencyCode { get; }

        Task<List<FetchedRate>> FetchRatesAsync(DateTime date);
    }
}
