/*
 * Hands out sequential document numbers per key, year and company. GetNextNumber creates the
 * sequence table if it is missing, then in one serializable transaction loads or creates the
 * counter row, increments LastNumber, saves and commits. Only then does it pass the new value to
 * Format to build the text. The year comes from the document date, so each key's counter starts
 * again at 1 in every new year.
 */
using System;
using System.Data;
using System.Linq;
using WelroRex.Core.Entities;
using WelroRex.Data;

namespace WelroRex.Helpers
{
    /// <summary>
    /// Yıllık otomatik belge numarası üretimi.
    /// Örnek çıktı: BND-2026-000001, FAT-2026-000123
    /// </summary>
    public static class DocumentNumberator
    {
        private const string TableName = "Bravatix_DocumentSequences";
        /// <summary>
        /// Throws for a blank connection string or key, or for digits of zero or less; prefix and
        /// separator may be null.
        /// </summary>
        public static string GetNextNumber(string connectionString, string documentKey, DateTime documentDate, string prefix, int digits = 6, string separator = "-", bool includeYear = true)
        {
            if (string.IsNullOrWhiteSpace(connectionString)) throw new ArgumentException("Connection string boÅŸ olamaz.", nameof(connectionString));
            if (string.IsNullOrWhiteSpace(documentKey)) throw new ArgumentException("documentKey boÅŸ olamaz.", nameof(documentKey));
            if (digits <= 0) throw new ArgumentOutOfRangeException(nameof(digits), "digits 0'dan bÃ¼yÃ¼k olmalÄ±dÄ±r.");

            using (var ctx = new SuiteDbContext(connectionString))
            {
                EnsureTableExists(ctx);
                // Serializable isolation keeps the read of the counter and its increment in one
                // transaction, with locks held until the commit.
                using (var tx = ctx.Database.BeginTransaction(IsolationLevel.Serializable))
                {
                    var year = documentDate.Year;
                    // The company comes from the active session rather than a parameter, so each
                    // company numbers the same key and year separately.
                    var companyId = MainForm.ActiveCompanyId;

                    var seq = ctx.documentSequences.SingleOrDefault(s =>
                        s.DocumentKey == documentKey &&
                        s.Year == year &&
                        s.CompanyId == companyId);

                    if (seq == null)
                    {
                        // The first request for a key in a year starts the row at 0, so the
                        // increment below yields 1.
                        seq = new DocumentSequence
                        {
                            DocumentKey = documentKey,
                            Year = year,
                            LastNumber = 0,
                            UpdateDate = DateTime.Now,
                            CompanyId = companyId
                        };
                        ctx.documentSequences.Add(seq);
                    }

                    seq.LastNumber += 1;
                    seq.UpdateDate = DateTime.Now;

                    ctx.SaveChanges();
                    tx.Commit();

                    return Format(prefix, year, seq.LastNumber, digits, separator, includeYear);
                }
            }
        }

        private static string Format(string prefix, int year, int number, int digits, string separator, bool includeYear)
        {
            // "D" pads with zeros to at least digits places and never truncates: 123 with 6 gives
            // "000123", and 1234567 stays "1234567".
            var num = number.ToString("D" + digits);
            var safePrefix = (prefix ?? string.Empty).Trim();
            var safeSep = separator ?? string.Empty;

            if (includeYear)
            {
                if (string.IsNullOrEmpty(safePrefix))
                    return year.ToString() + safeSep + num;

                // Example: prefix " FAT " trims to "FAT", so year y, number 123, digits 6 and
                // separator "-" give "FAT-y-000123".
                return safePrefix + safeSep + year.ToString() + safeSep + num;
            }

            if (string.IsNullOrEmpty(safePrefix))
                return num;

            return safePrefix + safeSep + num;
        }

        private static void EnsureTableExists(SuiteDbContext context)
        {
            // Runs on every call and does nothing once the table exists. The unique index on
            // CompanyId, DocumentKey and Year allows one row per combination, which
            // SingleOrDefault relies on.
            const string sql = @"
IF OBJECT_ID(N'[dbo].[Bravatix_DocumentSequences]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_DocumentSequences](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_DocumentSequences] PRIMARY KEY,
        [DocumentKey] [nvarchar](64) NOT NULL,
        [Year] [int] NOT NULL,
        [LastNumber] [int] NOT NULL,
        [CompanyId] [int] NULL,
        [UpdateDate] [datetime] NOT NULL CONSTRAINT [DF_Bravatix_DocumentSequences_UpdateDate] DEFAULT(GETDATE())
    );

    CREATE UNIQUE INDEX [UX_Bravatix_DocumentSequences_DocumentKey_Year]
        ON [dbo].[Bravatix_DocumentSequences]([CompanyId], [DocumentKey], [Year]);
END
";

            context.Database.ExecuteSqlCommand(sql);
        }
    }
}
