/*
 * Describes an accounting slip: a header with number, date, type, approval flag and debit/credit
 * totals, plus its lines in Lines.
 */
using System;
using System.Collections.Generic;

namespace WelroRex.Core.Entities
{
    public class AccountSlip
    {
        public int ID { get; set; }
        public string SlipNumber { get; set; }
        public DateTime SlipDate { get; set; }
        public AccountSlipType SlipType { get; set; }
        public string Description { get; set; }
        public bool IsApproved { get; set; }
        /// <summary>
        /// TotalDebit and TotalCredit are stored values; nothing here derives them from Lines, so
        /// code that edits the lines must keep these totals in step.
        /// </summary>
        public decimal TotalDebit { get; set; }
        public decimal TotalCredit { get; set; }
        public DateTime CreatedAt { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public string UpdatedBy { get; set; }
        public int? CompanyId { get; set; }
        public int? BranchId { get; set; }
        public virtual ICollection<AccountSlipLine> Lines { get; set; }
    }
}
