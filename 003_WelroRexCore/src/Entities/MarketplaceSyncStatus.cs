using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Senkronizasyon durumu
    /// </summary>
    public enum MarketplaceSyncStatus
    {
        /// <summary>
        /// Bekliyor
        /// </summary>
        [Description("Bekliyor")]
        Pending = 0,

        /// <summary>
        /// Devam ediyor
        /// </summary>
        [Description("Devam Ediyor")]
        InProgress = 1,

        /// <summary>
        /// Tamamlandı
        /// </summary>
        [Description("Tamamlandı")]
        Completed = 2,

        /// <summary>
        /// Hatalı
        /// </summary>
        [Description("Hatalı")]
        Failed = 3,

        /// <summary>
        /// Kısmen tamamlandı
        /// </summary>
        [Description("Kısmen Tamamlandı")]
        PartiallyCompleted = 4
    }
}
