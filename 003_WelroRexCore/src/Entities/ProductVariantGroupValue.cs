/*
 * One value of a variant group, such as one size in a size group, with its display order and an
 * active flag.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Varyant grubunun değeri (ör. Beden grubu için S, M, L)
    /// </summary>
    public class ProductVariantGroupValue
    {
        [Key]
        public int ID { get; set; }

        [DisplayName("Varyant Grubu")]
        public int GroupId { get; set; }

        /// <summary>
        /// Required, at most 100 characters.
        /// </summary>
        [DisplayName("Değer")]
        [Required]
        [MaxLength(100)]
        public string Value { get; set; }

        /// <summary>
        /// Orders the values within one group.
        /// </summary>
        [DisplayName("Sıralama")]
        public int SortOrder { get; set; }

        /// <summary>
        /// New values start active because of the initializer.
        /// </summary>
        [DisplayName("Aktif")]
        public bool IsActive { get; set; } = true;
    }
}
