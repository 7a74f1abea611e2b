/*
 * Stores one attribute value for one product as free text. Value has no MaxLength, unlike the
 * 500-character ProductAttributeOption.Value.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Ürünün nitelik değeri
    /// </summary>
    public class ProductAttributeValue
    {
        [Key]
        public int ID { get; set; }

        [DisplayName("Ürün")]
        public int ProductId { get; set; }

        [DisplayName("Nitelik")]
        public int AttributeId { get; set; }

        [DisplayName("Değer")]
        public string Value { get; set; }
    }
}
