/*
 * Assigns a quantity of a serial number or lot to a movement line. Every link is nullable, so a
 * row may point at a voucher line, waybill detail or invoice detail; nothing in the class enforces
 * which one is set.
 */
namespace WelroRex.Core.Entities
{
    public class StockMovementSerial
    {
        public int ID { get; set; }
        public int? StockVoucherLineId { get; set; }
        public int? WaybillDetailId { get; set; }
        public int? InvoiceDetailId { get; set; }
        public int? SerialNumberId { get; set; }
        public int? LotId { get; set; }
        public decimal Quantity { get; set; }

        public virtual StockVoucherLine StockVoucherLine { get; set; }
        public virtual WaybillDetail WaybillDetail { get; set; }
        public virtual InvoiceDetail InvoiceDetail { get; set; }
        public virtual ProductSerialNumber SerialNumber { get; set; }
        public virtual ProductLot Lot { get; set; }
    }
}
