using WelroRex.Core.Entities;

namespace WelroRex.Services.ExchangeRateProviders
{
    /// <summary>
    /// Sağlayıcıdan alınan tek bir kur (sağlayıcının temel para birimi karşılığı)
    /// </summary>
    public class FetchedRate
    {
        public string CurrencyCode { get; set; }

        public string CurrencyName { get; set; }

        public decimal Rate { get; set; }

        public int Unit { get; set; }

        public ExchangeRateCategory RateCategory { get; set; }
    }
}
