/*
 * The top level of a variant template, optionally owned by a company, holding its groups through
 * the Groups collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_VariantTemplates")]
    public class VariantTemplate
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public DateTime CreatedDate { get; set; }
        public int? CompanyId { get; set; }

        public virtual ICollection<VariantTemplateGroup> Groups { get; set; }
    }
}
