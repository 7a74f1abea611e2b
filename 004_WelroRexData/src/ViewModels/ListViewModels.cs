/*
 * Holds one quote list row with status, validity date, firm and currency fields and creation audit
 * data.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using WelroRex.Core.Entities;

namespace WelroRex.Data.ViewModels
{
    /// <summary>
    /// Teklif listesi için EF tarafından materialize edilen tip.
    /// </summary>
    public class QuoteListViewModel
    {
        public int ID { get; set; }
        public string QuoteNumber { get; set; }
        public DateTime QuoteDate { get; set; }
        public DateTime? ValidUntilDate { get; set; }
        public DocumentType DocumentType { get; set; }
        public QuoteStatus Status { get; set; }
        public int? FirmId { get; set; }
        /// <summary>
        /// The CurrencyId column fills Currency, which holds the id; CurrencyName carries the text.
        /// </summary>
        [Column("CurrencyId")]
        public int? Currency { get; set; }
        public string FirmName { get; set; }
        public string CurrencyName { get; set; }
        public string Description { get; set; }
        public DateTime CreateDate { get; set; }
        public string CreatedBy { get; set; }

        /// <summary>
        /// Not read from the query, so this and UpdatedBy stay null unless code sets them after
        /// loading.
        /// </summary>
        [NotMapped]
        public DateTime? UpdateDate { get; set; }

        [NotMapped]
        public string UpdatedBy { get; set; }
    }
}
