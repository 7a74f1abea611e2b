/*
 * Holds a bank account record: bank and branch names, branch code, account number, IBAN, currency,
 * status, description and a ledger account code.
 */
using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    public class Bank
    {
        public int ID { get; set; }

        /// <summary>
        /// DisplayName supplies the Turkish caption shown when a property is displayed through data
        /// binding; BranchId and CompanyId have none.
        /// </summary>
        [DisplayName("Banka Adı")]
        public string BankName { get; set; }
        [DisplayName("Şube Adı")]
        public string BranchName { get; set; }
        [DisplayName("Şube Kodu")]
        public string BranchCode { get; set; }
        [DisplayName("Hesap No")]
        public string AccountNumber { get; set; }
        [DisplayName("IBAN")]
        public string IBAN { get; set; }
        [DisplayName("Para Birimi")]
        public string Currency { get; set; }
        public int? BranchId { get; set; }
        [DisplayName("Durum")]
        public bool Status { get; set; }
        [DisplayName("Açıklama")]
        public string Description { get; set; }
        [DisplayName("Muhasebe Hesap Kodu")]
        public string AccountCode { get; set; }
        public int? CompanyId { get; set; }
    }
}
