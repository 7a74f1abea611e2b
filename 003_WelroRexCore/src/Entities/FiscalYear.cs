/*
 * Describes one fiscal year of a company: its date span, its status, the IDs of its closing and
 * opening journal entries, who closed it, and audit stamps. Its periods hang off the Periods
 * collection, and each FiscalPeriod points back to it through FiscalYearId.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_FiscalYears")]
    public class FiscalYear
    {
        public int ID { get; set; }

        [DisplayName("Yıl")]
        public int Year { get; set; }

        [DisplayName("Dönem Adı")]
        public string Name { get; set; }

        [DisplayName("Başlangıç Tarihi")]
        public DateTime StartDate { get; set; }

        [DisplayName("Bitiş Tarihi")]
        public DateTime EndDate { get; set; }

        [DisplayName("Durum")]
        public FiscalYearStatus Status { get; set; }

        /// <summary>
        /// Nullable entry IDs: null means no closing or opening journal entry is linked.
        /// </summary>
        [DisplayName("Kapanış Fişi ID")]
        public int? ClosingEntryId { get; set; }

        [DisplayName("Açılış Fişi ID")]
        public int? OpeningEntryId { get; set; }

        [DisplayName("Kapanış Tarihi")]
        public DateTime? ClosedDate { get; set; }

        [DisplayName("Kapatan Kullanıcı")]
        public string ClosedBy { get; set; }

        public int CompanyId { get; set; }

        // Base entity fields
        public DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        /// <summary>
        /// UpdatedDate is nullable so a row that was never updated needs no value, while
        /// CreatedDate is required.
        /// </summary>
        public DateTime? UpdatedDate { get; set; }
        public string UpdatedBy { get; set; }

        // Navigation properties
        public virtual ICollection<FiscalPeriod> Periods { get; set; }
    }
}
