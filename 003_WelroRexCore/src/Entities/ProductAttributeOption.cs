/*
 * One selectable entry in a product attribute's dropdown list, tied to its attribute only by the
 * AttributeId number.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Ürün niteliğinin seçenek listesi (açılır liste değerleri)
    /// </summary>
    public class ProductAttributeOption
    {
        [Key]
        public int ID { get; set; }

        [DisplayName("Nitelik")]
        public int AttributeId { get; set; }

        [DisplayName("Değer")]
        [MaxLength(500)]
        public string Value { get; set; }

        /// <summary>
        /// Orders the entries within one attribute's list.
        /// </summary>
        [DisplayName("Sıralama")]
        public int SortOrder { get; set; }

        /// <summary>
        /// The initializer makes new options active unless set otherwise.
        /// </summary>
        [DisplayName("Aktif")]
        public bool IsActive { get; set; } = true;
    }
}
