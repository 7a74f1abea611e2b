/*
 * Describes a company record with a code, name, active flag and regional defaults for tax mode,
 * country and currency.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_Companies")]
    public class Company
    {
        public int ID { get; set; }

        [DisplayName("Kod")]
        public string Code { get; set; }
        
        [DisplayName("Şirket Adı")]
        public string Name { get; set; }

        [DisplayName("Aktif")]
        public bool IsActive { get; set; }
        
        [DisplayName("Oluşturma")]
        public DateTime CreateDate { get; set; }

        [DisplayName("Güncelleme")]
        public DateTime? UpdateDate { get; set; }

        [DisplayName("Vergi Modu")]
        public string TaxMode { get; set; }

        [DisplayName("Ülke Kodu")]
        public string CountryCode { get; set; }

        [DisplayName("Para Birimi")]
        public string CurrencyCode { get; set; }

        /// <summary>
        /// Seeds a new company as active, with TR tax mode, TR country and TRY currency. When EF
        /// loads a row, stored values overwrite these after the constructor runs. CreateDate is not
        /// set here and stays DateTime.MinValue unless assigned.
        /// </summary>
        public Company()
        {
            IsActive = true;
            TaxMode = "TR";
            CountryCode = "TR";
            CurrencyCode = "TRY";
        }
    }
}
