/*
 * Defines one invoice line in Bravatix_InvoiceDetails. The same file holds extension methods that
 * classify an InvoiceType. IsSales and IsPurchase test ranges of the enum's numeric value, while
 * the return and stock-direction checks compare against named members.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_InvoiceDetails")]
    public class InvoiceDetail
    {
        public int ID { get; set; }

        [DisplayName("Fatura ID")]
        public int InvoiceId { get; set; }

        [DisplayName("Satır No")]
        public int LineNr { get; set; }

        [DisplayName("Kalem Türü")]
        public int ItemType { get; set; }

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

        /// <summary>
        /// Nullable link to the waybill line this invoice line came from.
        /// </summary>
        [DisplayName("Kaynak İrsaliye Satır ID")]
        public int? SourceWaybillDetailId { get; set; }

        public int? TaxRuleId { get; set; }
        public string InvoiceTaxText { get; set; }
        public bool IsReverseCharge { get; set; }
    }

    public static class InvoiceTypeExtensions
    {
        /// <summary>
        /// Inclusive range on the numeric value: 1 and 10 count as sales, while 0 and 11 do not.
        /// </summary>
        public static bool IsSales(this InvoiceType type)
            => (int)type >= 1 && (int)type <= 10;

        /// <summary>
        /// Inclusive range from 11 to 20, so a value such as 21 is neither sales nor purchase.
        /// </summary>
        public static bool IsPurchase(this InvoiceType type)
            => (int)type >= 11 && (int)type <= 20;

        public static bool IsReturn(this InvoiceType type)
            => type == InvoiceType.SatisIade || type == InvoiceType.AlisIade;

        /// <summary>
        /// Only the two listed types move stock out; any other type, even one in the sales range,
        /// returns false here and also from IsStockIn unless it is listed there.
        /// </summary>
        public static bool IsStockOut(this InvoiceType type)
            => type == InvoiceType.Satis || type == InvoiceType.AlisIade;

        public static bool IsStockIn(this InvoiceType type)
            => type == InvoiceType.Alis || type == InvoiceType.SatisIade;
    }
}
