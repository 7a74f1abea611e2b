using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Fiscal dönem (ay) durumu
    /// </summary>
    public enum FiscalPeriodStatus
    {
        /// <summary>
        /// Açık - Yeni kayıt eklenebilir
        /// </summary>
        [Description("Açık")]
        Open = 1,

        /// <summary>
        /// Kapalı - Kayıt eklenemez
        /// </summary>
        [Description("Kapalı")]
        Closed = 2
    }
}
