/*
 * Describes a stock item: code and name, an optional price and free-text unit, stock thresholds
 * and average cost, the account codes for sales, purchases and inventory, and a tracking mode.
 * Unlike several sibling entities it has no Table attribute.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    public class Product
    {
        public int ID { get; set; }

        [DisplayName("Ürün Kodu")]
        public string Code { get; set; }

        [DisplayName("Ürün Adı")]
        public string Name { get; set; }


        [DisplayName("Fiyat")]
        public decimal? Price { get; set; }
        public string Unit { get; set; } // Adet, Kilo, Paket vb.
        public bool Status { get; set; }

        /// <summary>
        /// The thresholds and AverageCost are nullable, so an unset value is null rather than zero.
        /// </summary>
        public decimal? MinimumStock { get; set; }
        public decimal? MaximumStock { get; set; }
        public decimal? ReorderPoint { get; set; }
        public decimal? AverageCost { get; set; }

        [DisplayName("Satış Hesap Kodu")]
        public string SalesAccountCode { get; set; }

        [DisplayName("Alış Hesap Kodu")]
        public string PurchaseAccountCode { get; set; }

        [DisplayName("Stok Hesap Kodu")]
        public string InventoryAccountCode { get; set; }

        public ProductTrackingType TrackingType { get; set; }
        /// <summary>
        /// ProductVariant and ProductVariantGroup rows refer back to a product through their
        /// ProductId.
        /// </summary>
        public bool HasVariants { get; set; }
        public int? TaxClassId { get; set; } // Vergi sınıfı FK (TaxClass)
        public int? CompanyId { get; set; }
    }
}
