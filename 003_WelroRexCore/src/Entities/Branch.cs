/*
 * Describes a company branch with code, name and active flag, mapped to a named table.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_Branches")]
    public class Branch
    {
        [Key]
        public int ID { get; set; }

        [DisplayName("Şirket")]
        public int CompanyId { get; set; }

        [DisplayName("Şube Kodu")]
        public string Code { get; set; }

        [DisplayName("Şube Adı")]
        public string Name { get; set; }

        [DisplayName("Aktif")]
        public bool IsActive { get; set; }

        public DateTime CreateDate { get; set; }

        public DateTime? UpdateDate { get; set; }

        /// <summary>
        /// New instances start active and are stamped with the local time from DateTime.Now;
        /// UpdateDate stays null until it is assigned.
        /// </summary>
        public Branch()
        {
            IsActive = true;
            CreateDate = DateTime.Now;
        }
    }
}
