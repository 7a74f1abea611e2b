/*
 * Builds double-entry journal slips from invoices, cash box movements, bank movements and cheques,
 * and deletes or rebuilds them. Each CreateFrom method checks the amount, picks account codes (the
 * firm's own AccountCode when it has one, otherwise a fixed default), turns them into
 * chart-of-accounts IDs through ResolveAccountId, and builds debit and credit lines. CreateEntry
 * then numbers the slip with GenerateEntryNumber and saves the header before its lines. Every
 * method works on a context supplied by the caller and saves through it. The source type stored on
 * each slip is 1 for invoices, 2 for cash, 3 for bank and 4 for cheques, which is what
 * DeleteBySource and the rebuild match on.
 */
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Helpers;
using WelroRex.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace WelroRex.Services
{
    /// <summary>
    /// Muhasebe fiş oluşturma ve yönetim servisi.
    /// Fatura, kasa, banka, çek hareketlerinden otomatik muhasebe fişi oluşturur.
    /// </summary>
    public class AccountingService : IAccountingService
    {
        private readonly string _connectionString;

        public AccountingService(string connectionString)
        {
            _connectionString = connectionString;
        }

        #region Yeniden Oluştur

        /// <summary>
        /// Deletes the company's active source-linked slips and recreates them from the current
        /// invoices, cash movements, bank movements and cheques, counting successes per kind. Any
        /// exception for a single record is caught and its message is added to Errors, so one bad
        /// record does not stop the others. Each new slip is saved as soon as it is created, so
        /// slips made before a later failure stay in the database.
        /// </summary>
        public RegenerateResult RegenerateAllJournalEntries(SuiteDbContext context, int companyId)
        {
            RegenerateResult result = new RegenerateResult();

            // Slips with SourceType 0 are excluded, so only slips produced from a source record
            // are deleted and rebuilt.
            List<JournalEntry> oldEntries = context.journalEntries
                .Where(e => e.CompanyId == companyId && e.Status == true && e.SourceType != 0)
                .ToList();

            foreach (JournalEntry entry in oldEntries)
            {
                List<JournalEntryLine> lines = context.journalEntryLines.Where(l => l.EntryId == entry.ID).ToList();
                context.journalEntryLines.RemoveRange(lines);
                context.SaveChanges(); // the lines first: the database deletes them with their slip too
                context.journalEntries.Remove(entry);
            }
            // Commits the removal of the last slip header, which the loop only marked for
            // deletion.
            context.SaveChanges();
            // Counts deleted slip headers, not lines.
            result.DeletedCount = oldEntries.Count;

            List<Invoice> invoices = context.invoices
                .Where(i => i.CompanyId == companyId && i.Status == true)
                .ToList();

            foreach (Invoice invoice in invoices)
            {
                try
                {
                    List<InvoiceDetail> details = context.invoiceDetails.Where(d => d.InvoiceId == invoice.ID).ToList();
                    // An invoice with no detail rows is skipped silently; it adds neither to
                    // InvoiceCount nor to Errors.
                    if (details.Count == 0) continue;

                    // Example: rows of 2 × 100 at VatRate 18 and 1 × 50 at VatRate 0 give subTotal
                    // 250, vatTotal 36 and grandTotal 286. Rows with a VatRate of 0 or below add
                    // no VAT.
                    decimal subTotal = details.Sum(d => d.Quantity * d.UnitPrice);
                    decimal vatTotal = details.Where(d => d.VatRate > 0).Sum(d => (d.Quantity * d.UnitPrice) * d.VatRate / 100);
                    decimal grandTotal = subTotal + vatTotal;

                    // A null result means the total was not positive, the invoice type was not
                    // recognised, or a required account could not be resolved.
                    int? entryId = CreateFromInvoice(context, invoice, details, subTotal, vatTotal, grandTotal);
                    if (entryId != null) { result.InvoiceCount++; }
                    else { result.Errors.Add("Fatura " + invoice.InvoiceNumber + ": Fiş oluşturulamadı (hesap kodu bulunamadı olabilir)"); }
                }
                catch (Exception ex)
                {
                    result.Errors.Add("Fatura " + invoice.InvoiceNumber + ": " + ex.Message);
                }
            }

            // Cash movements are loaded without a company filter. The cash box is looked up in the
            // active company, and when none matches, cashBox is null and CreateFromCashMovement
            // falls back to code 100.
            List<CashBoxMovement> cashMovements = context.cashBoxMovements.ToList();
            foreach (CashBoxMovement movement in cashMovements)
            {
                try
                {
                    CashBox cashBox = context.cashBoxes.FirstOrDefault(c => c.ID == movement.KasaId && c.CompanyId == MainForm.ActiveCompanyId);
                    int? entryId = CreateFromCashMovement(context, movement, cashBox, movement.FirmId);
                    if (entryId != null) { result.CashMovementCount++; }
                    else if (movement.Amount > 0) { result.Errors.Add(string.Format("Kasa hareketi #{0}: Fiş oluşturulamadı", movement.ID)); }
                }
                catch (Exception ex)
                {
                    result.Errors.Add(string.Format("Kasa hareketi #{0}: {1}", movement.ID, ex.Message));
                }
            }

            // Bank movements are restricted to the companyId argument, but the bank record is
            // looked up in the active company. A missing bank makes CreateFromBankMovement fall
            // back to code 102.
            List<BankMovement> bankMovements = context.bankMovements.Where(m => m.CompanyId == companyId).ToList();
            foreach (BankMovement movement in bankMovements)
            {
                try
                {
                    Bank bank = context.banks.FirstOrDefault(b => b.ID == movement.BankId && b.CompanyId == MainForm.ActiveCompanyId);
                    int? entryId = CreateFromBankMovement(context, movement, bank);
                    if (entryId != null) { result.BankMovementCount++; }
                    else if (movement.Amount > 0) { result.Errors.Add(string.Format("Banka hareketi #{0}: Fiş oluşturulamadı", movement.ID)); }
                }
                catch (Exception ex)
                {
                    result.Errors.Add(string.Format("Banka hareketi #{0}: {1}", movement.ID, ex.Message));
                }
            }

            // All cheques are loaded without a company filter. CreateFromCheque posts them to the
            // active company.
            List<Cheque> cheques = context.cheques.ToList();
            foreach (Cheque cheque in cheques)
            {
                try
                {
                    int? entryId = CreateFromCheque(context, cheque);
                    if (entryId != null) { result.ChequeCount++; }
                    else if (cheque.Amount > 0) { result.Errors.Add("Çek " + cheque.ChequeNumber + ": Fiş oluşturulamadı"); }
                }
                catch (Exception ex)
                {
                    result.Errors.Add("Çek " + cheque.ChequeNumber + ": " + ex.Message);
                }
            }

            return result;
        }

        #endregion

        #region Fatura Fişi

        /// <summary>
        /// The totals are taken from the caller as given and are not recomputed from details. The
        /// slip is written with entry type 1 and source type 1, keyed by the invoice ID.
        /// </summary>
        public int? CreateFromInvoice(SuiteDbContext context, Invoice invoice,
            List<InvoiceDetail> details, decimal subTotal, decimal vatTotal, decimal grandTotal)
        {
            if (grandTotal <= 0) return null;

            // Uses the invoice's company, then the active company, then 0 when both are null.
            int companyId = invoice.CompanyId ?? MainForm.ActiveCompanyId.GetValueOrDefault();
            // A return type counts only as a return, even if it is also a sales or purchase type,
            // so exactly one branch below runs.
            bool isSales = invoice.InvoiceType.IsSales() && !invoice.InvoiceType.IsReturn();
            bool isPurchase = invoice.InvoiceType.IsPurchase() && !invoice.InvoiceType.IsReturn();
            bool isReturn = invoice.InvoiceType.IsReturn();

            if (!isSales && !isPurchase && !isReturn) return null;

            string firmAccountCode = null;
            if (invoice.FirmId.HasValue)
            {
                // The firm's AccountCode lets the slip post to that firm's own ledger account; a
                // missing firm or code leaves null, so the defaults below apply.
                Firm firm = context.firms.FirstOrDefault(f => f.ID == invoice.FirmId.Value && f.CompanyId == MainForm.ActiveCompanyId);
                firmAccountCode = firm?.AccountCode;
            }

            List<JournalEntryLine> lines = new List<JournalEntryLine>();

            // Sales: debit the firm or 120 for the grand total, credit 600 for the net amount and
            // credit 391 for VAT. With 286/250/36 this gives a debit of 286 against credits of 250
            // + 36.
            if (isSales)
            {
                string debitAccountCode = firmAccountCode ?? "120";
                int? debitId = ResolveAccountId(context, debitAccountCode, companyId);
                // The firm or receivable line is required: without it no slip is created. A
                // missing 600 or 391 account only leaves that line out, and the slip is still
                // written with unequal TotalDebit and TotalCredit.
                if (!debitId.HasValue) return null;

                lines.Add(new JournalEntryLine { AccountId = debitId.Value, DebitAmount = grandTotal, CreditAmount = 0, Description = "Satış Faturası: " + invoice.InvoiceNumber, FirmId = invoice.FirmId });

                int? creditId = ResolveAccountId(context, "600", companyId);
                if (creditId.HasValue && subTotal > 0)
                {
                    lines.Add(new JournalEntryLine { AccountId = creditId.Value, DebitAmount = 0, CreditAmount = subTotal, Description = "Satış Faturası: " + invoice.InvoiceNumber });
                }

                if (vatTotal > 0)
                {
                    int? vatId = ResolveAccountId(context, "391", companyId);
                    if (vatId.HasValue) { lines.Add(new JournalEntryLine { AccountId = vatId.Value, DebitAmount = 0, CreditAmount = vatTotal, Description = "KDV - Satış Faturası: " + invoice.InvoiceNumber }); }
                }
            }
            else if (isPurchase)
            {
                // Purchase: debit 153 for the net amount, carrying the invoice's WarehouseId;
                // debit 191 for VAT; credit the firm or 320 for the grand total.
                int? debitId = ResolveAccountId(context, "153", companyId);
                if (debitId.HasValue && subTotal > 0)
                {
                    lines.Add(new JournalEntryLine { AccountId = debitId.Value, DebitAmount = subTotal, CreditAmount = 0, Description = "Alış Faturası: " + invoice.InvoiceNumber, WarehouseId = invoice.WarehouseId });
                }

                if (vatTotal > 0)
                {
                    int? vatId = ResolveAccountId(context, "191", companyId);
                    if (vatId.HasValue) { lines.Add(new JournalEntryLine { AccountId = vatId.Value, DebitAmount = vatTotal, CreditAmount = 0, Description = "KDV - Alış Faturası: " + invoice.InvoiceNumber }); }
                }

                string creditAccountCode = firmAccountCode ?? "320";
                int? creditId = ResolveAccountId(context, creditAccountCode, companyId);
                // The payable side is required; if it cannot be resolved, the lines built above
                // are discarded and nothing is saved.
                if (!creditId.HasValue) return null;

                lines.Add(new JournalEntryLine { AccountId = creditId.Value, DebitAmount = 0, CreditAmount = grandTotal, Description = "Alış Faturası: " + invoice.InvoiceNumber, FirmId = invoice.FirmId });
            }
            else if (isReturn)
            {
                // Every return uses this same pattern whatever its direction: credit the firm or
                // 120 for the grand total, debit 610 for the net amount and debit 391 for VAT.
                string debitAccountCode = firmAccountCode ?? "120";
                int? debitId = ResolveAccountId(context, debitAccountCode, companyId);
                if (!debitId.HasValue) return null;

                lines.Add(new JournalEntryLine { AccountId = debitId.Value, DebitAmount = 0, CreditAmount = grandTotal, Description = "İade Faturası: " + invoice.InvoiceNumber, FirmId = invoice.FirmId });

                int? returnAccountId = ResolveAccountId(context, "610", companyId);
                if (returnAccountId.HasValue && subTotal > 0)
                {
                    lines.Add(new JournalEntryLine { AccountId = returnAccountId.Value, DebitAmount = subTotal, CreditAmount = 0, Description = "İade Faturası: " + invoice.InvoiceNumber });
                }

                if (vatTotal > 0)
                {
                    int? vatId = ResolveAccountId(context, "391", companyId);
                    if (vatId.HasValue) { lines.Add(new JournalEntryLine { AccountId = vatId.Value, DebitAmount = vatTotal, CreditAmount = 0, Description = "KDV - İade Faturası: " + invoice.InvoiceNumber }); }
                }
            }

            if (lines.Count == 0) return null;

            string entryTypeLabel = isSales ? "Satış" : isPurchase ? "Alış" : "İade";

            return CreateEntry(context, companyId, invoice.InvoiceDate, 1,
                entryTypeLabel + " Faturası: " + invoice.InvoiceNumber,
                1, invoice.ID, lines);
        }

        #endregion

        #region Kasa Hareketi Fişi

        /// <summary>
        /// A MovementType of 1 is a receipt: debit cash and credit the firm or 120. Any other value
        /// is a payment: debit the firm or 320 and credit cash. The company is always the active
        /// company. The slip is written with entry type 2 for a receipt or 3 for a payment, and
        /// source type 2.
        /// </summary>
        public int? CreateFromCashMovement(SuiteDbContext context, CashBoxMovement movement, CashBox cashBox, int? firmId)
        {
            if (movement.Amount <= 0) return null;

            int companyId = MainForm.ActiveCompanyId.GetValueOrDefault();
            // Uses the cash box's own account code, or 100 when there is no cash box or it has no
            // code.
            string cashAccountCode = cashBox?.AccountCode ?? "100";
            int? cashAccountId = ResolveAccountId(context, cashAccountCode, companyId);
            if (!cashAccountId.HasValue) return null;

            string firmAccountCode = null;
            if (firmId.HasValue)
            {
                Firm firm = context.firms.FirstOrDefault(f => f.ID == firmId.Value && f.CompanyId == MainForm.ActiveCompanyId);
                firmAccountCode = firm?.AccountCode;
            }

            List<JournalEntryLine> lines = new List<JournalEntryLine>();
            bool isReceipt = movement.MovementType == 1;

            if (isReceipt)
            {
                lines.Add(new JournalEntryLine { AccountId = cashAccountId.Value, DebitAmount = movement.Amount, CreditAmount = 0, Description = movement.Description ?? "Kasa Tahsilat" });

                string otherCode = firmAccountCode ?? "120";
                int? otherId = ResolveAccountId(context, otherCode, companyId);
                if (otherId.HasValue)
                {
                    lines.Add(new JournalEntryLine { AccountId = otherId.Value, DebitAmount = 0, CreditAmount = movement.Amount, Description = movement.Description ?? "Kasa Tahsilat", FirmId = firmId });
                }
            }
            else
            {
                string otherCode = firmAccountCode ?? "320";
                int? otherId = ResolveAccountId(context, otherCode, companyId);
                if (otherId.HasValue)
                {
                    lines.Add(new JournalEntryLine { AccountId = otherId.Value, DebitAmount = movement.Amount, CreditAmount = 0, Description = movement.Description ?? "Kasa Ödeme", FirmId = firmId });
                }

                lines.Add(new JournalEntryLine { AccountId = cashAccountId.Value, DebitAmount = 0, CreditAmount = movement.Amount, Description = movement.Description ?? "Kasa Ödeme" });
            }

            // Both sides are required. If the counter account is unresolved, only the cash line
            // exists, null is returned and nothing is saved.
            if (lines.Count < 2) return null;

            // The movement's Description, when present, becomes the slip description; otherwise a
            // fixed receipt or payment text is used.
            return CreateEntry(context, companyId, movement.MovementDate,
                isReceipt ? 2 : 3,
                movement.Description ?? (isReceipt ? "Kasa Tahsilat" : "Kasa Ödeme"),
                2, movement.ID, lines);
        }

        #endregion

        #region Banka Hareketi Fişi

        /// <summary>
        /// Mirrors CreateFromCashMovement for bank accounts, defaulting to code 102 and writing
        /// source type 3. The company comes from movement.CompanyId, while the firm is still looked
        /// up in the active company.
        /// </summary>
        public int? CreateFromBankMovement(SuiteDbContext context, BankMovement movement, Bank bank)
        {
            if (movement.Amount <= 0) return null;

            int companyId = movement.CompanyId;
            string bankAccountCode = bank?.AccountCode ?? "102";
            int? bankAccountId = ResolveAccountId(context, bankAccountCode, companyId);
            if (!bankAccountId.HasValue) return null;

            string firmAccountCode = null;
            if (movement.FirmId.HasValue)
            {
                Firm firm = context.firms.FirstOrDefault(f => f.ID == movement.FirmId.Value && f.CompanyId == MainForm.ActiveCompanyId);
                firmAccountCode = firm?.AccountCode;
            }

            List<JournalEntryLine> lines = new List<JournalEntryLine>();
            bool isReceipt = movement.MovementType == 1;

            if (isReceipt)
            {
                lines.Add(new JournalEntryLine { AccountId = bankAccountId.Value, DebitAmount = movement.Amount, CreditAmount = 0, Description = movement.Description ?? "Banka Tahsilat" });

                string otherCode = firmAccountCode ?? "120";
                int? otherId = ResolveAccountId(context, otherCode, companyId);
                if (otherId.HasValue)
                {
                    lines.Add(new JournalEntryLine { AccountId = otherId.Value, DebitAmount = 0, CreditAmount = movement.Amount, Description = movement.Description ?? "Banka Tahsilat", FirmId = movement.FirmId });
                }
            }
            else
            {
                string otherCode = firmAccountCode ?? "320";
                int? otherId = ResolveAccountId(context, otherCode, companyId);
                if (otherId.HasValue)
                {
                    lines.Add(new JournalEntryLine { AccountId = otherId.Value, DebitAmount = movement.Amount, CreditAmount = 0, Description = movement.Description ?? "Banka Ödeme", FirmId = movement.FirmId });
                }

                lines.Add(new JournalEntryLine { AccountId = bankAccountId.Value, DebitAmount = 0, CreditAmount = movement.Amount, Description = movement.Description ?? "Banka Ödeme" });
            }

            // As with cash, a slip is only written when both the bank line and the counter line
            // exist.
            if (lines.Count < 2) return null;

            return CreateEntry(context, companyId, movement.MovementDate,
                isReceipt ? 2 : 3,
                movement.Description ?? (isReceipt ? "Banka Tahsilat" : "Banka Ödeme"),
                3, movement.ID, lines);
        }

        #endregion

        #region Çek Fişi

        /// <summary>
        /// A ChequeType of 1 is a received cheque: debit 101 and credit the firm or 120. Any other
        /// value is an issued cheque: debit the firm or 320 and credit 103. The slip is dated by
        /// IssueDate and written with entry type 1 and source type 4.
        /// </summary>
        public int? CreateFromCheque(SuiteDbContext context, Cheque cheque)
        {
            if (cheque.Amount <= 0) return null;

            int companyId = MainForm.ActiveCompanyId.GetValueOrDefault();
            bool isReceived = cheque.ChequeType == 1;

            string firmAccountCode = null;
            if (cheque.FirmId.HasValue)
            {
                Firm firm = context.firms.FirstOrDefault(f => f.ID == cheque.FirmId.Value && f.CompanyId == MainForm.ActiveCompanyId);
                firmAccountCode = firm?.AccountCode;
            }

            List<JournalEntryLine> lines = new List<JournalEntryLine>();

            if (isReceived)
            {
                int? portfolioId = ResolveAccountId(context, "101", companyId);
                // Without account 101 no slip is made for a received cheque, even if the firm side
                // could be resolved.
                if (!portfolioId.HasValue) return null;

                lines.Add(new JournalEntryLine { AccountId = portfolioId.Value, DebitAmount = cheque.Amount, CreditAmount = 0, Description = "Alınan Çek: " + cheque.ChequeNumber });

                string otherCode = firmAccountCode ?? "120";
                int? otherId = ResolveAccountId(context, otherCode, companyId);
                if (otherId.HasValue)
                {
                    lines.Add(new JournalEntryLine { AccountId = otherId.Value, DebitAmount = 0, CreditAmount = cheque.Amount, Description = "Alınan Çek: " + cheque.ChequeNumber, FirmId = cheque.FirmId });
                }
            }
            else
            {
                // The counter line is built before account 103 is resolved; if 103 is missing, the
                // method returns null and the built line is discarded unsaved.
                string otherCode = firmAccountCode ?? "320";
                int? otherId = ResolveAccountId(context, otherCode, companyId);
                if (otherId.HasValue)
                {
                    lines.Add(new JournalEntryLine { AccountId = otherId.Value, DebitAmount = cheque.Amount, CreditAmount = 0, Description = "Verilen Çek: " + cheque.ChequeNumber, FirmId = cheque.FirmId });
                }

                int? issuedId = ResolveAccountId(context, "103", companyId);
                if (!issuedId.HasValue) return null;

                lines.Add(new JournalEntryLine { AccountId = issuedId.Value, DebitAmount = 0, CreditAmount = cheque.Amount, Description = "Verilen Çek: " + cheque.ChequeNumber });
            }

            // On the received side, this rejects a slip whose firm or 120 account was not found.
            if (lines.Count < 2) return null;

            return CreateEntry(context, companyId, cheque.IssueDate, 1,
                (isReceived ? "Alınan" : "Verilen") + " Çek: " + cheque.ChequeNumber,
                4, cheque.ID, lines);
        }

        #endregion

        #region Silme

        /// <summary>
        /// Removes active slips in the active company that came from the given source record. Lines
        /// are deleted and saved per slip, but the header removals stay pending in the context
        /// until the caller's next SaveChanges.
        /// </summary>
        public void DeleteBySource(SuiteDbContext context, JournalSourceType sourceType, int sourceId)
        {
            int companyId = MainForm.ActiveCompanyId.GetValueOrDefault();

            // The enum is compared as an int, so its values must match the source type numbers the
            // CreateFrom methods pass to CreateEntry (1 to 4).
            List<JournalEntry> entries = context.journalEntries
                .Where(e => e.SourceType == (int)sourceType && e.SourceId == sourceId && e.CompanyId == companyId && e.Status == true)
                .ToList();

            foreach (JournalEntry entry in entries)
            {
                List<JournalEntryLine> lines = context.journalEntryLines.Where(l => l.EntryId == entry.ID).ToList();
                context.journalEntryLines.RemoveRange(lines);
                context.SaveChanges(); // the lines first: the database deletes them with their slip too
                context.journalEntries.Remove(entry);
            }
        }

        #endregion

        #region Yardımcı Metodlar

        /// <summary>
        /// First looks for an active account with exactly this code, with no IsPostable check.
        /// Otherwise it takes the first active postable child whose code starts with the code plus
        /// a dot, ordered by code as text. Example: with no "120" account but "120.01" and "120.02"
        /// present, "120.01" is used. A blank code returns null without logging; an unmatched code
        /// logs a warning and returns null.
        /// </summary>
        private int? ResolveAccountId(SuiteDbContext context, string accountCode, int companyId)
        {
            if (string.IsNullOrWhiteSpace(accountCode)) return null;

            ChartOfAccount account = context.chartOfAccounts
                .FirstOrDefault(a => a.Code == accountCode && a.CompanyId == companyId && a.Status);

            if (account == null)
            {
                account = context.chartOfAccounts
                    .Where(a => a.Code.StartsWith(accountCode + ".") && a.CompanyId == companyId && a.Status && a.IsPostable)
                    .OrderBy(a => a.Code)
                    .FirstOrDefault();
            }

            if (account == null)
            {
                AppLogger.Warning("Accounting", string.Format("Hesap kodu bulunamadı: {0} (CompanyId: {1})", accountCode, companyId));
            }

            return account?.ID;
        }

        /// <summary>
        /// Numbers slips as MUH-{year}-NNNNNN per company and year. Example: if the highest
        /// existing number for year Y is MUH-Y-000041, the result is MUH-Y-000042. The search
        /// ignores Status, so numbers of inactive slips are also counted.
        /// </summary>
        private string GenerateEntryNumber(SuiteDbContext context, int companyId, DateTime entryDate)
        {
            int year = entryDate.Year;
            string prefix = string.Format("MUH-{0}-", year);

            // Taking the maximum as text works because the sequence is zero-padded to six digits
            // by the D6 format below.
            string lastNumber = context.journalEntries
                .Where(e => e.CompanyId == companyId && e.EntryNumber.StartsWith(prefix))
                .OrderByDescending(e => e.EntryNumber)
                .Select(e => e.EntryNumber)
                .FirstOrDefault();

            int nextSeq = 1;
            if (lastNumber != null)
            {
                string seqStr = lastNumber.Substring(prefix.Length);
                int parsed;
                // A suffix that does not parse as an integer, like the case with no earlier
                // number, restarts the sequence at 1.
                if (int.TryParse(seqStr, out parsed))
                {
                    nextSeq = parsed + 1;
                }
            }

            return string.Format("{0}{1:D6}", prefix, nextSeq);
        }

        /// <summary>
        /// Writes a slip header with totals summed from the lines, marks it approved and records
        /// the active user, then attaches and saves the lines. The JournalEntryLine objects passed
        /// in are changed in place and added to the context.
        /// </summary>
        private int? CreateEntry(SuiteDbContext context, int companyId, DateTime entryDate,
            int entryType, string description, int sourceType, int sourceId, List<JournalEntryLine> lines)
        {
            decimal totalDebit = lines.Sum(l => l.DebitAmount);
            decimal totalCredit = lines.Sum(l => l.CreditAmount);

            JournalEntry entry = new JournalEntry
            {
                EntryNumber = GenerateEntryNumber(context, companyId, entryDate),
                EntryDate = entryDate,
                EntryType = entryType,
                Description = description,
                SourceType = sourceType,
                SourceId = sourceId,
                TotalDebit = totalDebit,
                TotalCredit = totalCredit,
                IsApproved = true,
                CompanyId = companyId,
                Status = true,
                CreateDate = DateTime.Now,
                CreatedBy = MainForm.ActiveUserLogin
            };

            context.journalEntries.Add(entry);
            // The header is saved first so that entry.ID holds the database key before the lines
            // are linked to it.
            context.SaveChanges();

            foreach (JournalEntryLine line in lines)
            {
                // Each line gets the new header's ID here; the lines built by the CreateFrom
                // methods do not set EntryId themselves.
                line.EntryId = entry.ID;
                context.journalEntryLines.Add(line);
            }
            context.SaveChanges();

            // The callers return this ID, and a non-null value is what the rebuild counts as
            // success.
            return entry.ID;
        }

        #endregion
    }
}
