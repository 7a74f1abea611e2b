/*
 * Stores and validates current-account slips: a header with firm-level debit and credit lines,
 * each slip numbered per company and year. SaveAccountSlip is the main write path. It validates
 * the input, checks that the fiscal period for the slip date is open, then inserts or rewrites the
 * header and replaces all lines inside one database transaction. Every method opens and disposes
 * its own SuiteDbContext from the stored connection string, so no tracked entities are shared
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using WelroRex.Core.Entities;
using WelroRex.Core.Interfaces;
using WelroRex.Core.Models;
using WelroRex.Data;

namespace WelroRex.Business.Services
{
    public class AccountSlipService : IAccountSlipService
    {
        private readonly string _connectionString;

        public AccountSlipService(string connectionString)
        {
            _connectionString = connectionString;
        }

        public AccountSlip LoadAccountSlip(int slipId)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
            {
                // Lines and their Firm are eager-loaded because the context is disposed on return,
                // so the navigation properties must already be filled for callers to read them;
                // returns null when no slip has this ID.
                return ctx.accountSlips
                    .Include(s => s.Lines.Select(l => l.Firm))
                    .FirstOrDefault(s => s.ID == slipId);
            }
        }

        public List<AccountSlipLine> LoadAccountSlipLines(int slipId)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
            {
                // Returns lines sorted by LineNumber, or an empty list when the slip has none or
                // does not exist.
                return ctx.accountSlipLines
                    .Where(l => l.SlipId == slipId)
                    .OrderBy(l => l.LineNumber)
                    .ToList();
            }
        }

        /// <summary>
        /// Validation errors and a closed period both surface as InvalidOperationException before
        /// any write, and the returned value is the saved slip's ID.
        /// </summary>
        public int SaveAccountSlip(AccountSlip header, List<AccountSlipLineDto> lines, bool approve, string userLogin, int? companyId)
        {
            var validationError = ValidateAccountSlip(header, lines);
            if (!string.IsNullOrEmpty(validationError))
                throw new InvalidOperationException(validationError);

            // Explicit companyId wins over the header's, and 0 is used when both are null; this
            // value drives both the period check and the slip-number sequence.
            var effectiveCompanyId = companyId ?? header.CompanyId ?? 0;
            bool periodOpen = FiscalYearService.IsPeriodOpenForDate(_connectionString, header.SlipDate, effectiveCompanyId);
            if (!periodOpen)
                throw new InvalidOperationException("Bu tarih için mali dönem kapalıdır. İşlem yapılamaz.");

            // All writes below share this transaction; if any step throws before Commit, disposing
            // tx rolls back the header and line changes together.
            using (var ctx = new SuiteDbContext(_connectionString))
            using (var tx = ctx.Database.BeginTransaction())
            {
                bool isNew = header.ID == 0;
                AccountSlip entity;

                // Totals
                decimal totalDebit = lines.Sum(l => l.DebitAmount);
                // Header totals are always recomputed from the submitted lines, never taken from
                // the header; only Transfer slips are required to balance.
                decimal totalCredit = lines.Sum(l => l.CreditAmount);

                if (isNew)
                {
                    // Auto-generate slip number
                    var slipNumber = GenerateSlipNumber(ctx, effectiveCompanyId, header.SlipDate);

                    // SlipNumber is generated here and only for new slips, so an update keeps its
                    // original number even if the date moves to another year.
                    entity = new AccountSlip
                    {
                        SlipNumber = slipNumber,
                        SlipDate = header.SlipDate,
                        SlipType = header.SlipType,
                        Description = header.Description,
                        IsApproved = approve,
                        TotalDebit = totalDebit,
                        TotalCredit = totalCredit,
                        CompanyId = companyId ?? header.CompanyId,
                        BranchId = header.BranchId,
                        CreatedAt = DateTime.Now,
                        CreatedBy = userLogin
                    };
                    ctx.accountSlips.Add(entity);
                    // Saved immediately so the database-assigned ID is on entity before the new
                    // lines below copy it into SlipId.
                    ctx.SaveChanges();
                }
                else
                {
                    entity = ctx.accountSlips.Find(header.ID);
                    if (entity == null)
                        throw new InvalidOperationException("Cari hesap fişi bulunamadı.");
                    // Once approved, a slip can no longer be changed through this method.
                    if (entity.IsApproved)
                        throw new InvalidOperationException("Onaylanmış fiş güncellenemez.");

                    // Remove old lines
                    var oldLines = ctx.accountSlipLines.Where(l => l.SlipId == entity.ID).ToList();
                    // Existing lines are deleted rather than matched, so every update fully
                    // replaces the line set with the submitted list.
                    ctx.accountSlipLines.RemoveRange(oldLines);
                    ctx.SaveChanges();

                    // Update header
                    entity.SlipDate = header.SlipDate;
                    entity.SlipType = header.SlipType;
                    entity.Description = header.Description;
                    entity.IsApproved = approve;
                    entity.TotalDebit = totalDebit;
                    entity.TotalCredit = totalCredit;
                    // Falls back to the stored company when neither argument nor header supplies
                    // one, so an update never clears CompanyId.
                    entity.CompanyId = companyId ?? header.CompanyId ?? entity.CompanyId;
                    entity.UpdatedAt = DateTime.Now;
                    entity.UpdatedBy = userLogin;
                }

                // Insert new lines
                foreach (var dto in lines)
                {
                    var line = new AccountSlipLine
                    {
                        SlipId = entity.ID,
                        LineNumber = dto.LineNumber,
                        FirmId = dto.FirmId,
                        DebitAmount = dto.DebitAmount,
                        CreditAmount = dto.CreditAmount,
                        Description = dto.Description
                    };
                    ctx.accountSlipLines.Add(line);
                }
                // Lines for both the insert and update paths are written in this single save and
                // then committed.
                ctx.SaveChanges();
                tx.Commit();

                return entity.ID;
            }
        }

        /// <summary>
        /// Returns the first problem found as a message, or null when valid, and stops at the first
        /// bad line. Example: a Transfer slip with lines debit 100, credit 60 and credit 40 passes
        /// because both totals are 100.
        /// </summary>
        public string ValidateAccountSlip(AccountSlip header, List<AccountSlipLineDto> lines)
        {
            if (header.SlipDate == default(DateTime))
                return "Fiş tarihi seçilmelidir.";

            if (lines == null || lines.Count == 0)
                return "En az bir satır girilmelidir.";

            foreach (var line in lines)
            {
                if (line.FirmId <= 0)
                    return $"Satır {line.LineNumber}: Firma seçilmelidir.";

                if (line.DebitAmount < 0 || line.CreditAmount < 0)
                    return $"Satır {line.LineNumber}: Borç ve alacak tutarları negatif olamaz.";

                if (line.DebitAmount == 0 && line.CreditAmount == 0)
                    return $"Satır {line.LineNumber}: Borç veya alacak tutarı girilmelidir.";
            }

            // Virman type requires total debit == total credit
            if (header.SlipType == AccountSlipType.Transfer)
            {
                decimal totalDebit = lines.Sum(l => l.DebitAmount);
                decimal totalCredit = lines.Sum(l => l.CreditAmount);
                if (totalDebit != totalCredit)
                    return $"Virman fişinde borç toplamı ({totalDebit:N2}) ile alacak toplamı ({totalCredit:N2}) eşit olmalıdır.";
            }

            return null;
        }

        /// <summary>
        /// Sequences are kept per company and slip-date year. Example: if the highest existing
        /// number with the current year's prefix ends in 000041, the result ends in 000042; with no
        /// match the sequence starts at 000001.
        /// </summary>
        private static string GenerateSlipNumber(SuiteDbContext ctx, int companyId, DateTime slipDate)
        {
            int year = slipDate.Year;
            // Format: CHS-{Year}-{Sequence}
            string prefix = $"CHS-{year}-";

            // Ordering is by string, which matches numeric order only because sequences are
            // zero-padded to six digits.
            var lastSlip = ctx.accountSlips
                .Where(s => s.CompanyId == companyId && s.SlipNumber.StartsWith(prefix))
                .OrderByDescending(s => s.SlipNumber)
                .Select(s => s.SlipNumber)
                .FirstOrDefault();

            int nextNumber = 1;
            if (lastSlip != null)
            {
                string numberPart = lastSlip.Substring(prefix.Length);
                int parsed;
                // A suffix that does not parse as an integer leaves nextNumber at 1.
                if (int.TryParse(numberPart, out parsed))
                    nextNumber = parsed + 1;
            }

            return $"{prefix}{nextNumber:D6}";
        }
    }
}
