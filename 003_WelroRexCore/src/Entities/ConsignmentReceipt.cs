/*
 * Models consignment goods in four tables: a receipt header with its lines, and a delivery header
 * with its lines. A delivery header points at one receipt through ConsignmentReceiptId. Each
 * delivery line points both at its delivery and at the receipt line it draws from. All links are
 * plain int columns without navigation properties or ForeignKey attributes, so keeping them
 * consistent is up to the code that writes them.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_ConsignmentReceipts")]
    public class ConsignmentReceipt
    {
        public int ID { get; set; }

        [DisplayName("Fiş No")]
        public string SlipNo { get; set; }

        [DisplayName("Kabul Tarihi")]
        public DateTime ReceiptDate { get; set; }

        /// <summary>
        /// Nullable, unlike ReceiptDate, so a receipt may have no deadline.
        /// </summary>
        [DisplayName("Son Teslim Tarihi")]
        public DateTime? DueDate { get; set; }

        [DisplayName("Firma")]
        public int FirmId { get; set; }

        /// <summary>
        /// Optional link to the invoice the receipt came from; null when there is none.
        /// </summary>
        [DisplayName("Kaynak Fatura")]
        public int? InvoiceId { get; set; }

        [DisplayName("Durum")]
        public ConsignmentStatus Status { get; set; }

        [DisplayName("Notlar")]
        public string Notes { get; set; }

        public int? CompanyId { get; set; }

        [DisplayName("Oluşturma Tarihi")]
        public DateTime CreateDate { get; set; }

        [DisplayName("Oluşturan")]
        public string CreatedBy { get; set; }

        [DisplayName("Güncelleme Tarihi")]
        public DateTime? UpdateDate { get; set; }

        [DisplayName("Güncelleyen")]
        public string UpdatedBy { get; set; }
    }

    [Table("Bravatix_ConsignmentReceiptLines")]
    public class ConsignmentReceiptLine
    {
        public int ID { get; set; }

        [DisplayName("Kabul Fişi")]
        public int ConsignmentReceiptId { get; set; }

        [DisplayName("Ürün")]
        public int ProductId { get; set; }

        /// <summary>
        /// Quantity accepted on this line, in the unit given by the nullable UnitId; the decimal
        /// type allows fractional amounts.
        /// </summary>
        [DisplayName("Kabul Miktarı")]
        public decimal ReceivedQty { get; set; }

        [DisplayName("Birim")]
        public int? UnitId { get; set; }

        [DisplayName("Notlar")]
        public string Notes { get; set; }
    }

    [Table("Bravatix_ConsignmentDeliveries")]
    public class ConsignmentDelivery
    {
        public int ID { get; set; }

        [DisplayName("Fiş No")]
        public string SlipNo { get; set; }

        [DisplayName("Teslim Tarihi")]
        public DateTime DeliveryDate { get; set; }

        [DisplayName("Kabul Fişi")]
        public int ConsignmentReceiptId { get; set; }

        [DisplayName("Teslim Alan")]
        public string ReceivedBy { get; set; }

        [DisplayName("Notlar")]
        public string Notes { get; set; }

        public int? CompanyId { get; set; }

        [DisplayName("Oluşturma Tarihi")]
        public DateTime CreateDate { get; set; }

        [DisplayName("Oluşturan")]
        public string CreatedBy { get; set; }

        [DisplayName("Güncelleme Tarihi")]
        public DateTime? UpdateDate { get; set; }

        [DisplayName("Güncelleyen")]
        public string UpdatedBy { get; set; }
    }

    [Table("Bravatix_ConsignmentDeliveryLines")]
    public class ConsignmentDeliveryLine
    {
        public int ID { get; set; }

        [DisplayName("Teslim Fişi")]
        public int ConsignmentDeliveryId { get; set; }

        /// <summary>
        /// Nothing here makes this column unique, so several delivery lines may reference one
        /// receipt line. For example, two deliveries of 4 and 6 can point at a line received as 10.
        /// </summary>
        [DisplayName("Kabul Fişi Satırı")]
        public int ConsignmentReceiptLineId { get; set; }

        [DisplayName("Teslim Miktarı")]
        public decimal DeliveredQty { get; set; }
    }
}
