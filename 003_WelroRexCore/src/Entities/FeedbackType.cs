using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Geri bildirim tipi
    /// </summary>
    public enum FeedbackType
    {
        /// <summary>Hata Bildirimi</summary>
        [Description("Hata Bildirimi")]
        Bug = 0,
        /// <summary>Öneri</summary>
        [Description("Öneri")]
        Suggestion = 1,
        /// <summary>Lisans Talebi</summary>
        [Description("Lisans Talebi")]
        LicenseRequest = 2
    }
}
