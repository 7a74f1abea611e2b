/*
 * Maps a link in Bravatix_ProductUnits between a product and a unit it can be handled in, with
 * navigations resolved through the ProductId and UnitId foreign keys.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_ProductUnits")]
    public class ProductUnit
    {
        [Key]
        public int ID { get; set; }

        [DisplayName("Ürün")]
        [Required]
        public int ProductId { get; set; }

        [DisplayName("Birim")]
        [Required]
        public int UnitId { get; set; }

        [DisplayName("Aktif")]
        public bool IsActive { get; set; } = true;

        /// <summary>
        /// Defaults to false, so a new link only becomes the base unit when set explicitly.
        /// </summary>
        [DisplayName("Ana Birim")]
        public bool IsBaseUnit { get; set; } = false;

        /// <summary>
        /// Default is the local time when the object is constructed, not when it is saved.
        /// </summary>
        [DisplayName("Oluşturma Tarihi")]
        public DateTime CreatedDate { get; set; } = DateTime.Now;

        // Navigation properties
        [ForeignKey("ProductId")]
        public virtual Product Product { get; set; }

        [ForeignKey("UnitId")]
        public virtual Unit Unit { get; set; }
    }
}
