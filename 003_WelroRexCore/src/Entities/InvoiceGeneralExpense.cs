/*
 * Stores one extra charge added to a whole invoice, linked by InvoiceId, in
 * Bravatix_InvoiceGeneralExpenses. It has an optional integer expense type, an amount and a note.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_InvoiceGeneralExpenses")]
    public class InvoiceGeneralExpense
    {
        public int ID { get; set; }

        [DisplayName("Fatura ID")]
        public int InvoiceId { get; set; }

        [DisplayName("Masraf Türü")]
        public int? ExpenseType { get; set; }

        [DisplayName("Masraf Tutarı")]
        public decimal ExpenseAmount { get; set; }

        [DisplayName("Açıklama")]
        public string Description { get; set; }
    }
}
