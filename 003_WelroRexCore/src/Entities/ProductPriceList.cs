/*
 * Maps the header of a dated price list in Bravatix_ProductPriceLists: its price type, the period
 * it covers, an optional firm and audit fields. Its per-product prices are ProductPriceListDetail
 * rows that point to it by PriceListId.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_ProductPriceLists")]
    public class ProductPriceList
    {
        [Key]
        public int ID { get; set; }

        /// <summary>
        /// Required and at most 20 characters; the trailing comment names the expected values.
        /// </summary>
        [DisplayName("Fiyat Türü")]
        [Required]
        [MaxLength(20)]
        public string PriceType { get; set; } // "Alış", "Satış"

        [DisplayName("Başlangıç Tarihi")]
        public DateTime StartDate { get; set; }

        [DisplayName("Bitiş Tarihi")]
        public DateTime EndDate { get; set; }

        [DisplayName("Firma")]
        public int? FirmId { get; set; }

        [DisplayName("Oluşturma Tarihi")]
        public DateTime CreateDate { get; set; }

        [DisplayName("Güncelleme Tarihi")]
        public DateTime? UpdateDate { get; set; }

        [DisplayName("Kayıt Eden")]
        [MaxLength(100)]
        public string CreatedBy { get; set; }
    }
}
