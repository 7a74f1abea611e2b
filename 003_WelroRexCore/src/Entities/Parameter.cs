/*
 * Maps one named system setting onto Bravatix_Parameters. Each setting is identified by a required
 * Code of up to 50 characters and can be placed in a Group.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Sistem parametreleri tablosu
    /// </summary>
    [Table("Bravatix_Parameters")]
    public class Parameter
    {
        [Key]
        public int ID { get; set; }
        
        [DisplayName("Parametre Kodu")]
        [Required]
        [MaxLength(50)]
        public string Code { get; set; }
        
        [DisplayName("Parametre Adı")]
        [MaxLength(100)]
        public string Name { get; set; }
        
        /// <summary>
        /// Value is always stored as text of up to 500 characters; this class does no conversion
        /// according to DataType.
        /// </summary>
        [DisplayName("Değer")]
        [MaxLength(500)]
        public string Value { get; set; }
        
        [DisplayName("Açıklama")]
        [MaxLength(500)]
        public string Description { get; set; }
        
        [DisplayName("Veri Tipi")]
        [MaxLength(20)]
        public string DataType { get; set; } // String, Int, Decimal, Boolean, DateTime
        
        [DisplayName("Grup")]
        [MaxLength(50)]
        public string Group { get; set; }
        
        /// <summary>
        /// Defaults to true.
        /// </summary>
        [DisplayName("Aktif")]
        public bool IsActive { get; set; } = true;
        
        /// <summary>
        /// Set from the local clock when the object is built; UpdatedDate stays null until it is
        /// set.
        /// </summary>
        [DisplayName("Oluşturma Tarihi")]
        public DateTime CreatedDate { get; set; } = DateTime.Now;
        
        [DisplayName("Güncelleme Tarihi")]
        public DateTime? UpdatedDate { get; set; }
    }
}
