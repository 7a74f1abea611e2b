/*
 * Collects the counts and errors from one regeneration of stock movement slips and formats them
 * into a multi-line summary. The created total is the sum of the four per-source counts.
 */
using System.Collections.Generic;
using System.Linq;

namespace WelroRex.Services.Interfaces
{
    /// <summary>
    /// Malzeme stok hareketleri yeniden oluşturma sonucu
    /// </summary>
    public class RegenerateResult
    {
        public int DeletedCount { get; set; }
        public int InvoiceCount { get; set; }
        public int CashMovementCount { get; set; }
        public int BankMovementCount { get; set; }
        public int ChequeCount { get; set; }
        /// <summary>
        /// Computed on each read, so for example 3 invoices, 2 cash, 1 bank and 0 cheques give 6.
        /// </summary>
        public int TotalCreated => InvoiceCount + CashMovementCount + BankMovementCount + ChequeCount;
        public List<string> Errors { get; set; } = new();

        public string GetSummary()
        {
            var summary = $"Silinen eski fiş: {DeletedCount}\n" +
                         $"Oluşturulan fiş: {TotalCreated}\n" +
                         $"  - Fatura: {InvoiceCount}\n" +
                         $"  - Kasa hareketi: {CashMovementCount}\n" +
                         $"  - Banka hareketi: {BankMovementCount}\n" +
                         $"  - Çek/Senet: {ChequeCount}";
            // Only the first 20 errors are listed, but the heading still shows the full count.
            if (Errors.Count > 0)
                summary += $"\n\nHatalar ({Errors.Count}):\n" + string.Join("\n", Errors.Take(20));
            return summary;
        }
    }
}
