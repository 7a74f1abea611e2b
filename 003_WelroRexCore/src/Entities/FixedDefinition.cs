/*
 * A general lookup entry with a code and a name, grouped by an integer Type. It has active,
 * default and deleted flags plus creation and update dates.
 */
using System;
using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    public class FixedDefinition
    {
        public int Id { get; set; }

        [DisplayName("Kod")]
        public string Code { get; set; }

        [DisplayName("Ad")]
        public string Name { get; set; }

        /// <summary>
        /// A plain int, so this class does not limit which type values are valid.
        /// </summary>
        [DisplayName("Tip")]
        public int Type { get; set; }

        [DisplayName("Aktif")]
        public bool IsActive { get; set; }

        [DisplayName("Oluşturma Tarihi")]
        public DateTime CreatedDate { get; set; }

        [DisplayName("Güncelleme Tarihi")]
        public DateTime? UpdatedDate { get; set; }

        [DisplayName("Silindi")]
        public bool IsDeleted { get; set; }

        [DisplayName("Varsayılan")]
        public bool IsDefault { get; set; }
    }
}
