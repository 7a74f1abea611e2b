/*
 * Maps the attachment of a price list to a firm or a firm group onto
 * Bravatix_PriceListAssignments.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Fiyat Listesi Atama tablosu - Firmalara Fiyat Listesi Atama/Bağlama
    /// </summary>
    [Table("Bravatix_PriceListAssignments")]
    public class PriceListAssignment
    {
        [Key] public int ID { get; set; }

        [DisplayName("Fiyat Listesi")]
        public int PriceListId { get; set; }

        /// <summary>
        /// FirmId and FirmGroup are both optional, and nothing in this class requires exactly one
        /// of them.
        /// </summary>
        [DisplayName("Firma")]
        public int? FirmId { get; set; }

        [DisplayName("Firma Grubu")]
        [MaxLength(100)]
        public string FirmGroup { get; set; }
    }
}
