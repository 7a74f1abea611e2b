/*
 * Assigns a product, or one of its variants, to a warehouse location with an optional default
 * quantity and a primary-location flag. It navigates to Product and WarehouseLocation but not to
 * the variant.
 */
using System;
using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    public class ProductWarehouseLocation
    {
        public int ID { get; set; }

        [DisplayName("Ürün")]
        public int ProductId { get; set; } // FK → Product.ID

        [DisplayName("Varyant")]
        public int? VariantId { get; set; } // FK → ProductVariant.ID (boş = base product için)

        [DisplayName("Lokasyon")]
        public int WarehouseLocationId { get; set; } // FK → WarehouseLocation.ID

        [DisplayName("Varsayılan Miktar")]
        public decimal? DefaultQuantity { get; set; }

        [DisplayName("Ana Lokasyon")]
        public bool IsPrimaryLocation { get; set; } // Bu ürün-varyant için öncelikli depo

        public DateTime? CreatedDate { get; set; }
        public string CreatedBy { get; set; }

        // Navigation
        public virtual Product Product { get; set; }
        public virtual WarehouseLocation WarehouseLocation { get; set; }

        /// <summary>
        /// Stamps CreatedDate with local time at object creation, so rows built in code get a value
        /// although the property stays nullable.
        /// </summary>
        public ProductWarehouseLocation()
        {
            CreatedDate = DateTime.Now;
        }
    }
}
