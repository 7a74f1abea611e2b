using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Keyed by the two-letter Code instead of an identity ID. DatabaseGeneratedOption.None means
    /// every insert must supply the code, and a repeated code collides on the key.
    /// </summary>
    [Table("Bravatix_Countries")]
    public class Country
    {
        /// <summary>ISO 3166-1 alpha-2 ülke kodu (TR, US, DE vb.)</summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [StringLength(2)]
        [DisplayName("Ülke Kodu")]
        public string Code { get; set; }

        /// <summary>
        /// Name is limited to 100 characters, the same as NameEn.
        /// </summary>
        [DisplayName("Ülke Adı")]
        [StringLength(100)]
        public string Name { get; set; }

        /// <summary>İngilizce adı</summary>
        [DisplayName("Country Name")]
        [StringLength(100)]
        public string NameEn { get; set; }

        /// <summary>Uluslararası telefon kodu (+90, +1, +49 vb.)</summary>
        [DisplayName("Telefon Kodu")]
        [StringLength(10)]
        public string PhoneCode { get; set; }

        /// <summary>ISO 3166-1 alpha-3 kod (TUR, USA, DEU)</summary>
        [StringLength(3)]
        public string Alpha3 { get; set; }

        /// <summary>AB üyesi mi?</summary>
        [DisplayName("AB Üyesi")]
        public bool IsEU { get; set; }
    }
}
