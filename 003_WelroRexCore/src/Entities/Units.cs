/*
 * Units of measure, optionally per company, and conversions between pairs of them. Both classes
 * default to active and to the local time at construction, and carry data annotations that cap
 * text lengths and mark required fields.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_Units")]
    public class Unit
    {
        [Key]
        public int ID { get; set; }

        [DisplayName("Birim Kodu"), Required, MaxLength(10)]
        public string Code { get; set; }

        [DisplayName("Birim Adı"), Required, MaxLength(50)]
        public string Name { get; set; }

        [DisplayName("Açıklama"), MaxLength(200)]
        public string Description { get; set; }

        /// <summary>
        /// Nullable, so a unit need not belong to a company.
        /// </summary>
        public int? CompanyId { get; set; }

        [DisplayName("Aktif")]
        public bool IsActive { get; set; } = true;

        [DisplayName("Oluşturma Tarihi")]
        public System.DateTime CreatedDate { get; set; } = System.DateTime.Now;
    }

    [Table("Bravatix_UnitConversions")]
    public class UnitConversion
    {
        [Key]
        public int ID { get; set; }

        [DisplayName("Kaynak Birim"), Required]
        public int FromUnitId { get; set; }

        [DisplayName("Hedef Birim"), Required]
        public int ToUnitId { get; set; }

        [DisplayName("Çevirme Oranı"), Required]
        public decimal ConversionRate { get; set; }

        [DisplayName("Açıklama"), MaxLength(200)]
        public string Description { get; set; }

        [DisplayName("Aktif")]
        public bool IsActive { get; set; } = true;

        [DisplayName("Oluşturma Tarihi")]
        public System.DateTime CreatedDate { get; set; } = System.DateTime.Now;

        /// <summary>
        /// The ForeignKey attributes state which ID backs each of the two Unit references, since
        /// both point at the same type.
        /// </summary>
        [ForeignKey("FromUnitId")]
        public virtual Unit FromUnit { get; set; }

        [ForeignKey("ToUnitId")]
        public virtual Unit ToUnit { get; set; }
    }
}
