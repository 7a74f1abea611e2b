/*
 * Holds one company's connection settings for an e-document provider. These are an active flag,
 * environment type, service URL, login credentials, sender identifier with its two aliases, and
 * provider type.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// E-belge entegratör sağlayıcı ayarları
    /// </summary>
    [Table("Bravatix_EDocumentProviderSettings")]
    public class EDocumentProviderSetting
    {
        public int ID { get; set; }

        /// <summary>
        /// Required here, unlike the nullable CompanyId on most neighbouring entities, so every row
        /// belongs to a company.
        /// </summary>
        [DisplayName("Şirket")]
        public int CompanyId { get; set; }

        [DisplayName("Aktif")]
        public bool IsActive { get; set; }

        [DisplayName("Ortam")]
        public string EnvironmentType { get; set; }

        [DisplayName("Servis URL")]
        public string ServiceUrl { get; set; }

        [DisplayName("Kullanıcı")]
        public string UserName { get; set; }

        [DisplayName("Şifre")]
        public string Password { get; set; }

        [DisplayName("Gönderici VKN/TCKN")]
        public string SenderIdentifier { get; set; }

        [DisplayName("Gönderici PK Alias")]
        public string SenderPkAlias { get; set; }

        [DisplayName("Gönderici GB Alias")]
        public string SenderGbAlias { get; set; }

        [DisplayName("Sağlayıcı Tipi")]
        public string ProviderType { get; set; }

        /// <summary>
        /// Non-nullable, so a row always carries an update time, DateTime.MinValue if never set.
        /// </summary>
        [DisplayName("Son Güncelleme")]
        public DateTime UpdateDate { get; set; }
    }
}
