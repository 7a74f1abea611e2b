using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// İrsaliye durumu
    /// </summary>
    public enum WaybillStatus
    {
        /// <summary>
        /// Taslak
        /// </summary>
        [Description("Taslak")]
        Draft = 0,

        /// <summary>
        /// Hazırlanıyor
        /// </summary>
        [Description("Hazırlanıyor")]
        Preparing = 1,

        /// <summary>
        /// Sevk edildi
        /// </summary>
        [Description("Sevk Edildi")]
        Shipped = 2,

        /// <summary>
        /// Teslim edildi
        /// </summary>
        [Description("Teslim Edildi")]
        Delivered = 3,

        /// <summary>
        /// Faturaya dönüştürüldü
        /// </summary>
        [Description("Faturaya Dönüştürüldü")]
        ConvertedToInvoice = 4,

        /// <summary>
        /// İptal
        /// </summary>
        [Description("İptal")]
        Cancelled = 5
    }
}
