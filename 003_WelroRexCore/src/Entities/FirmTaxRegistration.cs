/*
 * Records one tax registration of a firm for a country, in Bravatix_FirmTaxRegistrations. It holds
 * the VAT ID, the tax number, an optional start date and an active flag.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_FirmTaxRegistrations")]
    public class FirmTaxRegistration
    {
        public int ID { get; set; }
        public int FirmId { get; set; }

        [DisplayName("Ülke Kodu")]
        public string CountryCode { get; set; }

        [DisplayName("KDV Kimlik No")]
        public string VatId { get; set; }

        [DisplayName("Vergi No")]
        public string TaxNumber { get; set; }

        /// <summary>
        /// Null leaves the start date open.
        /// </summary>
        [DisplayName("Başlangıç")]
        public DateTime? ValidFrom { get; set; }

        [DisplayName("Aktif")]
        public bool IsActive { get; set; }
    }
}
