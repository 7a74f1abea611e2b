using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Adres tipleri
    /// </summary>
    public enum AddressType
    {
        /// <summary>
        /// Yasal merkez adresi
        /// </summary>
        [Description("Yasal Merkez")]
        Legal = 1,

        /// <summary>
        /// Fatura adresi
        /// </summary>
        [Description("Fatura Adresi")]
        Billing = 2,

        /// <summary>
        /// Sevk adresi
        /// </summary>
        [Description("Sevk Adresi")]
        Shipping = 3,

        /// <summary>
        /// Şube adresi
        /// </summary>
        [Description("Şube")]
        Branch = 4
    }
}
