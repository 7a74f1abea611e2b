/*
 * Maps a service item in Bravatix_Services with code, name, optional unit and unit price, an
 * active flag, a tax class link and company scope; price list lines and quote lines can point to
 * it through their ServiceId.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_Services")]
    public class Service
    {
        public int ID { get; set; }

        [DisplayName("Hizmet Kodu")]
        public string Code { get; set; }

        [DisplayName("Hizmet Adı")]
        public string Name { get; set; }

        [DisplayName("Birim")]
        public int? UnitId { get; set; }

        [DisplayName("Birim Fiyat")]
        public decimal? Price { get; set; }


        [DisplayName("Aktif")]
        public bool Status { get; set; }
        public int? TaxClassId { get; set; } // Vergi sınıfı FK (TaxClass)
        public int? CompanyId { get; set; }
    }
}
