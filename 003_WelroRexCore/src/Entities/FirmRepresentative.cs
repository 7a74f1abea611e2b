/*
 * Joins a firm to a representative in Bravatix_FirmRepresentatives and marks whether that
 * representative is the primary one. ForeignKey binds each virtual navigation property to its
 * integer key, so FirmId and Firm describe the same relation, as do RepresentativeId and
 * Representative.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_FirmRepresentatives")]
    public class FirmRepresentative
    {
        public int ID { get; set; }

        [DisplayName("Firma")]
        public int FirmId { get; set; }

        [DisplayName("Temsilci")]
        public int RepresentativeId { get; set; }

        [DisplayName("Birincil Temsilci")]
        public bool IsPrimary { get; set; }

        [ForeignKey("FirmId")]
        public virtual Firm Firm { get; set; }

        [ForeignKey("RepresentativeId")]
        public virtual Representative Representative { get; set; }
    }
}
