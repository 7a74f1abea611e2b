/*
 * Binds a barcode string to a product and unit pair, so one product can carry different barcodes
 * per unit.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace WelroRex.Core.Entities
{
    public class ProductBarcode
    {
        [Key]
        public int ID { get; set; }

        [DisplayName("Ürün")]
        public int ProductId { get; set; }

        [DisplayName("Birim")]
        public int UnitId { get; set; }

        /// <summary>
        /// Required and limited to 100 characters.
        /// </summary>
        [DisplayName("Barkod")]
        [Required]
        [MaxLength(100)]
        public string Barcode { get; set; }

        [DisplayName("Aktif")]
        public bool IsActive { get; set; } = true;

        /// <summary>
        /// Defaults to the local time when the object is constructed, not when it is saved.
        /// </summary>
        [DisplayName("Oluşturma Tarihi")]
        public DateTime CreatedDate { get; set; } = DateTime.Now;
    }
}
