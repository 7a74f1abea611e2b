/*
 * A user login account with username, password, full name, active flag, creation and update times,
 * and a language setting.
 */
using System;
using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    public class UserAccount
    {
        public int ID { get; set; }

        [DisplayName("Kullanıcı Adı")]
        public string Username { get; set; }

        [DisplayName("Şifre")]
        public string Password { get; set; }

        [DisplayName("Ad Soyad")]
        public string FullName { get; set; }

        [DisplayName("Aktif")]
        public bool IsActive { get; set; }

        [DisplayName("Oluşturma")]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// Nullable, unlike CreateDate.
        /// </summary>
        [DisplayName("Güncelleme")]
        public DateTime? UpdateDate { get; set; }

        /// <summary>
        /// Defaults to "tr" for accounts created in code without a language.
        /// </summary>
        public string Language { get; set; } = "tr";
    }
}
