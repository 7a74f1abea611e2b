/*
 * Maps one line of a marketplace order onto Bravatix_MarketplaceOrderLines, pointing at its
 * MarketplaceOrder by MarketplaceOrderId and numbered within it by LineNr.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_MarketplaceOrderLines")]
    public class MarketplaceOrderLine
    {
        [Key]
        public int ID { get; set; }

        [DisplayName("Pazaryeri Sipariş")]
        public int MarketplaceOrderId { get; set; }

        [DisplayName("Satır No")]
        public int LineNr { get; set; }

        /// <summary>
        /// Uses the same 200- and 100-character caps as the ID and barcode columns of
        /// MarketplaceProductMapping, so a value that fits one table fits the other.
        /// </summary>
        [StringLength(200)]
        public string ExternalProductId { get; set; }

        [StringLength(100)]
        public string ExternalBarcode { get; set; }

        [DisplayName("Ürün Adı")]
        [StringLength(500)]
        public string ProductName { get; set; }

        [DisplayName("Miktar")]
        public decimal Quantity { get; set; }

        [DisplayName("Birim Fiyat")]
        public decimal UnitPrice { get; set; }

        [DisplayName("İndirim")]
        public decimal DiscountAmount { get; set; }

        [DisplayName("KDV Oranı")]
        public decimal VatRate { get; set; }

        [DisplayName("Toplam")]
        public decimal LineTotal { get; set; }

        /// <summary>
        /// ProductId and VariantId are nullable, so a line can be stored before it is matched to an
        /// internal product.
        /// </summary>
        [DisplayName("Ürün")]
        public int? ProductId { get; set; }

        [DisplayName("Varyant")]
        public int? VariantId { get; set; }
    }
}
