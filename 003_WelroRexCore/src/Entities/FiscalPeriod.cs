/*
 * Describes one numbered period inside a fiscal year, stored in Bravatix_FiscalPeriods. It holds
 * the period's date range, its status, and who closed it and when. The FiscalYear navigation is
 * bound to FiscalYearId.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_FiscalPeriods")]
    public class FiscalPeriod
    {
        public int ID { get; set; }

        [DisplayName("Mali Yıl")]
        public int FiscalYearId { get; set; }

        [DisplayName("Dönem No")]
        public int PeriodNumber { get; set; }

        [DisplayName("Dönem Adı")]
        public string Name { get; set; }

        [DisplayName("Başlangıç Tarihi")]
        public DateTime StartDate { get; set; }

        [DisplayName("Bitiş Tarihi")]
        public DateTime EndDate { get; set; }

        [DisplayName("Durum")]
        public FiscalPeriodStatus Status { get; set; }

        /// <summary>
        /// Nullable, so a period can carry no closing date; this class does not tie this value to
        /// Status.
        /// </summary>
        [DisplayName("Kapanış Tarihi")]
        public DateTime? ClosedDate { get; set; }

        [DisplayName("Kapatan Kullanıcı")]
        public string ClosedBy { get; set; }

        /// <summary>
        /// Required here, unlike the nullable company link on Firm.
        /// </summary>
        public int CompanyId { get; set; }

        // Navigation properties
        [ForeignKey("FiscalYearId")]
        public virtual FiscalYear FiscalYear { get; set; }
    }
}
