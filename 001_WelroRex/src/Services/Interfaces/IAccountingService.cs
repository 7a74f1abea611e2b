using WelroRex.Core.Entities;
using WelroRex.Data;
using System.Collections.Generic;

namespace WelroRex.Services.Interfaces
{
    /// <summary>
    /// Muhasebe yevmiye fisi (JournalEntry) otomatik olusturma servisi.
    /// </summary>
    public interface IAccountingService
    {
        /// <summary>Fatura → Tahsilat/Odeme/Satis/Alis (faturanin kendisi)</summary>
        int? CreateFromInvoice(SuiteDbContext context, Invoice invoice,
            List<InvoiceDetail> details, decimal subTotal, decimal vatTotal, decimal grandTotal);

        /// <summary>Kasa hareketi → Kasa/Kasa muhasebe kaydi</summary>
        int? CreateFromCashMovement(SuiteDbContext context, CashBoxMovement movement,
            CashBox cashBox, int? firmId);

        /// <summary>Banka hareketi → Banka/Banka muhasebe kaydi</summary>
        int? CreateFromBankMovement(SuiteDbContext context, BankMovement movement,
            Bank bank);

        /// <summary>Cek → Cek hesabi muhasebe kaydi</summary>
        int? CreateFromCheque(SuiteDbContext context, Cheque cheque);

        /// <summary>Source document silinince iliskili yevmiye fisini de sil.</summary>
        void DeleteBySource(SuiteDbContext context, JournalSourceType sourceType, int sourceId);

        /// <summary>
        /// Firmanin faturalarini yeniden islet — eksik yevmiye
        /// fisi olanlari olustur.
        /// </summary>
        RegenerateResult RegenerateAllJournalEntries(SuiteDbContext context, int companyId);
    }
}
