using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Sipariş durumu
    /// </summary>
    public enum OrderStatus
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
        /// Kısmen sevk edildi
        /// </summary>
        [Description("Kısmen Sevk Edildi")]
        PartiallyShipped = 3,

        /// <summary>
        /// Sevk edildi
        /// </summary>
        [Description("Sevk Edildi")]
        Shipped = 4,

        /// <summary>
        /// İrsaliyeye dönüştürüldü
        /// </summary>
        [Description("İrsaliyeye Dönüştürüldü")]
        ConvertedToWaybill = 5,

        /// <summary>
        /// İptal
        /// </summary>
        [Description("İptal")]
        Cancelled = 6
    }
}
