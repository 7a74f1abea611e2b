/*
 * Carries order data both ways: OrderSaveModel bundles header fields with detail, discount and
 * expense rows for saving, and OrderLoadResult returns the loaded entities.
 */
using System;
using System.Collections.Generic;
using WelroRex.Core.Entities;

namespace WelroRex.Core.Interfaces
{
    /// <summary>
    /// Sipariş kaydetme için kapsüllenmiş veri modeli
    /// </summary>
    public class OrderSaveModel
    {
        public int? OrderId { get; set; }
        public string OrderNumber { get; set; }
        public DateTime OrderDate { get; set; }
        public int OrderType { get; set; }
        public int? FirmId { get; set; }
        public int? WarehouseId { get; set; }
        public string Currency { get; set; }
        public string Description { get; set; }
        public int? Status { get; set; }
        public int? OrderStatus { get; set; }
        public int? SourceQuoteId { get; set; }
        public int? CompanyId { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        /// <summary>
        /// The three lists start empty, so callers can add rows without a null check unless a
        /// setter replaces a list with null.
        /// </summary>
        public List<OrderDetailSaveModel> Details { get; set; } = new List<OrderDetailSaveModel>();
        public List<OrderDiscountSaveModel> Discounts { get; set; } = new List<OrderDiscountSaveModel>();
        public List<OrderExpenseSaveModel> Expenses { get; set; } = new List<OrderExpenseSaveModel>();
    }

    /// <summary>
    /// Sipariş masraf kaydetme modeli
    /// </summary>
    public class OrderExpenseSaveModel
    {
        public string Description { get; set; }
        public int ExpenseType { get; set; }
        public decimal ExpenseValue { get; set; }
        /// <summary>
        /// ExpenseValue and ExpenseAmount are separate fields; this model does not compute one from
        /// the other.
        /// </summary>
        public decimal ExpenseAmount { get; set; }
    }

    /// <summary>
    /// Sipariş yükleme sonucu
    /// </summary>
    public class OrderLoadResult
    {
        public Order Order { get; set; }
        /// <summary>
        /// Unlike the save model, these lists have no initializer and stay null until they are
        /// assigned.
        /// </summary>
        public List<OrderDetail> Details { get; set; }
        public List<OrderGeneralDiscount> Discounts { get; set; }
        public List<OrderGeneralExpense> Expenses { get; set; }
    }
}
