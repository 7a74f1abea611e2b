/*
 * Carries quote data: QuoteSaveModel holds the header, an optional validity date and detail,
 * discount and expense rows for saving, and QuoteLoadResult returns the loaded quote with its
 * rows.
 */
using System;
using System.Collections.Generic;
using WelroRex.Core.Entities;

namespace WelroRex.Core.Interfaces
{
    /// <summary>
    /// Teklif kaydetme için kapsüllenmiş veri modeli
    /// </summary>
    public class QuoteSaveModel
    {
        public int? QuoteId { get; set; }
        public string QuoteNumber { get; set; }
        public DateTime QuoteDate { get; set; }
        public int QuoteType { get; set; }
        public int? FirmId { get; set; }
        public string Currency { get; set; }
        public string Description { get; set; }
        public int? Status { get; set; }
        public DateTime? ValidUntilDate { get; set; }
        public int? CompanyId { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        /// <summary>
        /// These lists are created empty, so rows can be appended directly; replacing a list with
        /// null removes that guarantee.
        /// </summary>
        public List<QuoteDetailSaveModel> Details { get; set; } = new List<QuoteDetailSaveModel>();
        public List<QuoteDiscountSaveModel> Discounts { get; set; } = new List<QuoteDiscountSaveModel>();
        public List<QuoteExpenseSaveModel> Expenses { get; set; } = new List<QuoteExpenseSaveModel>();
    }

    /// <summary>
    /// Teklif masraf kaydetme modeli
    /// </summary>
    public class QuoteExpenseSaveModel
    {
        public string Description { get; set; }
        public int ExpenseType { get; set; }
        public decimal ExpenseValue { get; set; }
        /// <summary>
        /// ExpenseAmount is stored alongside ExpenseValue, and this model does no calculation
        /// between them.
        /// </summary>
        public decimal ExpenseAmount { get; set; }
    }

    /// <summary>
    /// Teklif yükleme sonucu
    /// </summary>
    public class QuoteLoadResult
    {
        public Quote Quote { get; set; }
        /// <summary>
        /// There are no initializers here, so each list is null until it is assigned.
        /// </summary>
        public List<QuoteDetail> Details { get; set; }
        public List<QuoteGeneralDiscount> Discounts { get; set; }
        public List<QuoteGeneralExpense> Expenses { get; set; }
    }
}
