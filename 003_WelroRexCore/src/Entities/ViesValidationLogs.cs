/*
 * Records the outcome of one VAT ID check for a firm: the ID checked, whether it was valid, the
 * returned name and address, the time of the check, and the raw XML reply kept in ResponseXml.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_ViesValidationLogs")]
    public class ViesValidationLog
    {
        public int ID { get; set; }

        public int FirmId { get; set; }

        [DisplayName("KDV Kimlik No")]
        public string VatId { get; set; }

        [DisplayName("Geçerli")]
        public bool IsValid { get; set; }

        [DisplayName("Firma Adı")]
        public string CompanyName { get; set; }

        [DisplayName("Firma Adresi")]
        public string CompanyAddress { get; set; }

        [DisplayName("Doğrulama Tarihi")]
        public DateTime ValidationDate { get; set; }

        public string ResponseXml { get; set; }

        public int? CompanyId { get; set; }
    }
}
