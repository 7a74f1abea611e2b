/*
 * One item line of a manual offer, linked by OfferID, in Bravatix_ManualOfferDetails. The product
 * name, unit and group are free text, and the price is optional.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_ManualOfferDetails")]
    public class ManualOfferDetail
    {
        /// <summary>
        /// The key is declared nullable, so a line that has not been saved can carry no ID.
        /// </summary>
        [Key]
        public int? ID { get; set; }
        public int OfferID { get; set; }
        [DisplayName("Ürün Adı")]
        public string ProductName { get; set; }
        [DisplayName("Fiyatı")]
        public decimal? Price { get; set; }
        [DisplayName("Birim")]
        public string Unit { get; set; }
        [DisplayName("Ürün Grubu")]
        public string ProductGroup { get; set; }
    }
}
