/*
 * Saves a named set of report filters for one user login, optionally per company, tied to a report
 * form by its name, with a sort order and a creation time defaulting to local time at
 * construction.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_ReportFavorites")]
    public class ReportFavorite
    {
        [Key]
        public int ID { get; set; }

        [Required]
        [MaxLength(100)]
        public string UserLogin { get; set; }

        public int? CompanyId { get; set; }

        [Required]
        [MaxLength(200)]
        public string ReportFormName { get; set; }

        [Required]
        [MaxLength(200)]
        public string FavoriteName { get; set; }

        public string FiltersJson { get; set; }

        public int SortOrder { get; set; }

        public DateTime CreatedDate { get; set; } = DateTime.Now;
    }
}
