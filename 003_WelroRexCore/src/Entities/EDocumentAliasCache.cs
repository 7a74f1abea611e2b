/*
 * Caches, per tax identifier and document type, the alias under which a party is registered,
 * together with title, unit, registration time and an active flag. LastSyncDate records when the
 * row was last synchronised.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// E-belge alias cache entity — VKN/TCKN'nın hangi alias'ta kayıtlı olduğunu tutar
    /// </summary>
    [Table("Bravatix_EDocumentAliasCaches")]
    public class EDocumentAliasCache
    {
        public int ID { get; set; }

        [DisplayName("VKN")]
        public string Vkn { get; set; }

        /// <summary>
        /// A string, not the DocumentType enum declared in this namespace.
        /// </summary>
        [DisplayName("Belge Türü")]
        public string DocumentType { get; set; }

        [DisplayName("Alias Türü")]
        public string AliasType { get; set; }

        [DisplayName("Alias")]
        public string Alias { get; set; }

        [DisplayName("Ünvan")]
        public string Title { get; set; }

        [DisplayName("Birim")]
        public string Unit { get; set; }

        [DisplayName("Kayıt Tarihi")]
        public DateTime? RegisterTime { get; set; }

        [DisplayName("Aktif")]
        public bool IsActive { get; set; }

        /// <summary>
        /// Non-nullable, unlike RegisterTime, so every cached row carries a sync time.
        /// </summary>
        [DisplayName("Son Senkron")]
        public DateTime LastSyncDate { get; set; }

        public int? CompanyId { get; set; }
    }
}
