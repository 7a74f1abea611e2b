using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Kur veri kaynağı tipi
    /// </summary>
    public enum ExchangeRateType
    {
        /// <summary>
        /// Manuel girişli kur
        /// </summary>
        [Description("Manuel")]
        Manual = 0,

        /// <summary>
        /// API'den alınan kur
        /// </summary>
        [Description("API")]
        Api = 1,

        /// <summary>
        /// Merkez Bankası kuru
        /// </summary>
        [Description("Merkez Bankası")]
        CentralBank = 2
    }
}
