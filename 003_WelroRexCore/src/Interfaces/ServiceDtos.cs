using System;
using WelroRex.Core.Entities;

namespace WelroRex.Core.Interfaces
{
    /// <summary>
    /// Açık (ödenmemiş / kısmi ödenmiş) fatura satırı — tahsilat/ödeme eşleştirme ekranı için
    /// </summary>
    public class OpenInvoiceDto
    {
        public int InvoiceId { get; set; }
        public string InvoiceNumber { get; set; }
        public DateTime InvoiceDate { get; set; }
        public DateTime DueDate { get; set; }
        public InvoiceType InvoiceType { get; set; }
        public decimal GrandTotal { get; set; }
        public decimal PaidAmount { get; set; }
        /// <summary>
        /// In vw_InvoiceList the same figure is GrandTotal minus PaidAmount. Here it is a separate
        /// field that the filler must keep consistent with the other two.
        /// </summary>
        public decimal RemainingAmount { get; set; }
        public decimal AllocateAmount { get; set; }
    }

    /// <summary>
    /// Para birimi bilgisi (FixedDefinition Type = 3)
    /// </summary>
    public class CurrencyInfo
    {
        /// <summary>
        /// Matches the Currency column of invoices, which vw_InvoiceList joins to FixedDefinitions
        /// with Type = 3.
        /// </summary>
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public bool IsDefault { get; set; }
    }
}
