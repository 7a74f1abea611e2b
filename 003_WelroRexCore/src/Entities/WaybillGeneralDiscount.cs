/*
 * A discount on a whole waybill, tied only by WaybillId, with an optional type and rate, an amount
 * and a description.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_WaybillGeneralDiscounts")]
    public class WaybillGeneralDiscount
    {
        public int ID { get; set; }

        [DisplayName("İrsaliye ID")]
        public int WaybillId { get; set; }

        [DisplayName("İndirim Türü")]
        public int? DiscountType { get; set; }

        /// <summary>
        /// DiscountRate is nullable while DiscountAmount is not, so a discount can be stored as an
        /// amount alone.
        /// </summary>
        [DisplayName("İndirim Oranı")]
        public decimal? DiscountRate { get; set; }

        [DisplayName("İndirim Tutarı")]
        public decimal DiscountAmount { get; set; }

        [DisplayName("Açıklama")]
        public string Description { get; set; }
    }
}
