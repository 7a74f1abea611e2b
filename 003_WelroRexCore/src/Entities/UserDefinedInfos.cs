/*
 * A user-defined code with description, tied to an EntityType and optionally a company, with
 * active and deleted flags and timestamps; UserDefinedInfoAssignment attaches it to entities by
 * Id.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace WelroRex.Core.Entities
{
    public class UserDefinedInfo
    {
        public int Id { get; set; }

        [DisplayName("Kod"), MaxLength(50)]
        public string Code { get; set; }

        [DisplayName("Açıklama"), MaxLength(200)]
        public string Description { get; set; }

        [DisplayName("Kart Tipi")]
        public int EntityType { get; set; }

        [DisplayName("Aktif")]
        public bool IsActive { get; set; }

        [DisplayName("Oluşturma Tarihi")]
        public DateTime CreatedDate { get; set; }

        [DisplayName("Güncelleme Tarihi")]
        public DateTime? UpdatedDate { get; set; }

        /// <summary>
        /// A separate flag from IsActive, so a record can be marked deleted while its row remains.
        /// </summary>
        [DisplayName("Silindi")]
        public bool IsDeleted { get; set; }

        public int? CompanyId { get; set; }
    }
}
