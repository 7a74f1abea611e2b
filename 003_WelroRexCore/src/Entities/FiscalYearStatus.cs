using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Fiscal yıl durumu
    /// </summary>
    public enum FiscalYearStatus
    {
        /// <summary>
        /// Açık (Aktif dönem)
        /// </summary>
        [Description("Açık")]
        Open = 1,

        /// <summary>
        /// Kapatılıyor (Geçiş döneminde)
        /// </summary>
        [Description("Kapatılıyor")]
        Closing = 2,

        /// <summary>
        /// Kapalı (Arşivlenmiş)
        /// </summary>
        [Description("Kapalı")]
        Closed = 3
    }
}
