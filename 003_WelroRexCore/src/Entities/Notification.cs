/*
 * Maps one notification for a user login onto Bravatix_Notifications, optionally tied to the
 * NotificationRule that raised it and to a record named by table and ID.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_Notifications")]
    public class Notification
    {
        [Key]
        public int ID { get; set; }

        public int? NotificationRuleId { get; set; }

        [DisplayName("Bildirim Türü")]
        public NotificationType NotificationType { get; set; }

        [DisplayName("Başlık")]
        public string Title { get; set; }

        [DisplayName("Mesaj")]
        public string Message { get; set; }

        [DisplayName("Önem")]
        public NotificationSeverity Severity { get; set; }

        [DisplayName("Okundu")]
        public bool IsRead { get; set; }

        [DisplayName("Kullanıcı")]
        public string UserLogin { get; set; }

        /// <summary>
        /// RelatedTable and RelatedRecordId form a loose reference by table name and ID; nothing in
        /// this class ties them to an actual row.
        /// </summary>
        [DisplayName("İlgili Tablo")]
        public string RelatedTable { get; set; }

        [DisplayName("İlgili Kayıt ID")]
        public int? RelatedRecordId { get; set; }

        public bool IsDeleted { get; set; }
        public int? CompanyId { get; set; }

        /// <summary>
        /// Set from the local clock when the object is built; a row read back from the database
        /// takes the stored value instead.
        /// </summary>
        public DateTime CreatedDate { get; set; } = DateTime.Now;
    }
}
