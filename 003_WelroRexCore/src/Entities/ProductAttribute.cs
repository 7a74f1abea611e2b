/*
 * Defines an attribute that products can carry, with its data type, optional category scope,
 * required flag, display order, active flag and company.
 */
using System;

namespace WelroRex.Core.Entities
{
    public class ProductAttribute
    {
        public int ID { get; set; }
        public string Name { get; set; } // Ör: Beden, Renk, Numara
        public AttributeDataType DataType { get; set; }
        public int? CategoryId { get; set; }

        public bool IsRequired { get; set; }
        public int SortOrder { get; set; }
        public bool IsActive { get; set; }
        public DateTime CreatedDate { get; set; }
        public int? CompanyId { get; set; }
    }
}
