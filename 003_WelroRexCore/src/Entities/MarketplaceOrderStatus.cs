using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Pazaryeri sipariş durumu
    /// </summary>
    public enum MarketplaceOrderStatus
    {
        /// <summary>
        /// Yeni sipariş
        /// </summary>
        [Description("Yeni")]
        New = 0,

        /// <summary>
        /// İşleniyor
        /// </summary>
        [Description("İşleniyor")]
        Processing = 1,

        /// <summary>
        /// Kargoya verildi
        /// </summary>
        [Description("Kargoya Verildi")]
        Shipped = 2,

        /// <summary>
        /// Teslim edildi
        /// </summary>
        [Description("Teslim Edildi")]
        Delivered = 3,

        /// <summary>
        /// İptal edildi
        /// </summary>
        [Description("İptal")]
        Cancelled = 4,

        /// <summary>
        /// İade edildi
        /// </summary>
        [Description("İade")]
        Returned = 5
    }
}
