/*
 * Maps one row of the Bravatix_PriceListLines table: a unit price and discount percentage for a
 * product or a service, inside the price list named by PriceListId.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_PriceListLines")]
    public class PriceListLine
    {
        [Key]
        public int ID { get; set; }

        [DisplayName("Fiyat Listesi")]
        public int PriceListId { get; set; }

        /// <summary>
        /// Per its trailing comment, 0 marks a product and 1 a service; both item ids below are
        /// nullable, so the unused one can stay empty.
        /// </summary>
        [DisplayName("Kalem Türü")]
        public int ItemType { get; set; } // 0=Ürün, 1=Hizmet

        [DisplayName("Ürün")]
        public int? ProductId { get; set; }

        [DisplayName("Hizmet")]
        public int? ServiceId { get; set; }

        [DisplayName("Birim Fiyat")]
        [Column(TypeName = "decimal")]
        public decimal UnitPrice { get; set; }

        [DisplayName("İskonto %")]
        [Column(TypeName = "decimal")]
        public decimal DiscountRate { get; set; }
    }
}
