/*
 * Holds the header of one accounting journal entry in Bravatix_JournalEntries. It records the
 * entry's number, date and type, the record it came from, its debit and credit totals, approval
 * and status flags, the company and audit stamps. Its lines are JournalEntryLine rows that point
 * back by EntryId.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_JournalEntries")]
    public class JournalEntry
    {
        public int ID { get; set; }

        [DisplayName("Fiş No")]
        public string EntryNumber { get; set; }

        [DisplayName("Fiş Tarihi")]
        public DateTime EntryDate { get; set; }

        [DisplayName("Fiş Türü")]
        public int EntryType { get; set; }

        [DisplayName("Açıklama")]
        public string Description { get; set; }

        /// <summary>
        /// SourceType and SourceId together name the originating record; SourceId is nullable so an
        /// entry can exist with no source row.
        /// </summary>
        [DisplayName("Kaynak Türü")]
        public int SourceType { get; set; }

        [DisplayName("Kaynak ID")]
        public int? SourceId { get; set; }

        /// <summary>
        /// These totals are stored values; this class does not compute them from the lines or check
        /// that debit equals credit.
        /// </summary>
        [DisplayName("Toplam Borç")]
        public decimal TotalDebit { get; set; }

        [DisplayName("Toplam Alacak")]
        public decimal TotalCredit { get; set; }

        [DisplayName("Onaylı")]
        public bool IsApproved { get; set; }

        [DisplayName("Şirket")]
        public int CompanyId { get; set; }

        [DisplayName("Durum")]
        public bool Status { get; set; }

        [DisplayName("Oluşturma Tarihi")]
        public DateTime CreateDate { get; set; }

        [DisplayName("Oluşturan")]
        public string CreatedBy { get; set; }

        [DisplayName("Güncelleme Tarihi")]
        public DateTime? UpdateDate { get; set; }

        [DisplayName("Güncelleyen")]
        public string UpdatedBy { get; set; }
    }
}
