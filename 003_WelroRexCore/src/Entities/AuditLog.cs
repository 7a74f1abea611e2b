using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Old and new values are unbounded JSON text, but ChangedColumns is capped at 500 characters,
    /// so a very wide update's column list may not fit.
    /// </summary>
    [Table("Bravatix_AuditLogs")]
    public class AuditLog
    {
        /// <summary>
        /// The database assigns this long identity on insert.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }

        /// <summary>İşlemi yapan kullanıcı login adı.</summary>
        [MaxLength(100)]
        public string UserLogin { get; set; }

        /// <summary>INSERT, UPDATE, DELETE.</summary>
        [MaxLength(10)]
        public string Action { get; set; }

        /// <summary>Değişen tablo adı (ESprReceipt, CmnCustomer vb.).</summary>
        [MaxLength(128)]
        public string TableName { get; set; }

        /// <summary>Kayıt ID (tabloya göre farklı PK olabilir).</summary>
        public int? RecordId { get; set; }

        /// <summary>Eski değerler (JSON formatında, UPDATE/DELETE için).</summary>
        public string OldValues { get; set; }

        /// <summary>Yeni değerler (JSON formatında, INSERT/UPDATE için).</summary>
        public string NewValues { get; set; }

        /// <summary>Değişen kolonlar (JSON array).</summary>
        [MaxLength(500)]
        public string ChangedColumns { get; set; }

        /// <summary>
        /// Timestamp has no default and stays DateTime.MinValue unless the writer sets it.
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <summary>Şirket ID (tenant segmentation).</summary>
        public int? CompanyId { get; set; }
    }
}
