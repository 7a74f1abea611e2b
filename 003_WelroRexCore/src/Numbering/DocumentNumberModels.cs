/*
 * Request and result shapes for document numbering. The request names the document key, company
 * and scope, a fallback template, a reset policy, and the start and step. The result returns the
 * rendered number together with the raw sequence, the period key and the rule ID it came from.
 */
using System;

namespace WelroRex.Core.Numbering
{
    public sealed class DocumentNumberRequest
    {
        public string DocumentKey { get; set; }
        public int? CompanyId { get; set; }

        /// <summary>
        /// Still read by SqlServerDocumentNumberator as a second scope column next to CompanyId.
        /// </summary>
        [Obsolete("Use CompanyId instead.")]
        public int? FirmId { get; set; }
        public DateTime DocumentDate { get; set; }
        public string ScopeKey { get; set; }
        public string DefaultTemplate { get; set; }
        public DocumentNumberResetPolicy ResetPolicy { get; set; }
        public int StartNumber { get; set; } = 1;
        public int Step { get; set; } = 1;
    }

    public sealed class DocumentNumberResult
    {
        public string Number { get; set; }
        public int RawSequence { get; set; }
        public string PeriodKey { get; set; }
        public int RuleId { get; set; }
    }
}
