using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Fatura ödeme durumu
    /// </summary>
    public enum PaymentStatus
    {
        /// <summary>
        /// Ödenmedi
        /// </summary>
        [Description("Ödenmedi")]
        Unpaid = 0,

        /// <summary>
        /// Kısmi ödendi
        /// </summary>
        [Description("Kısmi Ödendi")]
        PartiallyPaid = 1,

        /// <summary>
        /// Ödendi
        /// </summary>
        [Description("Ödendi")]
        Paid = 2
    }
}
