/*
 * A named tax zone per company and the countries that belong to it. TaxZoneCountry rows point at
 * their zone only by TaxZoneId, with no navigation property, so a zone's countries are found by
 * filtering on that ID.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_TaxZones")]
    public class TaxZone
    {
        public int ID { get; set; }

        [DisplayName("Bölge Adı")]
        public string Name { get; set; }

        [DisplayName("Açıklama")]
        public string Description { get; set; }

        public int CompanyId { get; set; }

        [DisplayName("Aktif")]
        public bool IsActive { get; set; }

        /// <summary>
        /// Has no initializer, so an unset value stays DateTime.MinValue.
        /// </summary>
        public DateTime CreatedDate { get; set; }

    }

    [Table("Bravatix_TaxZoneCountries")]
    public class TaxZoneCountry
    {
        public int ID { get; set; }

        public int TaxZoneId { get; set; }

        [DisplayName("Ülke Kodu")]
        public string CountryCode { get; set; }

        [DisplayName("Ülke Adı")]
        public string CountryName { get; set; }
    }
}
