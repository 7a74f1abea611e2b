/*
 * Maps a named, ordered group in Bravatix_ProductVariantGroups belonging to one product, with an
 * active flag, creation time and optional company.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_ProductVariantGroups")]
    public class ProductVariantGroup
    {
        public int ID { get; set; }
        public int ProductId { get; set; }
        public string Name { get; set; }
        public int SortOrder { get; set; }
        public bool IsActive { get; set; }
        public DateTime CreatedDate { get; set; }
        public int? CompanyId { get; set; }

        // Navigation
        public virtual Product Product { get; set; }
    }
}
