/*
 * Maps one price list onto Bravatix_PriceLists. A list has a code and name, a list type, a
 * validity window from StartDate to EndDate, a tax-included flag and a priority.
 * PriceListAssignment rows attach a list to a firm or firm group through PriceListId.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Fiyat Listesi tablosu - Satış, Alış, Promosyon fiyat listeleri
    /// </summary>
    [Table("Bravatix_PriceLists")]
    public class PriceList
    {
        [Key] public int ID { get; set; }

        [DisplayName("Kod")]
        [Required, MaxLength(30)]
        public string Code { get; set; }

        [DisplayName("Ad")]
        [Required, MaxLength(200)]
        public string Name { get; set; }

        [DisplayName("Tür")]
        public int ListType { get; set; }

        /// <summary>
        /// Both dates are non-nullable, so every list has an end date; nothing here checks that
        /// StartDate comes before EndDate.
        /// </summary>
        [DisplayName("Başlangıç Tarihi")]
        public DateTime StartDate { get; set; }

        [DisplayName("Bitiş Tarihi")]
        public DateTime EndDate { get; set; }

        [DisplayName("KDV Dahil")]
        public bool IsTaxIncluded { get; set; }

        /// <summary>
        /// A plain int with no declared range.
        /// </summary>
        [DisplayName("Öncelik")]
        public int Priority { get; set; }

        [DisplayName("Açıklama")]
        [MaxLength(500)]
        public string Description { get; set; }

        [DisplayName("Aktif")]
        public bool IsActive { get; set; } = true;

        /// <summary>
        /// Set from the local clock when the object is built.
        /// </summary>
        [DisplayName("Oluşturma Tarihi")]
        public DateTime CreatedDate { get; set; } = DateTime.Now;

        [DisplayName("Kayıt Eden")]
        [MaxLength(100)]
        public string CreatedBy { get; set; }

        [DisplayName("Güncelleme Tarihi")]
        public DateTime? UpdatedDate { get; set; }

        [DisplayName("Güncelleyen")]
        [MaxLength(100)]
        public string UpdatedBy { get; set; }

        /// <summary>
        /// Şirket ID (Company ID)
        /// </summary>
        public int CompanyId { get; set; }
    }
}
