/*
 * One counted line of a StockCount, joined to its header through SayimId and to the counted
 * product, with an optional variant.
 */
namespace WelroRex.Core.Entities
{
    public class StockCountLine
    {
        public int ID { get; set; }
        public int SayimId { get; set; }
        public int SiraNo { get; set; }
        public int ProductId { get; set; }
        public decimal SayilanMiktar { get; set; }
        public string Aciklama { get; set; }
        public int? VariantId { get; set; }

        public virtual StockCount Sayim { get; set; }
        public virtual Product Product { get; set; }
    }
}
