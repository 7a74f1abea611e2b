/*
 * Manages a company's fiscal years: it creates a year with twelve monthly periods, closes and
 * reopens those periods in strict order, and answers whether a date falls in an open period.
 * Year-end closing posts a closing journal entry that zeroes the account types 4 and 5, moving
 * their net to the first active 590 account. It then posts an opening entry dated the next day
 * that carries forward the balances of types 1 to 3. The year goes from Open to Closing to Closed,
 * and periods and the year hold ClosedDate and ClosedBy only while closed. A closing that fails
 * part way is undone, and a finished one can be reverted, which also reopens every period.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using WelroRex.Core.Entities;
using WelroRex.Core.Interfaces;
using WelroRex.Data;

namespace WelroRex.Business.Services
{
    public static class FiscalYearService
    {
        /// <summary>
        /// Creates the year and its periods under one context, with two saves. Without start and
        /// end dates the year runs from 1 January to 31 December, and the name is built from the
        /// year number. A second call for the same company and year throws before anything is
        /// written.
        /// </summary>
        public static FiscalYear CreateFiscalYear(string connectionString, int year, int companyId, string createdBy,
            string name = null, DateTime? startDate = null, DateTime? endDate = null)
        {
            using (var ctx = new SuiteDbContext(connectionString))
            {
                var existing = ctx.fiscalYears.FirstOrDefault(f => f.Year == year && f.CompanyId == companyId);
                if (existing != null)
                    throw new InvalidOperationException($"{year} yılı için mali yıl zaten tanımlı.");

                var fiscalYear = new FiscalYear
                {
                    Year = year,
                    Name = name ?? $"{year} Mali Yılı",
                    StartDate = startDate ?? new DateTime(year, 1, 1),
                    EndDate = endDate ?? new DateTime(year, 12, 31),
                    Status = FiscalYearStatus.Open,
                    CompanyId = companyId,
                    CreatedDate = DateTime.Now,
                    CreatedBy = createdBy
                };

                ctx.fiscalYears.Add(fiscalYear);
                // The first save assigns fiscalYear.ID, which each period below needs as its
                // FiscalYearId.
                ctx.SaveChanges();

                // Create 12 accounting periods, month by month from the fiscal year's start
                string[] monthNames = { "Ocak", "Şubat", "Mart", "Nisan", "Mayıs", "Haziran", "Temmuz", "Ağustos", "Eylül", "Ekim", "Kasım", "Aralık" };
                for (int m = 1; m <= 12; m++)
                {
                    // Period dates come only from StartDate, so the periods always cover twelve
                    // months from it whatever EndDate was given. For example, a start of 1 July
                    // 2024 gives period 1 from 1 to 31 July 2024 and period 12 from 1 to 30 June
                    // 2025.
                    var periodStart = fiscalYear.StartDate.AddMonths(m - 1);
                    var period = new FiscalPeriod
                    {
                        FiscalYearId = fiscalYear.ID,
                        PeriodNumber = m,
                        Name = $"{monthNames[periodStart.Month - 1]} {periodStart.Year}",
                        StartDate = periodStart,
                        EndDate = periodStart.AddMonths(1).AddDays(-1),
                        Status = FiscalPeriodStatus.Open,
                        CompanyId = companyId
                    };
                    ctx.fiscalPeriods.Add(period);
                }

                ctx.SaveChanges();
                return fiscalYear;
            }
        }

        /// <summary>
        /// Closing is sequential within a year: period 3 can be closed only after periods 1 and 2
        /// are closed. Closing an already closed period throws instead of doing nothing.
        /// </summary>
        public static void ClosePeriod(string connectionString, int periodId, string closedBy)
        {
            using (var ctx = new SuiteDbContext(connectionString))
            {
                var period = ctx.fiscalPeriods.Find(periodId);
                if (period == null)
                    throw new InvalidOperationException("Dönem bulunamadı.");

                if (period.Status == FiscalPeriodStatus.Closed)
                    throw new InvalidOperationException("Bu dönem zaten kapalı.");

                var previousOpen = ctx.fiscalPeriods
                    .Any(p => p.FiscalYearId == period.FiscalYearId
                           && p.PeriodNumber < period.PeriodNumber
                           && p.Status == FiscalPeriodStatus.Open);

                if (previousOpen)
                    throw new InvalidOperationException("Önceki dönemler kapatılmadan bu dönem kapatılamaz.");

                period.Status = FiscalPeriodStatus.Closed;
                period.ClosedDate = DateTime.Now;
                period.ClosedBy = closedBy;
                ctx.SaveChanges();
            }
        }

        /// <summary>
        /// Reopening works in reverse order, so only the latest closed period of a year can be
        /// reopened. The check on the year's status comes before the check that returns early, so a
        /// period of a year in Closing or Closed status throws even if the period is already open.
        /// A period whose year row is missing passes that check.
        /// </summary>
        public static void ReopenPeriod(string connectionString, int periodId)
        {
            using (var ctx = new SuiteDbContext(connectionString))
            {
                var period = ctx.fiscalPeriods.Find(periodId);
                if (period == null)
                    throw new InvalidOperationException("Dönem bulunamadı.");

                var fiscalYear = ctx.fiscalYears.Find(period.FiscalYearId);
                if (fiscalYear != null && fiscalYear.Status != FiscalYearStatus.Open)
                    throw new InvalidOperationException("Yıl sonu kapanışı yapılmış mali yılın dönemi açılamaz.");

                if (period.Status != FiscalPeriodStatus.Closed)
                    return; // Already open

                var nextClosed = ctx.fiscalPeriods
                    .Any(p => p.FiscalYearId == period.FiscalYearId
                           && p.PeriodNumber > period.PeriodNumber
                           && p.Status == FiscalPeriodStatus.Closed);

                if (nextClosed)
                    throw new InvalidOperationException("Sonraki dönemler kapatılmışken bu dönem açılamaz. Önce sonraki dönemleri açın.");

                period.Status = FiscalPeriodStatus.Open;
                period.ClosedDate = null;
                period.ClosedBy = null;
                ctx.SaveChanges();
            }
        }

        /// <summary>
        /// Returns true when no period of the company spans the date, so dates outside every
        /// defined year are accepted. If more than one period matches, the first one returned
        /// decides the answer.
        /// </summary>
        public static bool IsPeriodOpenForDate(string connectionString, DateTime date, int companyId)
        {
            using (var ctx = new SuiteDbContext(connectionString))
            {
                var period = ctx.fiscalPeriods.FirstOrDefault(p =>
                    p.CompanyId == companyId
                    && p.StartDate <= date
                    && p.EndDate >= date);

                // If no period defined, allow (flexible)
                if (period == null) return true;

                return period.Status == FiscalPeriodStatus.Open;
            }
        }

        /// <summary>
        /// Runs in four separate contexts. The first validates the year and saves the Closing
        /// status. The second reads balances, and the third writes both entries and marks the year
        /// Closed. Any failure after the Closing status is saved goes through UndoYearEndClosing
        /// and is rethrown. A failed check in the first block throws before any state changes, so
        /// it needs no undo.
        /// </summary>
        public static YearEndClosingResult PerformYearEndClosing(string connectionString, int fiscalYearId, string closedBy)
        {
            var result = new YearEndClosingResult();

            List<AccountBalance> balances;
            using (var ctx = new SuiteDbContext(connectionString))
            {
                var fy = ctx.fiscalYears.Find(fiscalYearId);
                if (fy == null) throw new InvalidOperationException("Mali yıl bulunamadı.");
                if (fy.Status == FiscalYearStatus.Closed) throw new InvalidOperationException("Bu mali yıl zaten kapatılmış.");

                // Check all periods are closed
                var openPeriods = ctx.fiscalPeriods.Where(p => p.FiscalYearId == fiscalYearId && p.Status == FiscalPeriodStatus.Open).ToList();
                if (openPeriods.Any())
                    throw new InvalidOperationException($"Yıl sonu kapanışı için tüm dönemlerin kapatılması gerekir. {openPeriods.Count} açık dönem var.");

                // Saving Closing at once blocks ReopenPeriod for this year while the entries are
                // built, because ReopenPeriod accepts only Open years.
                fy.Status = FiscalYearStatus.Closing;
                ctx.SaveChanges();
            }

            // These stay null until each entry is saved, so the undo deletes only entries that
            // actually exist.
            int? createdClosingId = null, createdOpeningId = null;
            try
            {
            // Fetch account balances via raw SQL
            balances = GetAccountBalances(connectionString, fiscalYearId);

            using (var ctx = new SuiteDbContext(connectionString))
            {
                var fy = ctx.fiscalYears.Find(fiscalYearId);
                int companyId = fy.CompanyId;

                // === CLOSING ENTRY (KPN) ===
                var closingEntry = new JournalEntry
                {
                    EntryNumber = GenerateEntryNumber(ctx, companyId, "KPN"),
                    EntryDate = fy.EndDate,
                    EntryType = (int)JournalEntryType.Kapanis,
                    Description = $"{fy.Year} Yıl Sonu Kapanış Fişi",
                    SourceType = (int)JournalSourceType.Manual,
                    TotalDebit = 0,
                    TotalCredit = 0,
                    IsApproved = true,
                    CompanyId = companyId,
                    Status = true,
                    CreateDate = DateTime.Now,
                    CreatedBy = closedBy
                };
                ctx.journalEntries.Add(closingEntry);
                ctx.SaveChanges();
                createdClosingId = closingEntry.ID;

                decimal totalDebit = 0, totalCredit = 0;
                int lineNo = 0;

                // Net income/loss is transferred to the first active 590 account (Dönem Kâr/Zararı)
                int? netIncomeAccountId = ctx.chartOfAccounts
                    .Where(a => a.Code.StartsWith("590") && a.CompanyId == companyId && a.Status)
                    .FirstOrDefault()?.ID;

                // Reverse balances for income/expense accounts
                foreach (var bal in balances.Where(b => b.AccountType == 4 || b.AccountType == 5))
                {
                    // Each type 4 or 5 account is posted with the opposite sign so that it ends at
                    // zero. Debit 300 and credit 0 gives a net of 300, which is posted as a credit
                    // of 300. Debit 100 and credit 500 gives a net of -400, which is posted as a
                    // debit of 400.
                    decimal net = bal.TotalDebit - bal.TotalCredit;
                    if (net == 0) continue;

                    lineNo++;
                    ctx.journalEntryLines.Add(new JournalEntryLine
                    {
                        EntryId = closingEntry.ID,
                        AccountId = bal.AccountId,
                        DebitAmount = net < 0 ? Math.Abs(net) : 0,
                        CreditAmount = net > 0 ? net : 0,
                        Description = $"Kapanış - {bal.AccountCode} {bal.AccountName}"
                    });
                    totalDebit += net < 0 ? Math.Abs(net) : 0;
                    totalCredit += net > 0 ? net : 0;
                }

                // A missing 590 account is an error only when the reversal lines do not already
                // balance. A year whose reversal nets to zero closes without one.
                if (!netIncomeAccountId.HasValue && totalDebit != totalCredit)
                    throw new InvalidOperationException("Dönem kâr/zararının aktarılacağı aktif 590 hesabı bulunamadı.");

                if (netIncomeAccountId.HasValue && totalDebit != totalCredit)
                {
                    // The difference balances the entry. With totals of debit 400 and credit 300
                    // from the example above, diff is 100 and the 590 account gets a credit of
                    // 100, which brings both totals to 400. A negative diff is posted as a debit
                    // to 590 instead.
                    decimal diff = totalDebit - totalCredit;
                    lineNo++;
                    ctx.journalEntryLines.Add(new JournalEntryLine
                    {
                        EntryId = closingEntry.ID,
                        AccountId = netIncomeAccountId.Value,
                        DebitAmount = diff < 0 ? Math.Abs(diff) : 0,
                        CreditAmount = diff > 0 ? diff : 0,
                        Description = $"Dönem Kâr/Zarar - {fy.Year}"
                    });
                    totalDebit += diff < 0 ? Math.Abs(diff) : 0;
                    totalCredit += diff > 0 ? diff : 0;
                }

                // The header totals are written only after all lines are added, so they always
                // equal the sums of the entry's lines.
                closingEntry.TotalDebit = totalDebit;
                closingEntry.TotalCredit = totalCredit;
                ctx.SaveChanges();

                result.ClosingEntryId = closingEntry.ID;
                result.ClosingEntryNumber = closingEntry.EntryNumber;

                // === OPENING ENTRY (ACS) - Next year first day ===
                int nextYear = fy.Year + 1;
                var openingEntry = new JournalEntry
                {
                    EntryNumber = GenerateEntryNumber(ctx, companyId, "ACS"),
                    EntryDate = fy.EndDate.AddDays(1),
                    EntryType = (int)JournalEntryType.Acilis,
                    Description = $"{nextYear} Açılış Fişi",
                    SourceType = (int)JournalSourceType.Manual,
                    TotalDebit = 0,
                    TotalCredit = 0,
                    IsApproved = true,
                    CompanyId = companyId,
                    Status = true,
                    CreateDate = DateTime.Now,
                    CreatedBy = closedBy
                };
                ctx.journalEntries.Add(openingEntry);
                ctx.SaveChanges();
                createdOpeningId = openingEntry.ID;

                // Açılış bakiyeleri kapanış fişinden sonra okunur: dönem kârı 590'a aktarılmış olmalı
                balances = GetAccountBalances(connectionString, fiscalYearId);
                decimal openDebit = 0, openCredit = 0;
                // The second read includes the closing lines because they were saved above. It
                // excludes the opening lines, which are not saved yet and are dated after EndDate
                // in any case. Each balance is carried forward with its own sign, so a net of -250
                // becomes a credit of 250.
                foreach (var bal in balances.Where(b => b.AccountType == 1 || b.AccountType == 2 || b.AccountType == 3))
                {
                    decimal net = bal.TotalDebit - bal.TotalCredit;
                    if (net == 0) continue;

                    ctx.journalEntryLines.Add(new JournalEntryLine
                    {
                        EntryId = openingEntry.ID,
                        AccountId = bal.AccountId,
                        DebitAmount = net > 0 ? net : 0,
                        CreditAmount = net < 0 ? Math.Abs(net) : 0,
                        Description = $"Açılış - {bal.AccountCode} {bal.AccountName}"
                    });
                    openDebit += net > 0 ? net : 0;
                    openCredit += net < 0 ? Math.Abs(net) : 0;
                }

                openingEntry.TotalDebit = openDebit;
                openingEntry.TotalCredit = openCredit;

                // Mark fiscal year as Kapali
                fy.Status = FiscalYearStatus.Closed;
                fy.ClosingEntryId = closingEntry.ID;
                fy.OpeningEntryId = openingEntry.ID;
                fy.ClosedDate = DateTime.Now;
                fy.ClosedBy = closedBy;
                // The opening lines, the entry totals and the Closed status are all saved in this
                // one call.
                ctx.SaveChanges();

                result.OpeningEntryId = openingEntry.ID;
                result.OpeningEntryNumber = openingEntry.EntryNumber;
                // Success is set only here. Every failure is rethrown, so a result that is
                // returned always has Success true.
                result.Success = true;
            }
            }
            catch
            {
                UndoYearEndClosing(connectionString, fiscalYearId, createdClosingId, createdOpeningId);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Rolls back a failed closing. It deletes whichever entries were created, resets the year
        /// to Open and clears its closing fields. The periods stay closed, because the closing
        /// never changed them.
        /// </summary>
        private static void UndoYearEndClosing(string connectionString, int fiscalYearId, int? closingEntryId, int? openingEntryId)
        {
            using (var ctx = new SuiteDbContext(connectionString))
            {
                // The loop handles both entries the same way and skips any id that was never set.
                foreach (var entryId in new[] { closingEntryId, openingEntryId })
                {
                    if (entryId == null) continue;
                    int id = entryId.Value;
                    var lines = ctx.journalEntryLines.Where(l => l.EntryId == id).ToList();
                    ctx.journalEntryLines.RemoveRange(lines);
                    ctx.SaveChanges(); // the lines first: the database deletes them with their slip too
                    var entry = ctx.journalEntries.Find(id);
                    // Removing the entry is saved together with the year reset by the final
                    // SaveChanges.
                    if (entry != null) ctx.journalEntries.Remove(entry);
                }

                var fy = ctx.fiscalYears.Find(fiscalYearId);
                if (fy != null)
                {
                    fy.Status = FiscalYearStatus.Open;
                    fy.ClosingEntryId = null;
                    fy.OpeningEntryId = null;
                    fy.ClosedDate = null;
                    fy.ClosedBy = null;
                }
                ctx.SaveChanges();
            }
        }

        /// <summary>
        /// Undoes a completed closing: it deletes both entries, returns the year to Open and
        /// reopens every period. Only a Closed year is accepted, so a year left in Closing status
        /// cannot be reverted here.
        /// </summary>
        public static void RevertYearEndClosing(string connectionString, int fiscalYearId)
        {
            using (var ctx = new SuiteDbContext(connectionString))
            {
                var fiscalYear = ctx.fiscalYears.Find(fiscalYearId);
                if (fiscalYear == null) throw new InvalidOperationException("Mali yıl bulunamadı.");
                if (fiscalYear.Status != FiscalYearStatus.Closed)
                    throw new InvalidOperationException("Bu mali yıl kapalı değil.");

                // Delete closing entry (KPN)
                if (fiscalYear.ClosingEntryId != null)
                {
                    var closeLines = ctx.journalEntryLines.Where(l => l.EntryId == fiscalYear.ClosingEntryId.Value).ToList();
                    ctx.journalEntryLines.RemoveRange(closeLines);
                    ctx.SaveChanges(); // the lines first: the database deletes them with their slip too
                    var closeEntry = ctx.journalEntries.Find(fiscalYear.ClosingEntryId.Value);
                    if (closeEntry != null) ctx.journalEntries.Remove(closeEntry);
                }

                // Delete opening entry (ACS)
                if (fiscalYear.OpeningEntryId != null)
                {
                    var openLines = ctx.journalEntryLines.Where(l => l.EntryId == fiscalYear.OpeningEntryId.Value).ToList();
                    ctx.journalEntryLines.RemoveRange(openLines);
                    ctx.SaveChanges(); // the lines first: the database deletes them with their slip too
                    var openEntry = ctx.journalEntries.Find(fiscalYear.OpeningEntryId.Value);
                    if (openEntry != null) ctx.journalEntries.Remove(openEntry);
                }

                fiscalYear.Status = FiscalYearStatus.Open;
                fiscalYear.ClosingEntryId = null;
                fiscalYear.OpeningEntryId = null;
                fiscalYear.ClosedDate = null;
                fiscalYear.ClosedBy = null;

                // Reopen all periods
                var periods = ctx.fiscalPeriods.Where(p => p.FiscalYearId == fiscalYearId).ToList();
                // All periods are reopened together. This skips the order rule that ReopenPeriod
                // enforces one period at a time.
                foreach (var p in periods) { p.Status = FiscalPeriodStatus.Open; p.ClosedDate = null; p.ClosedBy = null; }

                ctx.SaveChanges();
            }
        }

        /// <summary>
        /// One row of the balance query. Both totals are sums over the fiscal year's date range,
        /// and callers use TotalDebit minus TotalCredit as the account's net.
        /// </summary>
        private class AccountBalance
        {
            public int AccountId { get; set; }
            public string AccountCode { get; set; }
            public string AccountName { get; set; }
            public int AccountType { get; set; }
            public decimal TotalDebit { get; set; }
            public decimal TotalCredit { get; set; }
        }

        /// <summary>
        /// Sums debits and credits per postable account across the company's entries that have
        /// Status 1 and fall within the year's StartDate and EndDate, both inclusive. The context
        /// is used only to look up the year, and a missing year gives an empty list. The query runs
        /// on its own SqlConnection, so it sees only data that has already been saved.
        /// </summary>
        private static List<AccountBalance> GetAccountBalances(string connectionString, int fiscalYearId)
        {
            var list = new List<AccountBalance>();
            using (var ctx = new SuiteDbContext(connectionString))
            {
                var fy = ctx.fiscalYears.Find(fiscalYearId);
                if (fy == null) return list;

                // The HAVING clause drops accounts with no movement. Accounts whose debit and
                // credit are equal still appear, and callers skip them when the net is zero.
                string sql = @"
SELECT ca.ID AS AccountId, ca.Code AS AccountCode, ca.Name AS AccountName, ca.AccountType,
       ISNULL(SUM(jl.DebitAmount), 0) AS TotalDebit,
       ISNULL(SUM(jl.CreditAmount), 0) AS TotalCredit
FROM Bravatix_ChartOfAccounts ca
INNER JOIN Bravatix_JournalEntryLines jl ON jl.AccountId = ca.ID
INNER JOIN Bravatix_JournalEntries je ON je.ID = jl.EntryId
WHERE je.CompanyId = @CompanyId AND je.Status = 1
  AND je.EntryDate >= @StartDate AND je.EntryDate <= @EndDate
  AND ca.IsPostable = 1
GROUP BY ca.ID, ca.Code, ca.Name, ca.AccountType
HAVING ISNULL(SUM(jl.DebitAmount), 0) <> 0 OR ISNULL(SUM(jl.CreditAmount), 0) <> 0";

                // Closing statement, the year's dates and the company are passed as parameters
                // rather than built into the SQL text.
                using (var conn = new System.Data.SqlClient.SqlConnection(connectionString))
                {
                    conn.Open();
                    using (var cmd = new System.Data.SqlClient.SqlCommand(sql, conn))
                    {
                        cmd.Parameters.AddWithValue("@CompanyId", fy.CompanyId);
                        cmd.Parameters.AddWithValue("@StartDate", fy.StartDate);
                        cmd.Parameters.AddWithValue("@EndDate", fy.EndDate);

                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                list.Add(new AccountBalance
                                {
                                    AccountId = reader.GetInt32(0),
                                    AccountCode = reader.GetString(1),
                                    AccountName = reader.GetString(2),
                                    AccountType = reader.GetInt32(3),
                                    TotalDebit = reader.GetDecimal(4),
                                    TotalCredit = reader.GetDecimal(5)
                                });
                            }
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Builds numbers of the form prefix-year-sequence, such as KPN-2025-000042 after
        /// KPN-2025-000041. The year comes from the current clock, not from the fiscal year. The
        /// number is not reserved, so two entries are unique only if each is saved before the next
        /// number is generated.
        /// </summary>
        private static string GenerateEntryNumber(SuiteDbContext ctx, int companyId, string prefix)
        {
            int year = DateTime.Now.Year;
            string pattern = $"{prefix}-{year}-";
            // The search sorts as text. This matches numeric order only while sequences keep their
            // six-digit zero padding.
            var lastEntry = ctx.journalEntries
                .Where(e => e.CompanyId == companyId && e.EntryNumber.StartsWith(pattern))
                .OrderByDescending(e => e.EntryNumber)
                .Select(e => e.EntryNumber)
                .FirstOrDefault();

            int nextSeq = 1;
            if (lastEntry != null)
            {
                var parts = lastEntry.Split('-');
                // A last number that does not split into exactly three parts, or whose third part
                // is not an integer, restarts the sequence at 1.
                if (parts.Length == 3 && int.TryParse(parts[2], out int seq))
                    nextSeq = seq + 1;
            }
            return $"{pattern}{nextSeq:D6}";
        }
    }

    /// <summary>
    /// Returned by PerformYearEndClosing with the ids and numbers of the two entries it created.
    /// </summary>
    public class YearEndClosingResult
    {
        public bool Success { get; set; }
        public int ClosingEntryId { get; set; }
        public string ClosingEntryNumber { get; set; }
        public int OpeningEntryId { get; set; }
        public string OpeningEntryNumber { get; set; }
    }
}
