/*
 * Holds one account of a chart of accounts per row, keyed by ID and tied to a required CompanyId.
 * The hierarchy is carried only by nullable ParentId and the Level number; no navigation property
 * ties a child to its parent row.
 */
using System;
using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Fully qualified because only System.ComponentModel is imported in this file.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.Table("Bravatix_ChartOfAccounts")]
    public class ChartOfAccount
    {
        public int ID { get; set; }

        [DisplayName("Hesap Kodu")]
        public string Code { get; set; }

        [DisplayName("Hesap Adı")]
        public string Name { get; set; }

        [DisplayName("Üst Hesap")]
        public int? ParentId { get; set; }

        /// <summary>
        /// AccountType, AccountGroup and Nature are bare ints with no enum type attached, so any
        /// int value fits.
        /// </summary>
        [DisplayName("Hesap Türü")]
        public int AccountType { get; set; }

        [DisplayName("Hesap Grubu")]
        public int AccountGroup { get; set; }

        [DisplayName("Seviye")]
        public int Level { get; set; }

        [DisplayName("Doğası")]
        public int Nature { get; set; }

        [DisplayName("İşlem Yapılabilir")]
        public bool IsPostable { get; set; }

        [DisplayName("Şirket")]
        public int CompanyId { get; set; }

        [DisplayName("Durum")]
        public bool Status { get; set; }

        [DisplayName("Oluşturma Tarihi")]
        public DateTime CreateDate { get; set; }

        [DisplayName("Güncelleme Tarihi")]
        public DateTime? UpdateDate { get; set; }
    }
}
