/*
 * Stores one postal address of a firm, linked by FirmId, in Bravatix_FirmAddresses. StringLength
 * caps each text field for validation and schema, and CountryCode is limited to two characters. A
 * new instance starts as a legal-type address that is not the default and is active.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_FirmAddresses")]
    public class FirmAddress
    {
        public int ID { get; set; }
        /// <summary>
        /// Plain integer link to the owning firm; no navigation property or ForeignKey attribute is
        /// declared here.
        /// </summary>
        public int FirmId { get; set; }

        [DisplayName("Adres Tipi")]
        public AddressType AddressType { get; set; } = AddressType.Legal;

        [DisplayName("Başlık")]
        [StringLength(150)]
        public string Title { get; set; }

        [DisplayName("Sokak/Cadde")]
        [StringLength(250)]
        public string StreetName { get; set; }

        [DisplayName("Bina No")]
        [StringLength(20)]
        public string BuildingNumber { get; set; }

        [DisplayName("Ek Adres")]
        [StringLength(250)]
        public string AddressLine { get; set; }

        [DisplayName("İlçe")]
        [StringLength(100)]
        public string District { get; set; }

        [DisplayName("Şehir")]
        [StringLength(100)]
        public string CityName { get; set; }

        [DisplayName("Posta Kodu")]
        [StringLength(20)]
        public string PostalCode { get; set; }

        [DisplayName("Eyalet/Bölge")]
        [StringLength(100)]
        public string CountrySubentity { get; set; }

        [DisplayName("Ülke")]
        [StringLength(2)]
        public string CountryCode { get; set; }

        /// <summary>
        /// This class does not stop several addresses of one firm from all being marked default.
        /// </summary>
        [DisplayName("Varsayılan")]
        public bool IsDefault { get; set; } = false;

        [DisplayName("Durum")]
        public bool Status { get; set; } = true;

        public int? CompanyId { get; set; }
    }
}
