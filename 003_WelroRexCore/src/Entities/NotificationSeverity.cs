using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Bildirim önem derecesi
    /// </summary>
    public enum NotificationSeverity
    {
        /// <summary>
        /// Bilgi
        /// </summary>
        [Description("Bilgi")]
        Info = 0,

        /// <summary>
        /// Uyarı
        /// </summary>
        [Description("Uyarı")]
        Warning = 1,

        /// <summary>
        /// Kritik
        /// </summary>
        [Description("Kritik")]
        Critical = 2
    }
}
