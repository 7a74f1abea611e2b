/*
 * Defines feedback kinds, a status sequence and the stored feedback item. The item carries a
 * title, description, optional screenshot bytes, client environment details, a link to an external
 * issue, timestamps and an error message.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// İstek/Hata/Öneri entity
    /// </summary>
    public enum FeedbackType
    {
        [Description("İstek")]
        Request = 1,

        [Description("Hata")]
        Bug = 2,

        [Description("Öneri")]
        Suggestion = 3,

        [Description("Soru")]
        Question = 4,

        [Description("Lisans Talebi")]
        License = 5
    }

    /// <summary>
    /// Draft is 0, so a Feedback created without setting Status starts as Draft.
    /// </summary>
    public enum FeedbackStatus
    {
        [Description("Taslak")]
        Draft = 0,

        [Description("Gönderildi")]
        Sent = 1,

        [Description("İnceleniyor")]
        Reviewing = 2,

        [Description("Açık")]
        Open = 3,

        [Description("Devam Ediyor")]
        InProgress = 4,

        [Description("Cevaplandı")]
        Resolved = 5,

        [Description("Kapatıldı")]
        Closed = 6,

        [Description("Gönderilemedi")]
        Failed = 7
    }

    [Table("Bravatix_Feedbacks")]
    public class Feedback
    {
        [Key]
        public int ID { get; set; }

        [DisplayName("Tür")]
        public FeedbackType FeedbackType { get; set; }

        [DisplayName("Başlık")]
        [Required]
        [MaxLength(200)]
        public string Title { get; set; }

        [DisplayName("Açıklama")]
        public string Description { get; set; }

        /// <summary>
        /// Raw image bytes; null when no screenshot is attached.
        /// </summary>
        [DisplayName("Ekran Görüntüsü")]
        public byte[] Screenshot { get; set; }

        [DisplayName("Durum")]
        public FeedbackStatus Status { get; set; }

        [MaxLength(50)]
        public string AppVersion { get; set; }

        [MaxLength(50)]
        public string MachineId { get; set; }

        [MaxLength(100)]
        public string UserLogin { get; set; }

        [MaxLength(200)]
        public string CompanyName { get; set; }

        [MaxLength(500)]
        public string LicenseInfo { get; set; }

        /// <summary>
        /// The issue key and URL fields carry no Required attribute, so they may stay null.
        /// </summary>
        [MaxLength(50)]
        public string JiraIssueKey { get; set; }

        [MaxLength(500)]
        public string JiraIssueUrl { get; set; }

        /// <summary>
        /// Set to local time when the object is built; EF overwrites it with the stored value on
        /// load.
        /// </summary>
        public DateTime CreatedDate { get; set; } = DateTime.Now;

        public DateTime? SentDate { get; set; }

        /// <summary>
        /// Capped at 1000 characters; longer text breaks the MaxLength rule on save.
        /// </summary>
        [MaxLength(1000)]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// A plain flag; nothing in this class filters rows on it.
        /// </summary>
        public bool IsDeleted { get; set; }
    }
}
