using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Yerleştirme emri durumu
    /// </summary>
    public enum PutAwayOrderStatus
    {
        /// <summary>Taslak</summary>
        [Description("Taslak")]
        Draft = 0,

        /// <summary>Yerleştirme başladı</summary>
        [Description("Yerleştirme Başladı")]
        InProgress = 1,

        /// <summary>Tamamlandı</summary>
        [Description("Tamamlandı")]
        Completed = 2,

        /// <summary>İptal</summary>
        [Description("İptal")]
        Cancelled = 3
    }
}
