/*
 * Maps a representative record in Bravatix_Representatives: code, full name, phone, mobile and
 * e-mail contacts, an optional commission percentage, a status flag, company scope and create and
 * update audit fields.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_Representatives")]
    public class Representative
    {
        public int ID { get; set; }

        [DisplayName("Kod")]
        public string Code { get; set; }

        [DisplayName("Ad Soyad")]
        public string Name { get; set; }

        [DisplayName("Telefon")]
        public string Phone { get; set; }

        [DisplayName("GSM")]
        public string GSM { get; set; }

        [DisplayName("E-Mail")]
        public string Email { get; set; }

        /// <summary>
        /// Held as a percentage per its display name, so 5 means five percent; null when no
        /// commission is set.
        /// </summary>
        [DisplayName("Komisyon Oranı (%)")]
        public decimal? CommissionRate { get; set; }

        [DisplayName("Açıklama")]
        public string Description { get; set; }

        [DisplayName("Durum")]
        public bool Status { get; set; }

        [DisplayName("Şirket")]
        public int? CompanyId { get; set; }

        [DisplayName("Oluşturma Tarihi")]
        public DateTime CreateDate { get; set; }

        [DisplayName("Oluşturan")]
        public string CreatedBy { get; set; }

        /// <summary>
        /// UpdateDate is nullable, while CreateDate has no default here and must be set by the
        /// caller.
        /// </summary>
        [DisplayName("Güncelleme Tarihi")]
        public DateTime? UpdateDate { get; set; }

        [DisplayName("Güncelleyen")]
        public string UpdatedBy { get; set; }
    }
}
