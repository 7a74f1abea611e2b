using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Pazaryeri ürün eşleştirme durumu
    /// </summary>
    public enum MarketplaceProductStatus
    {
        /// <summary>
        /// Eşleştirilmedi
        /// </summary>
        [Description("Eşleştirilmedi")]
        Unmapped = 0,

        /// <summary>
        /// Eşleştirildi
        /// </summary>
        [Description("Eşleştirildi")]
        Mapped = 1,

        /// <summary>
        /// Pazaryerine gönderildi
        /// </summary>
        [Description("Pazaryerine Gönderildi")]
        Published = 2,

        /// <summary>
        /// Hatalı
        /// </summary>
        [Description("Hatalı")]
        Error = 3
    }
}
