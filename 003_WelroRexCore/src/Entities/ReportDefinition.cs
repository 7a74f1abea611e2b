/*
 * Stores a report in Bravatix_ReportDefinitions: a required SQL query text, optional JSON for
 * filters and columns, a binary layout, a category and menu key, and settings for data scope and
 * post-processing, optionally per company.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_ReportDefinitions")]
    public class ReportDefinition
    {
        [Key]
        public int ID { get; set; }

        [Required]
        [MaxLength(200)]
        public string Name { get; set; }

        [MaxLength(500)]
        public string Description { get; set; }

        [MaxLength(100)]
        public string Category { get; set; } // "Stok", "Satış", "Cari" vb.

        [Required]
        public string SqlQuery { get; set; }

        public string FiltersJson { get; set; }

        public string ColumnsJson { get; set; }

        public byte[] ReportLayoutXml { get; set; }

        /// <summary>
        /// IsActive defaults to true and CreatedDate to local time at construction, so a new
        /// definition is active with no further setup.
        /// </summary>
        public bool IsActive { get; set; } = true;

        public int SortOrder { get; set; }

        [MaxLength(100)]
        public string MenuKey { get; set; }

        [MaxLength(50)]
        public string DataScopeMode { get; set; }

        [MaxLength(50)]
        public string PostProcessType { get; set; }

        public DateTime CreatedDate { get; set; } = DateTime.Now;

        public DateTime? ModifiedDate { get; set; }

        public int? CompanyId { get; set; }
    }
}
