/*
 * A tax class per company with a code, an IsDefault flag and an active switch; TaxRule refers to
 * it through TaxClassId. The class itself does not limit defaults to one per company.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_TaxClasses")]
    public class TaxClass
    {
        public int ID { get; set; }

        [DisplayName("Sınıf Adı")]
        public string Name { get; set; }

        [DisplayName("Kod")]
        public string Code { get; set; }

        [DisplayName("Varsayılan")]
        public bool IsDefault { get; set; }

        public int CompanyId { get; set; }

        [DisplayName("Aktif")]
        public bool IsActive { get; set; }
    }
}
