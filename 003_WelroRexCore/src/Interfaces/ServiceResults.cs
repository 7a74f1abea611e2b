/*
 * Results returned by save and allocation operations. Each result has a Success flag and an Errors
 * list that starts empty, so callers can add to it or read it without a null check. The remaining
 * fields hold the saved record's id and number, or the payment totals after an allocation.
 */
using System.Collections.Generic;
using WelroRex.Core.Entities;

namespace WelroRex.Core.Interfaces
{
    /// <summary>
    /// Sipariş kaydetme sonucu
    /// </summary>
    public class OrderSaveResult
    {
        public bool Success { get; set; }
        public List<string> Errors { get; set; } = new List<string>();
        public int OrderId { get; set; }
        public string OrderNumber { get; set; }
    }

    /// <summary>
    /// Teklif kaydetme sonucu
    /// </summary>
    public class QuoteSaveResult
    {
        public bool Success { get; set; }
        public List<string> Errors { get; set; } = new List<string>();
        public int QuoteId { get; set; }
        public string QuoteNumber { get; set; }
    }

    /// <summary>
    /// İrsaliye kaydetme sonucu
    /// </summary>
    public class WaybillSaveResult
    {
        public bool Success { get; set; }
        public List<string> Errors { get; set; } = new List<string>();
        public int WaybillId { get; set; }
        public string WaybillNumber { get; set; }
    }

    /// <summary>
    /// Fatura kaydetme sonucu
    /// </summary>
    public class InvoiceSaveResult
    {
        public bool Success { get; set; }
        public List<string> Errors { get; set; } = new List<string>();
        public int InvoiceId { get; set; }
        public string InvoiceNumber { get; set; }
        /// <summary>
        /// Nullable so that an invoice saved without a journal entry reports null instead of 0.
        /// </summary>
        public int? JournalEntryId { get; set; }
    }

    /// <summary>
    /// Emanet giriş/çıkış föyü kaydetme, iptal ve silme sonucu
    /// </summary>
    public class ConsignmentSaveResult
    {
        public bool Success { get; set; }
        public List<string> Errors { get; set; } = new List<string>();
        public int SavedId { get; set; }
    }

    /// <summary>
    /// Fatura-ödeme eşleştirme (ve eşleştirme kaldırma) sonucu
    /// </summary>
    public class InvoicePaymentResult
    {
        public bool Success { get; set; }
        public List<string> Errors { get; set; } = new List<string>();
        public int InvoicePaymentId { get; set; }
        /// <summary>
        /// Payment status of the invoice after the allocation or its removal, together with the
        /// resulting paid and remaining amounts.
        /// </summary>
        public PaymentStatus NewStatus { get; set; }
        public decimal PaidAmount { get; set; }
        public decimal RemainingAmount { get; set; }
    }

    /// <summary>
    /// Toplu fatura-ödeme eşleştirme sonucu
    /// </summary>
    public class BatchAllocationResult
    {
        public bool Success { get; set; }
        public List<string> Errors { get; set; } = new List<string>();
        /// <summary>
        /// Number of invoices that received an amount in the batch.
        /// </summary>
        public int AllocatedCount { get; set; }
        public decimal TotalAllocated { get; set; }
        /// <summary>
        /// The part of the payment left over after the allocations in TotalAllocated.
        /// </summary>
        public decimal UnallocatedAmount { get; set; }
    }
}
