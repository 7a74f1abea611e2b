/*
 * Holds one invoice list row, combining header ids, joined display names for firm, warehouse and
 * currency, audit fields, money totals and payment and e-document state.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using WelroRex.Core.Entities;

namespace WelroRex.Data.ViewModels
{
    /// <summary>
    /// Fatura listesi için EF tarafından materialize edilen tip.
    /// </summary>
    public class InvoiceListViewModel
    {
        public int ID { get; set; }
        public string InvoiceNumber { get; set; }
        public string DocumentNumber { get; set; }
        public DateTime InvoiceDate { get; set; }
        public InvoiceType InvoiceType { get; set; }
        public int? FirmId { get; set; }
        public int? WarehouseId { get; set; }
        /// <summary>
        /// Maps the column named CurrencyId onto this property. The query must therefore return
        /// CurrencyId, and the value is an id, while the readable name comes in CurrencyName.
        /// </summary>
        [Column("CurrencyId")]
        public int? Currency { get; set; }
        public int? CompanyId { get; set; }
        public int? SourceWaybillId { get; set; }
        public string FirmName { get; set; }
        public string WarehouseName { get; set; }
        public string CurrencyName { get; set; }
        public string Description { get; set; }
        public bool Status { get; set; }
        public DateTime CreateDate { get; set; }
        public string CreatedBy { get; set; }
        /// <summary>
        /// Unlike the quote, order and waybill list types, the update fields here carry no
        /// NotMapped, so they are read from the result like the rest.
        /// </summary>
        public DateTime? UpdateDate { get; set; }
        public string UpdatedBy { get; set; }
        /// <summary>
        /// Totals are stored values. Nothing here enforces GrandTotal = SubTotal + VatTotal or
        /// RemainingAmount = GrandTotal - PaidAmount.
        /// </summary>
        public decimal SubTotal { get; set; }
        public decimal VatTotal { get; set; }
        public decimal GrandTotal { get; set; }
        public PaymentStatus PaymentStatus { get; set; }
        public decimal PaidAmount { get; set; }
        public decimal RemainingAmount { get; set; }
        public string EDocumentStatus { get; set; }
        public string EDocumentId { get; set; }
    }
}
