/*
 * Stores one extra charge on a single invoice line, linked through InvoiceDetailId, in
 * Bravatix_InvoiceLineExpenses. It has an optional type, an amount and a note.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_InvoiceLineExpenses")]
    public class InvoiceLineExpense
    {
        public int ID { get; set; }

        [DisplayName("Fatura Detay ID")]
        public int InvoiceDetailId { get; set; }

        [DisplayName("Masraf Türü")]
        public int? ExpenseType { get; set; }

        [DisplayName("Masraf Tutarı")]
        public decimal ExpenseAmount { get; set; }

        [DisplayName("Açıklama")]
        public string Description { get; set; }
    }
}
