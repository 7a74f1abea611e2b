/*
 * Maps one price in Bravatix_ProductPriceListDetails: the price of a product, optionally narrowed
 * to one variant by VariantId, within the list given by PriceListId.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_ProductPriceListDetails")]
    public class ProductPriceListDetail
    {
        [Key]
        public int ID { get; set; }

        [DisplayName("Fiyat Listesi")]
        public int PriceListId { get; set; }

        [DisplayName("Ürün")]
        public int ProductId { get; set; }

        [DisplayName("Fiyat")]
        [Column(TypeName = "decimal")]
        public decimal Price { get; set; }

        [DisplayName("Varyant")]
        public int? VariantId { get; set; }
    }
}
