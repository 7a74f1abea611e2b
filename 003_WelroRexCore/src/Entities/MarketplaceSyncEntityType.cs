using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Senkronizasyon varlık tipi
    /// </summary>
    public enum MarketplaceSyncEntityType
    {
        /// <summary>
        /// Ürün
        /// </summary>
        [Description("Ürün")]
        Product = 1,

        /// <summary>
        /// Sipariş
        /// </summary>
        [Description("Sipariş")]
        Order = 2,

        /// <summary>
        /// Stok
        /// </summary>
        [Description("Stok")]
        Stock = 3,

        /// <summary>
        /// Fiyat
        /// </summary>
        [Description("Fiyat")]
        Price = 4,

        /// <summary>
        /// Kategori
        /// </summary>
        [Description("Kategori")]
        Category = 5
    }
}
