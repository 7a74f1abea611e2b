/*
 * Maps one order-wide expense onto Bravatix_OrderGeneralExpenses, linked to its Order by OrderId.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_OrderGeneralExpenses")]
    public class OrderGeneralExpense
    {
        public int ID { get; set; }
        
        [DisplayName("Sipariş ID")]
        public int OrderId { get; set; }
        
        [DisplayName("Masraf Türü")]
        public int? ExpenseType { get; set; }
        
        /// <summary>
        /// Not nullable, so an expense whose amount was never set is stored as zero.
        /// </summary>
        [DisplayName("Masraf Tutarı")]
        public decimal ExpenseAmount { get; set; }
        
        [DisplayName("Açıklama")]
        public string Description { get; set; }
    }
}
