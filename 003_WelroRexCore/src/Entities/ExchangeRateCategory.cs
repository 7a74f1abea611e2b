using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Kur kategorisi - Alış/Satış türü
    /// </summary>
    public enum ExchangeRateCategory
    {
        /// <summary>
        /// Döviz Alış kuru
        /// </summary>
        [Description("Döviz Alış")]
        ForexBuying = 0,

        /// <summary>
        /// Döviz Satış kuru
        /// </summary>
        [Description("Döviz Satış")]
        ForexSelling = 1,

        /// <summary>
        /// Efektif Alış kuru
        /// </summary>
        [Description("Efektif Alış")]
        BanknoteBuying = 2,

        /// <summary>
        /// Efektif Satış kuru
        /// </summary>
        [Description("Efektif Satış")]
        BanknoteSelling = 3,

        /// <summary>
        /// Referans kur (TCMB çapraz kurlar için)
        /// </summary>
        [Description("Referans")]
        Reference = 4
    }
}
