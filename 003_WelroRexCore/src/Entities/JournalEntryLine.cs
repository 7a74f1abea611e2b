/*
 * One debit or credit line of a journal entry, linked by EntryId and posting to an account, in
 * Bravatix_JournalEntryLines. It can optionally be tagged with a firm and a warehouse.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_JournalEntryLines")]
    public class JournalEntryLine
    {
        public int ID { get; set; }

        [DisplayName("Fiş")]
        public int EntryId { get; set; }

        [DisplayName("Hesap")]
        public int AccountId { get; set; }

        /// <summary>
        /// Debit and credit are separate columns, and nothing here forces one of them to be zero.
        /// </summary>
        [DisplayName("Borç")]
        public decimal DebitAmount { get; set; }

        [DisplayName("Alacak")]
        public decimal CreditAmount { get; set; }

        [DisplayName("Açıklama")]
        public string Description { get; set; }

        [DisplayName("Firma")]
        public int? FirmId { get; set; }

        [DisplayName("Depo")]
        public int? WarehouseId { get; set; }
    }
}
