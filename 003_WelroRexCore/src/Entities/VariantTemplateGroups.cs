/*
 * The lower two levels of a variant template: named groups within a template, and the values
 * within each group. Each level has a SortOrder starting at 0 and links upward by both an ID and a
 * navigation property.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_VariantTemplateGroups")]
    public class VariantTemplateGroup
    {
        public int ID { get; set; }
        public int TemplateId { get; set; }
        public string Name { get; set; }
        public int SortOrder { get; set; } = 0;

        public virtual VariantTemplate Template { get; set; }
        public virtual ICollection<VariantTemplateGroupValue> Values { get; set; }
    }

    [Table("Bravatix_VariantTemplateGroupValues")]
    public class VariantTemplateGroupValue
    {
        public int ID { get; set; }
        public int TemplateGroupId { get; set; }
        public string Value { get; set; }
        public int SortOrder { get; set; } = 0;

        public virtual VariantTemplateGroup TemplateGroup { get; set; }
    }
}
