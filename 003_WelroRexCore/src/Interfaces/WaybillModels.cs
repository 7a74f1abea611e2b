/*
 * Carries waybill data: WaybillSaveModel bundles header fields, an optional SourceOrderId and
 * detail, discount and expense rows for saving, and WaybillLoadResult returns the loaded waybill
 * with its rows.
 */
using System;
using System.Collections.Generic;
using WelroRex.Core.Entities;

namespace WelroRex.Core.Interfaces
{
    /// <summary>
    /// İrsaliye kaydetme için kapsüllenmiş veri modeli
    /// </summary>
    public class WaybillSaveModel
    {
        public int? WaybillId { get; set; }
        public string WaybillNumber { get; set; }
        public DateTime WaybillDate { get; set; }
        public int WaybillType { get; set; }
        public int? FirmId { get; set; }
        public int? WarehouseId { get; set; }
        public string Currency { get; set; }
        public string Description { get; set; }
        public int? Status { get; set; }
        /// <summary>
        /// This is nullable, so a waybill can be saved with no source order.
        /// </summary>
        public int? SourceOrderId { get; set; }
        public int? CompanyId { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        /// <summary>
        /// The lists start empty, so callers can add rows without a null check.
        /// </summary>
        public List<WaybillDetailSaveModel> Details { get; set; } = new List<WaybillDetailSaveModel>();
        public List<WaybillDiscountSaveModel> Discounts { get; set; } = new List<WaybillDiscountSaveModel>();
        public List<WaybillExpenseSaveModel> Expenses { get; set; } = new List<WaybillExpenseSaveModel>();
    }

    /// <summary>
    /// İrsaliye masraf kaydetme modeli
    /// </summary>
    public class WaybillExpenseSaveModel
    {
        public string Description { get; set; }
        public int ExpenseType { get; set; }
        public decimal ExpenseValue { get; set; }
        /// <summary>
        /// ExpenseValue and ExpenseAmount are independent values; nothing here ties one to the
        /// other.
        /// </summary>
        public decimal ExpenseAmount { get; set; }
    }

    /// <summary>
    /// İrsaliye yükleme sonucu
    /// </summary>
    public class WaybillLoadResult
    {
        public Waybill Waybill { get; set; }
        /// <summary>
        /// These lists have no initializer and remain null until they are assigned.
        /// </summary>
        public List<WaybillDetail> Details { get; set; }
        public List<WaybillGeneralDiscount> Discounts { get; set; }
        public List<WaybillGeneralExpense> Expenses { get; set; }
    }
}
