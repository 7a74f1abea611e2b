/*
 * Link row that pairs a firm with a product by their IDs, stored in Bravatix_FirmProducts.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_FirmProducts")]
    public class FirmProduct
    {
        [Key]
        public int ID { get; set; }
        public int FirmID { get; set; }
        public int ProductID { get; set; }
    }
}
