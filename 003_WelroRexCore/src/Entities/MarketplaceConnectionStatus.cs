using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Pazaryeri bağlantı durumu
    /// </summary>
    public enum MarketplaceConnectionStatus
    {
        /// <summary>
        /// Pasif
        /// </summary>
        [Description("Pasif")]
        Inactive = 0,

        /// <summary>
        /// Aktif
        /// </summary>
        [Description("Aktif")]
        Active = 1,

        /// <summary>
        /// Hatalı
        /// </summary>
        [Description("Hatalı")]
        Error = 2
    }
}
