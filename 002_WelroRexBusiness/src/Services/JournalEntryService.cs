/*
 * Saves and validates balanced journal entries for a company, each made of a header and
 * debit/credit lines, and opens a fresh SuiteDbContext from the stored connection string for every
 * call. SaveJournalEntry first runs ValidateJournalEntry and checks the fiscal period through
 * FiscalYearService. It then works inside one transaction: it either inserts a header under a
 * generated per-company, per-year number, or updates an existing manual header and replaces all
 * its lines. Entries whose SourceType is not Manual cannot be edited here, and IsSourceGenerated
 * lets callers detect them beforehand. Validation reports problems as a message string, or null
 * when the entry passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelroRex.Core.Entities;
using WelroRex.Core.Interfaces;
using WelroRex.Core.Models;
using WelroRex.Data;

namespace WelroRex.Business.Services
{
    public class JournalEntryService : IJournalEntryService
    {
        /// <summary>
        /// Every method builds its own context from this value, so no tracked entities or open
        /// connection outlive a call.
        /// </summary>
        private readonly string _connectionString;

        public JournalEntryService(string connectionString)
        {
            _connectionString = connectionString;
        }

        public JournalEntry LoadJournalEntry(int entryId)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
            {
                // Returns null when no header has this ID.
                return ctx.journalEntries.FirstOrDefault(e => e.ID == entryId);
            }
        }

        public List<JournalEntryLine> LoadJournalEntryLines(int entryId)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
            {
                // Ordering by ID keeps the line order stable from one load to the next.
                return ctx.journalEntryLines
                    .Where(l => l.EntryId == entryId)
                    .OrderBy(l => l.ID)
                    .ToList();
            }
        }

        public int SaveJournalEntry(JournalEntry header, List<JournalEntryLineDto> lines, string userLogin, int companyId)
        {
            // Validation and the period check both run before any context is opened, so a rejected
            // entry touches no data.
            string validationError = ValidateJournalEntry(header, lines);
            if (!string.IsNullOrEmpty(validationError))
                throw new InvalidOperationException(validationError);

            // This checks the new date; for an update the stored date is checked again further
            // down, so an entry can neither be moved into a closed period nor out of one.
            bool periodOpen = FiscalYearService.IsPeriodOpenForDate(
                _connectionString, header.EntryDate, companyId);
            if (!periodOpen)
                throw new InvalidOperationException(
                    "Bu tarih için mali dönem kapalıdır. İşlem yapılamaz.");

            using (var ctx = new SuiteDbContext(_connectionString))
            using (var tx = ctx.Database.BeginTransaction())
            {
                JournalEntry entity;
                // An ID of 0 means a new header; any other ID must already exist or the save
                // throws.
                bool isNew = (header.ID == 0);

                // The header totals are recomputed from the lines rather than taken from the
                // caller; validation has already made them equal.
                decimal totalDebit = lines.Sum(l => l.DebitAmount);
                decimal totalCredit = lines.Sum(l => l.CreditAmount);

                if (isNew)
                {
                    string entryNumber = GenerateEntryNumber(ctx, companyId, header.EntryDate);

                    entity = new JournalEntry
                    {
                        EntryNumber = entryNumber,
                        EntryDate = header.EntryDate,
                        EntryType = header.EntryType,
                        Description = header.Description,
                        SourceType = (int)JournalSourceType.Manual,
                        SourceId = null,
                        TotalDebit = totalDebit,
                        TotalCredit = totalCredit,
                        IsApproved = header.IsApproved,
                        CompanyId = companyId,
                        Status = true,
                        CreateDate = DateTime.Now,
                        CreatedBy = userLogin
                    };
                    ctx.journalEntries.Add(entity);
                    // This save assigns entity.ID so the new lines can reference it, and it stays
                    // inside the transaction until Commit.
                    ctx.SaveChanges();
                }
                else
                {
                    entity = ctx.journalEntries.Find(header.ID);
                    if (entity == null)
                        throw new InvalidOperationException("Muhasebe fişi bulunamadı.");

                    if (entity.SourceType != (int)JournalSourceType.Manual)
                        throw new InvalidOperationException(
                            "Otomatik oluşturulmuş fişler düzenlenemez.");

                    if (!FiscalYearService.IsPeriodOpenForDate(
                            _connectionString, entity.EntryDate, companyId))
                        throw new InvalidOperationException(
                            "Bu tarih için mali dönem kapalıdır. İşlem yapılamaz.");

                    // The old lines are deleted outright and the submitted ones inserted fresh, so
                    // line IDs change on every edit.
                    var existingLines = ctx.journalEntryLines
                        .Where(l => l.EntryId == entity.ID)
                        .ToList();
                    ctx.journalEntryLines.RemoveRange(existingLines);
                    ctx.SaveChanges();

                    entity.EntryDate = header.EntryDate;
                    entity.EntryType = header.EntryType;
                    entity.Description = header.Description;
                    entity.TotalDebit = totalDebit;
                    entity.TotalCredit = totalCredit;
                    entity.IsApproved = header.IsApproved;
                    entity.UpdateDate = DateTime.Now;
                    entity.UpdatedBy = userLogin;
                }

                foreach (var l in lines)
                {
                    var line = new JournalEntryLine
                    {
                        EntryId = entity.ID,
                        AccountId = l.AccountId,
                        DebitAmount = l.DebitAmount,
                        CreditAmount = l.CreditAmount,
                        Description = l.Description,
                        FirmId = l.FirmId,
                        WarehouseId = l.WarehouseId
                    };
                    ctx.journalEntryLines.Add(line);
                }
                ctx.SaveChanges();
                // Nothing is committed until every save has succeeded; an exception before this
                // point leaves the transaction uncommitted when it is disposed.
                tx.Commit();

                return entity.ID;
            }
        }

        public string ValidateJournalEntry(JournalEntry header, List<JournalEntryLineDto> lines)
        {
            // An unset DateTime still holds its default value, which is how a missing date is
            // detected.
            if (header.EntryDate == default(DateTime))
                return "Fiş tarihi seçilmelidir.";

            if (lines == null || lines.Count == 0)
                return "En az bir satır girilmelidir.";

            // The first failing line decides the message. A valid line has an account ID above
            // zero, no negative amounts, and exactly one of debit or credit above zero: 100/0
            // passes, while 0/0 and 50/50 both fail.
            foreach (var l in lines)
            {
                if (l.AccountId <= 0)
                    return "Tüm satırlarda hesap seçilmelidir.";
                if (l.DebitAmount < 0 || l.CreditAmount < 0)
                    return "Borç ve alacak tutarları negatif olamaz.";
                if (l.DebitAmount == 0 && l.CreditAmount == 0)
                    return "Her satırda borç veya alacak tutarı girilmelidir.";
                if (l.DebitAmount > 0 && l.CreditAmount > 0)
                    return "Bir satırda hem borç hem alacak girilemez.";
            }

            // For example, one debit line of 100 and credit lines of 60 and 40 give 100 = 100 and
            // pass; a difference is reported with both sums formatted to two decimals.
            decimal totalDebit = lines.Sum(l => l.DebitAmount);
            decimal totalCredit = lines.Sum(l => l.CreditAmount);
            if (totalDebit != totalCredit)
                return $"Borç toplamı ({totalDebit:N2}) ile alacak toplamı ({totalCredit:N2}) eşit olmalıdır.";

            return null;
        }

        /// <summary>
        /// A missing entry counts as not source-generated.
        /// </summary>
        public bool IsSourceGenerated(int entryId)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
            {
                var entry = ctx.journalEntries.Find(entryId);
                if (entry == null)
                    return false;
                return entry.SourceType != (int)JournalSourceType.Manual;
            }
        }

        /// <summary>
        /// Builds the prefix, the entry year and a six-digit sequence, counted per company and per
        /// year of the entry date.
        /// </summary>
        private static string GenerateEntryNumber(SuiteDbContext ctx, int companyId, DateTime entryDate)
        {
            int year = entryDate.Year;
            string prefix = $"MUH-{year}-";

            // The six-digit zero padding makes the highest number in string order also the highest
            // numerically.
            var lastNumber = ctx.journalEntries
                .Where(e => e.CompanyId == companyId && e.EntryNumber.StartsWith(prefix))
                .OrderByDescending(e => e.EntryNumber)
                .Select(e => e.EntryNumber)
                .FirstOrDefault();

            int nextSeq = 1;
            // If the highest stored number is prefix plus 000041, the suffix parses to 41 and the
            // result is prefix plus 000042; with no match, or an unparsable suffix, the sequence
            // starts at 000001.
            if (lastNumber != null && int.TryParse(lastNumber.Substring(prefix.Length), out int parsed))
                nextSeq = parsed + 1;

            return $"{prefix}{nextSeq:D6}";
        }
    }
}
