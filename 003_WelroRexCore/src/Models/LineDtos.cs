/*
 * Line models passed in when saving account slips, journal entries and stock vouchers, plus the
 * serial and lot choices for a stock voucher line. Their lists start empty.
 */
using System.Collections.Generic;

namespace WelroRex.Core.Models
{
    /// <summary>
    /// Dekont satırı kaydetme modeli
    /// </summary>
    public class AccountSlipLineDto
    {
        public int LineNumber { get; set; }
        public int FirmId { get; set; }
        /// <summary>
        /// Debit and credit are separate fields; a line normally fills one side.
        /// </summary>
        public decimal DebitAmount { get; set; }
        public decimal CreditAmount { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// Yevmiye fişi satırı kaydetme modeli
    /// </summary>
    public class JournalEntryLineDto
    {
        public int AccountId { get; set; }
        public decimal DebitAmount { get; set; }
        public decimal CreditAmount { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Firm and warehouse are optional tags on a journal line; null means the line is not tied
        /// to one.
        /// </summary>
        public int? FirmId { get; set; }
        public int? WarehouseId { get; set; }
    }

    /// <summary>
    /// Stok fişi satırı kaydetme modeli
    /// </summary>
    public class StockVoucherLineDto
    {
        public int LineNo { get; set; }
        public int ProductId { get; set; }
        public decimal Quantity { get; set; }
        public decimal UnitPrice { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Source location and optional target location; the target is used when a voucher moves
        /// stock between locations.
        /// </summary>
        public int? WarehouseLocationId { get; set; }
        public int? TargetWarehouseLocationId { get; set; }
    }

    /// <summary>
    /// Stok fişi satırının seri/lot atamaları
    /// </summary>
    public class SerialLotData
    {
        /// <summary>
        /// Ids of existing serial records chosen for the line.
        /// </summary>
        public List<int> SelectedSerialIds { get; set; } = new List<int>();
        public List<string> NewSerialNumbers { get; set; } = new List<string>();
        /// <summary>
        /// Each tuple pairs a lot id with the quantity taken from it.
        /// </summary>
        public List<(int LotId, decimal Quantity)> LotSelections { get; set; } = new List<(int, decimal)>();
    }
}
