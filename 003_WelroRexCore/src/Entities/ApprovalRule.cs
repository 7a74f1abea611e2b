/*
 * Defines an approval rule for one document type: an optional amount range, who approves, the step
 * order and an active flag, mapped to a named table.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_ApprovalRules")]
    public class ApprovalRule
    {
        [Key]
        public int ID { get; set; }
        [Required]
        [StringLength(250)]
        public string RuleName { get; set; }
        [Required]
        public ApprovalDocumentType DocumentType { get; set; }
        /// <summary>
        /// Both bounds are nullable, so a rule can leave either end of its amount range open.
        /// </summary>
        public decimal? MinAmount { get; set; }
        public decimal? MaxAmount { get; set; }
        public ApproverType ApproverType { get; set; }
        [StringLength(100)]
        public string ApproverUserLogin { get; set; }
        [StringLength(100)]
        public string ApproverRoleName { get; set; }
        public int StepOrder { get; set; }
        /// <summary>
        /// New instances start active because of the initializer; to disable a rule, this must be
        /// set to false explicitly.
        /// </summary>
        public bool IsActive { get; set; } = true;
        [StringLength(500)]
        public string Description { get; set; }
        public DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
        public int? CompanyId { get; set; }
    }
}
