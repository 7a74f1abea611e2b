using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Toplama emri durumu
    /// </summary>
    public enum PickingOrderStatus
    {
        /// <summary>Taslak</summary>
        [Description("Taslak")]
        Draft = 0,

        /// <summary>Toplama başladı</summary>
        [Description("Toplama Başladı")]
        InProgress = 1,

        /// <summary>Tamamlandı</summary>
        [Description("Tamamlandı")]
        Completed = 2,

        /// <summary>İptal</summary>
        [Description("İptal")]
        Cancelled = 3
    }
}
