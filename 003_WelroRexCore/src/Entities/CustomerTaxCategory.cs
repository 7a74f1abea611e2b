/*
 * Maps a customer tax category with name, code and description to its own table, optionally scoped
 * to a company; no field is required or length-limited.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_CustomerTaxCategories")]
    public class CustomerTaxCategory
    {
        public int ID { get; set; }

        [DisplayName("Kategori Adı")]
        public string Name { get; set; }

        [DisplayName("Kod")]
        public string Code { get; set; }

        [DisplayName("Açıklama")]
        public string Description { get; set; }

        public int? CompanyId { get; set; }
    }
}
