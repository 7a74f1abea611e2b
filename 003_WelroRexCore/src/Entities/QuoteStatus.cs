using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Teklif durumu
    /// </summary>
    public enum QuoteStatus
    {
        /// <summary>
        /// Taslak
        /// </summary>
        [Description("Taslak")]
        Draft = 0,

        /// <summary>
        /// Beklemede
        /// </summary>
        [Description("Beklemede")]
        Pending = 1,

        /// <summary>
        /// Onaylandı
        /// </summary>
        [Description("Onaylandı")]
        Approved = 2,

        /// <summary>
        /// Reddedildi
        /// </summary>
        [Description("Reddedildi")]
        Rejected = 3,

        /// <summary>
        /// Siparişe dönüştürüldü
        /// </summary>
        [Description("Siparişe Dönüştürüldü")]
        ConvertedToOrder = 4,

        /// <summary>
        /// İptal
        /// </summary>
        [Description("İptal")]
        Cancelled = 5
    }
}
