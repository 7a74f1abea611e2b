/*
 * Maps an entry in Bravatix_RetailPrices holding a product name as text, an optional unit and
 * price, a display font size, an active flag and a creation time.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_RetailPrices")]
    public class RetailPrice
    {
        [Key]
        public int ID { get; set; }

        /// <summary>
        /// The product is stored by name, up to 200 characters, not by a product id.
        /// </summary>
        [DisplayName("Ürün Adı")]
        [Required]
        [MaxLength(200)]
        public string ProductName { get; set; }

        [DisplayName("Birim")]
        public int? UnitID { get; set; }

        [ForeignKey("UnitID")]
        public Unit Unit { get; set; }

        [DisplayName("Fiyat")]
        [Column(TypeName = "decimal")]
        public decimal? Price { get; set; }

        [DisplayName("Yazı Boyutu")]
        public int FontSize { get; set; } = 72;

        [DisplayName("Aktif")]
        public bool IsActive { get; set; } = true;

        [DisplayName("Oluşturma Tarihi")]
        public DateTime CreatedDate { get; set; } = DateTime.Now;
    }
}
