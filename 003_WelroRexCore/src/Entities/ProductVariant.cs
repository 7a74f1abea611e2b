/*
 * Maps one variant of a product in Bravatix_ProductVariants, identified by the attribute values it
 * carries, with its own code, barcode and optional price.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_ProductVariants")]
    public class ProductVariant
    {
        public int ID { get; set; }

        [DisplayName("Ana Ürün")]
        public int ProductId { get; set; }

        // Hangi attribute kombinasyonu: JSON format {attributeId: valueId}
        // Ör: {1:1, 2:3} = "Size: S" + "Color: Red"
        public string ValueCombination { get; set; }

        [DisplayName("Ürün Kodu")]
        public string Code { get; set; }

        [DisplayName("Barkod")]
        public string Barcode { get; set; }

        /// <summary>
        /// Nullable, so a variant can leave its price unset; this class does no fallback to the
        /// product price.
        /// </summary>
        [DisplayName("Fiyat")]
        public decimal? Price { get; set; }

        public bool IsActive { get; set; }
        public DateTime CreatedDate { get; set; }

        // Navigation
        public virtual Product Product { get; set; }
    }
}
