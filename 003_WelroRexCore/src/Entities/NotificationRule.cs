/*
 * Maps a notification rule onto Bravatix_NotificationRules. A rule has a notification type, an
 * optional threshold and day count, a target user or role, and a check interval. Notification rows
 * can name the rule that produced them through NotificationRuleId.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_NotificationRules")]
    public class NotificationRule
    {
        [Key]
        public int ID { get; set; }

        [DisplayName("Kural Adı")]
        public string RuleName { get; set; }

        [DisplayName("Bildirim Türü")]
        public NotificationType NotificationType { get; set; }

        [DisplayName("Eşik Değer")]
        public decimal? ThresholdValue { get; set; }

        [DisplayName("Gün Sayısı")]
        public int? DaysBefore { get; set; }

        /// <summary>
        /// Defaults to true, so a new rule is active until it is switched off.
        /// </summary>
        [DisplayName("Aktif")]
        public bool IsActive { get; set; } = true;

        [DisplayName("Açıklama")]
        public string Description { get; set; }

        [DisplayName("Hedef Kullanıcı")]
        public string TargetUserLogin { get; set; }

        [DisplayName("Hedef Rol")]
        public string TargetRoleName { get; set; }

        /// <summary>
        /// Defaults to 30 minutes when not set.
        /// </summary>
        [DisplayName("Kontrol Aralığı (dk)")]
        public int CheckIntervalMinutes { get; set; } = 30;

        /// <summary>
        /// Unlike Notification.CreatedDate, this has no default and stays null until it is set.
        /// </summary>
        public DateTime? CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
        public bool IsDeleted { get; set; }
        public int? CompanyId { get; set; }
    }
}
