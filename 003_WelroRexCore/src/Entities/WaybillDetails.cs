/*
 * One line of a waybill, joined through WaybillId, with item type, product or service, quantity,
 * unit, price, VAT rate and optional variant and source order line.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_WaybillDetails")]
    public class WaybillDetail
    {
        public int ID { get; set; }

        [DisplayName("İrsaliye ID")]
        public int WaybillId { get; set; }

        [DisplayName("Satır No")]
        public int LineNr { get; set; }

        [DisplayName("Kalem Türü")]
        public int ItemType { get; set; }

        /// <summary>
        /// ProductId and ServiceId are both nullable; ItemType sits beside them, and the class
        /// itself does not enforce which ID is filled.
        /// </summary>
        [DisplayName("Ürün")]
        public int? ProductId { get; set; }

        [DisplayName("Hizmet")]
        public int? ServiceId { get; set; }

        [DisplayName("Miktar")]
        public decimal Quantity { get; set; }

        [DisplayName("Birim")]
        public int? Unit { get; set; }

        [DisplayName("Birim Fiyat")]
        public decimal UnitPrice { get; set; }

        [DisplayName("KDV Oranı")]
        public decimal VatRate { get; set; }

        [DisplayName("Açıklama")]
        public string Description { get; set; }

        [DisplayName("Varyant")]
        public int? VariantId { get; set; }

        [DisplayName("Kaynak Sipariş Satır ID")]
        public int? SourceOrderDetailId { get; set; }

        /// <summary>
        /// Tax rule ID, invoice text and reverse-charge flag are stored on the line itself, so the
        /// line holds its own copy apart from the TaxRule row.
        /// </summary>
        public int? TaxRuleId { get; set; }
        public string InvoiceTaxText { get; set; }
        public bool IsReverseCharge { get; set; }
    }
}
