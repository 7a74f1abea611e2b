/*
 * An expense added to a whole waybill, tied only by WaybillId with no navigation property, with an
 * optional type, an amount and a description.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_WaybillGeneralExpenses")]
    public class WaybillGeneralExpense
    {
        public int ID { get; set; }

        [DisplayName("İrsaliye ID")]
        public int WaybillId { get; set; }

        [DisplayName("Masraf Türü")]
        public int? ExpenseType { get; set; }

        [DisplayName("Masraf Tutarı")]
        public decimal ExpenseAmount { get; set; }

        [DisplayName("Açıklama")]
        public string Description { get; set; }
    }
}
