/*
 * Input models used when saving orders, quotes, waybills and invoices. Each document type has a
 * detail-line model and a general-discount model with the same discount fields. Lines carry either
 * a ProductId or a ServiceId together with ItemType, quantity, unit, price and VAT rate. Order
 * lines also keep a shipped quantity and the quote line they came from, and waybill lines keep the
 * order line they came from. Waybill and invoice lines add serial and lot choices in lists that
 * start empty, so callers can add to them without a null check.
 */
using System.Collections.Generic;

namespace WelroRex.Core.Interfaces
{
    /// <summary>
    /// Sipariş detay satırı kaydetme modeli
    /// </summary>
    public class OrderDetailSaveModel
    {
        /// <summary>
        /// Both ids are nullable because a line refers to a product or to a service.
        /// </summary>
        public int? ProductId { get; set; }
        public int? ServiceId { get; set; }
        public decimal Quantity { get; set; }
        public string Unit { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal VatRate { get; set; }
        public string Description { get; set; }
        public string ItemType { get; set; }
        /// <summary>
        /// Quantity already shipped from this order line.
        /// </summary>
        public decimal ShippedQuantity { get; set; }
        /// <summary>
        /// Links the order line back to the quote detail it was created from; null when it was
        /// entered directly.
        /// </summary>
        public int? SourceQuoteDetailId { get; set; }
    }

    /// <summary>
    /// Sipariş genel iskonto kaydetme modeli
    /// </summary>
    public class OrderDiscountSaveModel
    {
        public string Description { get; set; }
        /// <summary>
        /// DiscountType is a plain int code, and both the entered value and the resulting amount
        /// are carried as separate fields.
        /// </summary>
        public int DiscountType { get; set; }
        public decimal DiscountValue { get; set; }
        public decimal DiscountAmount { get; set; }
    }

    /// <summary>
    /// Teklif detay satırı kaydetme modeli
    /// </summary>
    public class QuoteDetailSaveModel
    {
        public int? ProductId { get; set; }
        public int? ServiceId { get; set; }
        public decimal Quantity { get; set; }
        public string Unit { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal VatRate { get; set; }
        public string Description { get; set; }
        public string ItemType { get; set; }
    }

    /// <summary>
    /// Teklif genel iskonto kaydetme modeli
    /// </summary>
    public class QuoteDiscountSaveModel
    {
        public string Description { get; set; }
        public int DiscountType { get; set; }
        public decimal DiscountValue { get; set; }
        public decimal DiscountAmount { get; set; }
    }

    /// <summary>
    /// İrsaliye detay satırı kaydetme modeli (seri/lot seçimleri ile)
    /// </summary>
    public class WaybillDetailSaveModel
    {
        public int? ProductId { get; set; }
        public int? ServiceId { get; set; }
        public decimal Quantity { get; set; }
        public decimal UnitPrice { get; set; }
        public string Unit { get; set; }
        public decimal VatRate { get; set; }
        public string Description { get; set; }
        public string ItemType { get; set; }
        /// <summary>
        /// Links the waybill line back to the order detail it was created from; null when it was
        /// entered directly.
        /// </summary>
        public int? SourceOrderDetailId { get; set; }
        /// <summary>
        /// Existing serial records chosen for this line, by id.
        /// </summary>
        public List<int> SerialIds { get; set; } = new List<int>();
        /// <summary>
        /// Serial numbers typed for this line that have no record yet.
        /// </summary>
        public List<string> NewSerialNumbers { get; set; } = new List<string>();
        /// <summary>
        /// Each tuple pairs a lot id with the quantity taken from that lot, so one line can draw
        /// from several lots.
        /// </summary>
        public List<(int LotId, decimal Quantity)> LotSelections { get; set; } = new List<(int, decimal)>();
    }

    /// <summary>
    /// İrsaliye genel iskonto kaydetme modeli
    /// </summary>
    public class WaybillDiscountSaveModel
    {
        public string Description { get; set; }
        public int DiscountType { get; set; }
        public decimal DiscountValue { get; set; }
        public decimal DiscountAmount { get; set; }
    }

    /// <summary>
    /// Fatura detay satırı kaydetme modeli (seri/lot seçimleri ile)
    /// </summary>
    public class InvoiceDetailSaveModel
    {
        public int? ProductId { get; set; }
        public int? ServiceId { get; set; }
        public decimal Quantity { get; set; }
        public string Unit { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal VatRate { get; set; }
        public string Description { get; set; }
        public string ItemType { get; set; }
        /// <summary>
        /// Same serial and lot fields as WaybillDetailSaveModel; invoice lines have no source-line
        /// link.
        /// </summary>
        public List<int> SerialIds { get; set; } = new List<int>();
        public List<string> NewSerialNumbers { get; set; } = new List<string>();
        public List<(int LotId, decimal Quantity)> LotSelections { get; set; } = new List<(int, decimal)>();
    }

    /// <summary>
    /// Fatura genel iskonto kaydetme modeli
    /// </summary>
    public class InvoiceDiscountSaveModel
    {
        public string Description { get; set; }
        public int DiscountType { get; set; }
        public decimal DiscountValue { get; set; }
        public decimal DiscountAmount { get; set; }
    }
}
