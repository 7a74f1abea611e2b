/*
 * Defines a category tree in its own table. Each row may point to a parent through nullable
 * ParentId, and a null ParentId marks a top-level entry. Name is required and capped at 200
 * characters, and a new instance starts with Status true.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_Categories")]
    public class Category
    {
        [Key]
        public int ID { get; set; }

        [DisplayName("Kategori Adı")]
        [Required]
        [MaxLength(200)]
        public string Name { get; set; }

        [DisplayName("Sıra No")]
        public int ColumnNumber { get; set; }

        public int? CompanyId { get; set; }

        [DisplayName("Üst Kategori")]
        public int? ParentId { get; set; }

        [ForeignKey("ParentId")]
        public virtual Category ParentCategory { get; set; }

        /// <summary>
        /// Inverse side of ParentCategory, holding the rows whose ParentId equals this ID.
        /// </summary>
        public virtual ICollection<Category> SubCategories { get; set; }

        [DisplayName("Aktif")]
        public bool Status { get; set; } = true;
    }
}
