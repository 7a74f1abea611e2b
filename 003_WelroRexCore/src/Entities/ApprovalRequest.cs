/*
 * Records one approval request for a document, identified by DocumentType plus DocumentId, with
 * the rule applied, the current step, the status and the decision details. StringLength caps the
 * text fields at 100 or 500 characters.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_ApprovalRequests")]
    public class ApprovalRequest
    {
        [Key]
        public int ID { get; set; }
        public ApprovalDocumentType DocumentType { get; set; }
        public int DocumentId { get; set; }
        [StringLength(100)]
        public string DocumentNumber { get; set; }
        public decimal? DocumentAmount { get; set; }
        public int ApprovalRuleId { get; set; }
        public int CurrentStepOrder { get; set; }
        public ApprovalStatus Status { get; set; }
        [StringLength(100)]
        public string ApproverUserLogin { get; set; }
        [StringLength(100)]
        public string ApproverRoleName { get; set; }
        public DateTime? DecisionDate { get; set; }
        [StringLength(500)]
        public string DecisionNote { get; set; }
        /// <summary>
        /// RequestedBy and RequestDate are kept apart from CreatedBy and CreatedDate, and only
        /// RequestedBy has a length cap.
        /// </summary>
        [StringLength(100)]
        public string RequestedBy { get; set; }
        public DateTime RequestDate { get; set; }
        public DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
        public int? CompanyId { get; set; }
    }
}
