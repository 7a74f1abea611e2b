using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Onay durumları
    /// </summary>
    public enum ApprovalStatus
    {
        /// <summary>
        /// Onay bekliyor
        /// </summary>
        [Description("Onay Bekliyor")]
        Pending = 0,

        /// <summary>
        /// Onaylandı
        /// </summary>
        [Description("Onaylandı")]
        Approved = 1,

        /// <summary>
        /// Reddedildi
        /// </summary>
        [Description("Reddedildi")]
        Rejected = 2,

        /// <summary>
        /// İptal edildi
        /// </summary>
        [Description("İptal Edildi")]
        Cancelled = 3
    }
}
