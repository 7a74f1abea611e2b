/*
 * Maps one sync run for a marketplace store onto Bravatix_MarketplaceSyncLogs, recording its
 * direction, entity type, status, start and end times, record counts and error text.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_MarketplaceSyncLogs")]
    public class MarketplaceSyncLog
    {
        [Key]
        public int ID { get; set; }

        [DisplayName("Mağaza")]
        public int MarketplaceStoreId { get; set; }

        [DisplayName("Yön")]
        public MarketplaceSyncDirection Direction { get; set; }

        [DisplayName("Tür")]
        public MarketplaceSyncEntityType EntityType { get; set; }

        [DisplayName("Durum")]
        public MarketplaceSyncStatus Status { get; set; }

        [DisplayName("Başlangıç")]
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Nullable, so a run can be logged when it starts and given an end time later.
        /// </summary>
        [DisplayName("Bitiş")]
        public DateTime? EndDate { get; set; }

        [DisplayName("Toplam Kayıt")]
        public int TotalCount { get; set; }

        [DisplayName("Başarılı")]
        public int SuccessCount { get; set; }

        [DisplayName("Hatalı")]
        public int ErrorCount { get; set; }

        /// <summary>
        /// An ntext column, so error details of any length can be stored.
        /// </summary>
        [Column(TypeName = "ntext")]
        public string ErrorDetails { get; set; }

        // Standard
        public int? CompanyId { get; set; }
        /// <summary>
        /// Only the creator is recorded here; this class has no modified-by or modified-date
        /// columns.
        /// </summary>
        public string CreatedBy { get; set; }
    }
}
