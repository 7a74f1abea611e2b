/*
 * Join row for the many-to-many link between products and categories, mapped explicitly to the
 * Bravatix_ProductCategories table.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Ürün - kategori çoklu ilişkisi
    /// </summary>
    [Table("Bravatix_ProductCategories")]
    public class ProductCategory
    {
        [Key]
        public int ID { get; set; }

        [DisplayName("Ürün")]
        public int ProductId { get; set; }

        [DisplayName("Kategori")]
        public int CategoryId { get; set; }

        /// <summary>
        /// Nullable here, whereas ProductLot requires a company.
        /// </summary>
        [DisplayName("Şirket")]
        public int? CompanyId { get; set; }
    }
}
