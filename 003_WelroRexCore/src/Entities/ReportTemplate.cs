/*
 * Maps a stored report layout in Bravatix_ReportTemplates with a name, type, binary layout,
 * default and active flags, optionally scoped to a company.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_ReportTemplates")]
    public class ReportTemplate
    {
        [Key]
        public int ID { get; set; }

        [DisplayName("Şablon Adı")]
        [Required]
        [MaxLength(200)]
        public string Name { get; set; }

        [DisplayName("Açıklama")]
        [MaxLength(500)]
        public string Description { get; set; }

        /// <summary>
        /// Defaults to RetailLabel; the trailing comment gives Label as the other value, and the
        /// column allows up to 50 characters.
        /// </summary>
        [DisplayName("Tür")]
        [MaxLength(50)]
        public string Type { get; set; } = "RetailLabel"; // Label veya RetailLabel

        [DisplayName("Rapor Şablonu")]
        public byte[] ReportLayout { get; set; }

        [DisplayName("Varsayılan")]
        public bool IsDefault { get; set; }

        [DisplayName("Aktif")]
        public bool IsActive { get; set; } = true;

        /// <summary>
        /// Local time at construction; ModifiedDate stays null until set.
        /// </summary>
        [DisplayName("Oluşturma Tarihi")]
        public DateTime CreatedDate { get; set; } = DateTime.Now;

        [DisplayName("Düzenleme Tarihi")]
        public DateTime? ModifiedDate { get; set; }

        public int? CompanyId { get; set; }
    }
}
