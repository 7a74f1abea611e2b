/*
 * Holds the header of one invoice in Bravatix_Invoices: numbering, date, type, and the firm,
 * company, warehouse and representative it belongs to. It also holds currency data, payment terms,
 * payment progress, an optional source waybill and audit stamps. Lines, discounts, expenses and
 * payment allocations are kept in separate tables that point back to this row by InvoiceId.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_Invoices")]
    public class Invoice
    {
        public int ID { get; set; }

        [DisplayName("Fatura No")]
        public string InvoiceNumber { get; set; }

        [DisplayName("Belge No")]
        public string DocumentNumber { get; set; }

        [DisplayName("Fatura Tarihi")]
        public DateTime InvoiceDate { get; set; }

        [DisplayName("Fatura Türü")]
        public InvoiceType InvoiceType { get; set; }

        [DisplayName("Firma")]
        public int? FirmId { get; set; }

        [DisplayName("Şirket")]
        public int? CompanyId { get; set; }

        [DisplayName("Depo")]
        public int? WarehouseId { get; set; }

        /// <summary>
        /// The currency is an integer key here, unlike the text currency code on Firm.
        /// </summary>
        [DisplayName("Para Birimi")]
        public int? Currency { get; set; }

        [DisplayName("Döviz Kuru")]
        public decimal? ExchangeRate { get; set; }

        [DisplayName("Baz Para Birimi Tutarı")]
        public decimal? BaseCurrencyAmount { get; set; }

        [DisplayName("Açıklama")]
        public string Description { get; set; }

        [DisplayName("Temsilci")]
        public int? RepresentativeId { get; set; }

        [DisplayName("Durum")]
        public bool Status { get; set; }

        [DisplayName("KDV Dahil")]
        public bool IsPriceIncludingVat { get; set; }

        [DisplayName("Ödeme Türü")]
        public int? PaymentMethodId { get; set; }

        [DisplayName("Vade (Gün)")]
        public int? PaymentDueDays { get; set; }

        /// <summary>
        /// PaymentStatus and PaidAmount are stored side by side, and nothing in this class keeps
        /// them in step.
        /// </summary>
        [DisplayName("Ödeme Durumu")]
        public PaymentStatus PaymentStatus { get; set; }

        [DisplayName("Ödenen Tutar")]
        public decimal PaidAmount { get; set; }

        /// <summary>
        /// Null when no waybill is linked.
        /// </summary>
        [DisplayName("Kaynak İrsaliye ID")]
        public int? SourceWaybillId { get; set; }

        [DisplayName("Oluşturma Tarihi")]
        public DateTime CreateDate { get; set; }

        [DisplayName("Oluşturan")]
        public string CreatedBy { get; set; }

        [DisplayName("Güncelleme Tarihi")]
        public DateTime? UpdateDate { get; set; }

        [DisplayName("Güncelleyen")]
        public string UpdatedBy { get; set; }
    }
}
