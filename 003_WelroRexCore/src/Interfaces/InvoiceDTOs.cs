/*
 * Data carriers for invoices. InvoicePaymentModel describes one payment against an invoice and
 * InvoiceLoadResult bundles an invoice with its detail, discount and expense rows.
 * InvoiceSaveModel is the write shape: a header with totals plus lists of detail, discount and
 * expense models.
 */
using System;
using System.Collections.Generic;

namespace WelroRex.Core.Interfaces
{
    public class InvoicePaymentModel
    {
        public int InvoiceId { get; set; }
        /// <summary>
        /// SourceType and SourceId together identify the record the payment comes from; SourceId
        /// alone is ambiguous without the type.
        /// </summary>
        public WelroRex.Core.Entities.PaymentSourceType SourceType { get; set; }
        public int SourceId { get; set; }
        public decimal Amount { get; set; }
        public string Description { get; set; }
    }

    public class InvoiceLoadResult
    {
        public WelroRex.Core.Entities.Invoice Invoice { get; set; }
        public List<WelroRex.Core.Entities.InvoiceDetail> Details { get; set; }
        public List<WelroRex.Core.Entities.InvoiceGeneralDiscount> Discounts { get; set; }
        public List<WelroRex.Core.Entities.InvoiceGeneralExpense> Expenses { get; set; }
    }

    public class InvoiceSaveModel
    {
        public int? InvoiceId { get; set; }
        public string InvoiceNumber { get; set; }
        public DateTime InvoiceDate { get; set; }
        /// <summary>
        /// InvoiceType is a plain int rather than an enum, so the valid values are not checked by
        /// this type.
        /// </summary>
        public int InvoiceType { get; set; }
        public int? FirmId { get; set; }
        public int? WarehouseId { get; set; }
        public string Currency { get; set; }
        /// <summary>
        /// SubTotal, VatTotal and GrandTotal are stored as given; nothing here derives them from
        /// Details, Discounts or Expenses.
        /// </summary>
        public decimal SubTotal { get; set; }
        public decimal VatTotal { get; set; }
        public decimal GrandTotal { get; set; }
        public string Description { get; set; }
        public int? Status { get; set; }
        public int? SourceWaybillId { get; set; }
        public int? CompanyId { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        /// <summary>
        /// The three lists start empty, so a model with no discounts or expenses still has non-null
        /// collections unless a caller assigns null.
        /// </summary>
        public List<InvoiceDetailSaveModel> Details { get; set; } = new List<InvoiceDetailSaveModel>();
        public List<InvoiceDiscountSaveModel> Discounts { get; set; } = new List<InvoiceDiscountSaveModel>();
        public List<InvoiceExpenseSaveModel> Expenses { get; set; } = new List<InvoiceExpenseSaveModel>();
    }
}
