using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Geri bildirim gönderim durumu
    /// </summary>
    public enum FeedbackStatus
    {
        /// <summary>Taslak - henüz gönderilmedi</summary>
        [Description("Taslak")]
        Draft = 0,
        /// <summary>Gönderildi</summary>
        [Description("Gönderildi")]
        Sent = 1,
        /// <summary>Gönderilemedi</summary>
        [Description("Gönderilemedi")]
        Failed = 2
    }
}
