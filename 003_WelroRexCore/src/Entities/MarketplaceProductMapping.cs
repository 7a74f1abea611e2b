/*
 * Maps the link between an internal product, and optionally one of its variants, and its listing
 * in one marketplace store onto Bravatix_MarketplaceProductMappings. ProductId is required while
 * VariantId may be null. The external ID, barcode, title and category hold the listing as the
 * store knows it, and Status, LastErrorMessage and LastSyncDate record the outcome of the last
 * sync.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_MarketplaceProductMappings")]
    public class MarketplaceProductMapping
    {
        [Key]
        public int ID { get; set; }

        [DisplayName("Mağaza")]
        public int MarketplaceStoreId { get; set; }

        [DisplayName("Ürün")]
        public int ProductId { get; set; }

        [DisplayName("Varyant")]
        public int? VariantId { get; set; }

        [DisplayName("Pazaryeri Ürün ID")]
        [StringLength(200)]
        public string ExternalProductId { get; set; }

        [DisplayName("Pazaryeri Barkod")]
        [StringLength(100)]
        public string ExternalBarcode { get; set; }

        [DisplayName("Pazaryeri Başlık")]
        [StringLength(500)]
        public string ExternalTitle { get; set; }

        [DisplayName("Pazaryeri Kategori")]
        [StringLength(200)]
        public string ExternalCategoryId { get; set; }

        /// <summary>
        /// Nullable and captioned as a percent; no range is declared, so any decimal passes
        /// validation.
        /// </summary>
        [DisplayName("Komisyon %")]
        public decimal? CommissionRate { get; set; }

        [DisplayName("Durum")]
        public MarketplaceProductStatus Status { get; set; }

        /// <summary>
        /// A message longer than the declared 1000-character limit fails this attribute's check.
        /// </summary>
        [StringLength(1000)]
        public string LastErrorMessage { get; set; }

        public DateTime? LastSyncDate { get; set; }

        // Standard
        public int? CompanyId { get; set; }
        public DateTime? CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
    }
}
