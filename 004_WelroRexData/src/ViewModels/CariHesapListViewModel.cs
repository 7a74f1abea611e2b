/*
 * Holds one row of the account list: code, definition, contact fields, active flag and balance.
 * BalanceAmount and BalanceDisplay are independent properties, and nothing here derives the text
 * from the number.
 */
namespace WelroRex.Data.ViewModels
{
    /// <summary>
    /// Cari Hesap listesi.
    /// </summary>
    public class CariHesapListViewModel
    {
        public int ID { get; set; }
        public int? CompanyId { get; set; }
        public string Code { get; set; }
        public string Definition { get; set; }
        public string ContactPerson { get; set; }
        public string GSM { get; set; }
        public string Email { get; set; }
        public bool Status { get; set; }
        public decimal BalanceAmount { get; set; }
        public string BalanceDisplay { get; set; }
    }
}
