using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Ödeme/tahsilat kaynağı
    /// </summary>
    public enum PaymentSourceType
    {
        /// <summary>
        /// Kasa
        /// </summary>
        [Description("Kasa")]
        CashBox = 1,

        /// <summary>
        /// Banka
        /// </summary>
        [Description("Banka")]
        Bank = 2,

        /// <summary>
        /// Çek/Senet
        /// </summary>
        [Description("Çek/Senet")]
        Cheque = 3
    }
}
