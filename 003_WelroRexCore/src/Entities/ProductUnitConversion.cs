/*
 * Maps a per-product conversion in Bravatix_ProductUnitConversions from one unit to another by a
 * rate, with an active flag and optional description; FromUnit and ToUnit navigate to the two Unit
 * rows through separate foreign keys.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_ProductUnitConversions")]
    public class ProductUnitConversion
    {
        [Key]
        public int ID { get; set; }

        [DisplayName("Ürün")]
        [Required]
        public int ProductId { get; set; }

        [DisplayName("Kaynak Birim")]
        [Required]
        public int FromUnitId { get; set; }

        [DisplayName("Hedef Birim")]
        [Required]
        public int ToUnitId { get; set; }

        /// <summary>
        /// Only the rate is stored; how it is applied between FromUnitId and ToUnitId is left to
        /// the code that reads it.
        /// </summary>
        [DisplayName("Çevirme Oranı")]
        [Required]
        public decimal ConversionRate { get; set; }

        [DisplayName("Aktif")]
        public bool IsActive { get; set; } = true;

        [DisplayName("Açıklama")]
        [MaxLength(200)]
        public string Description { get; set; }

        [DisplayName("Oluşturma Tarihi")]
        public DateTime CreatedDate { get; set; } = DateTime.Now;

        // Navigation properties
        [ForeignKey("ProductId")]
        public virtual Product Product { get; set; }

        [ForeignKey("FromUnitId")]
        public virtual Unit FromUnit { get; set; }

        [ForeignKey("ToUnitId")]
        public virtual Unit ToUnit { get; set; }
    }
}
