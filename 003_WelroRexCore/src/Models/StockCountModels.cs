/*
 * One stock count line as a plain carrier: SiraNo, ProductId, SayilanMiktar and an Aciklama note.
 */
using WelroRex.Core.Entities;

namespace WelroRex.Core.Models
{
    public class StockCountLineDto
    {
        public int SiraNo { get; set; }
        public int ProductId { get; set; }
        public decimal SayilanMiktar { get; set; }
        public string Aciklama { get; set; }
    }
}
