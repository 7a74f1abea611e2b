/*
 * Issues the next document number from SQL Server. GetNext makes sure the schema exists once per
 * connection string, then opens a serializable transaction in which EnsureRule finds or creates
 * the numbering rule for the key and scope, and NextCounter advances that rule's counter for the
 * current period. After commit, TemplateEngine renders the rule's template with the document date
 * and the sequence. A stored rule's template, start and step override the values in the request.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace WelroRex.Core.Numbering
{
    public sealed class SqlServerDocumentNumberator : IDocumentNumberator
    {
        /// <summary>
        /// Process-wide record of connection strings whose schema has already been checked, shared
        /// by every instance. Comparison ignores case, so two strings that differ only in letter
        /// case count as one.
        /// </summary>
        private static readonly System.Collections.Generic.HashSet<string> _schemaEnsuredConnections =
            new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Guards additions to _schemaEnsuredConnections.
        /// </summary>
        private static readonly object _schemaLock = new object();

        public DocumentNumberResult GetNext(string connectionString, DocumentNumberRequest request)
        {
            if (string.IsNullOrWhiteSpace(connectionString)) throw new ArgumentException("Connection string boş olamaz.", nameof(connectionString));
            if (request == null) throw new ArgumentNullException(nameof(request));
            if (string.IsNullOrWhiteSpace(request.DocumentKey)) throw new ArgumentException("DocumentKey boş olamaz.", nameof(request.DocumentKey));

            // A blank scope falls back to "GLOBAL"; any other value is trimmed, so " North " and
            // "North" select the same rule.
            var scopeKey = string.IsNullOrWhiteSpace(request.ScopeKey) ? "GLOBAL" : request.ScopeKey.Trim();
            // With no template given, key "INV" yields "INV-{YYYY}-{SEQ:6}", which renders
            // sequence 42 as the year, a hyphen and 000042. A stored rule replaces this template.
            var template = string.IsNullOrWhiteSpace(request.DefaultTemplate)
                ? $"{request.DocumentKey}-{{YYYY}}-{{SEQ:6}}"
                : request.DefaultTemplate.Trim();

            // Zero or negative values become 1 and are written back into the caller's request
            // object. They only take effect when a new rule is inserted.
            if (request.StartNumber <= 0) request.StartNumber = 1;
            if (request.Step <= 0) request.Step = 1;
            var startNumber = request.StartNumber;
            var step = request.Step;

            // Both company and firm IDs take part in the rule match, so a null and a non-null
            // value select different rules.
            var companyScope = request.CompanyId;
            // Geriye dönük uyumluluk (legacy FirmId parametrelerini okumak için).
#pragma warning disable CS0618 // Type or member is obsolete
            var firmScope = request.FirmId;
#pragma warning restore CS0618 // Type or member is obsolete

            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();

                // Şema kurulumu her connection string için yalnızca bir kez yapılır.
                if (!_schemaEnsuredConnections.Contains(connectionString))
                {
                    lock (_schemaLock)
                    {
                        if (!_schemaEnsuredConnections.Contains(connectionString))
                        {
                            EnsureSchema(conn);
                            _schemaEnsuredConnections.Add(connectionString);
                        }
                    }
                }

                // Serializable isolation plus the UPDLOCK, HOLDLOCK hints makes concurrent callers
                // for the same rule and period wait for each other. Without them, two callers
                // could read the same LastNumber or both insert the rule.
                using (var tx = conn.BeginTransaction(IsolationLevel.Serializable))
                {
                    // template, startNumber and step are passed by ref because a stored rule
                    // overwrites them.
                    var ruleId = EnsureRule(
                        conn,
                        tx,
                        request.DocumentKey.Trim(),
                        companyScope,
                        firmScope,
                        scopeKey,
                        ref template,
                        request.ResetPolicy,
                        ref startNumber,
                        ref step);

                    // The period comes from the document date, not the current clock, so a
                    // back-dated document counts in its own year, month or day.
                    var periodKey = ComputePeriodKey(request.DocumentDate, request.ResetPolicy);
                    var sequence = NextCounter(conn, tx, ruleId, periodKey, startNumber, step);
                    // The counter is committed before rendering, so an exception from Render still
                    // leaves that number used up.
                    tx.Commit();

                    return new DocumentNumberResult
                    {
                        RuleId = ruleId,
                        PeriodKey = periodKey,
                        RawSequence = sequence,
                        Number = TemplateEngine.Render(template, request.DocumentDate, sequence)
                    };
                }
            }
        }

        /// <summary>
        /// Maps the reset policy to the counter row key. Yearly uses four year digits, Monthly adds
        /// "-MM" and Daily adds "-MM-dd", so each period gets its own counter. None and unknown
        /// values share the single "ALL" row. The date is formatted with the current culture.
        /// </summary>
        private static string ComputePeriodKey(DateTime date, DocumentNumberResetPolicy resetPolicy)
        {
            switch (resetPolicy)
            {
                case DocumentNumberResetPolicy.None:    return "ALL";
                case DocumentNumberResetPolicy.Yearly:  return date.ToString("yyyy");
                case DocumentNumberResetPolicy.Monthly: return date.ToString("yyyy-MM");
                case DocumentNumberResetPolicy.Daily:   return date.ToString("yyyy-MM-dd");
                default:                                return "ALL";
            }
        }

        /// <summary>
        /// Returns the ID of the newest active rule matching the key, scope, company and firm,
        /// loading its template, start and step into the ref arguments. If none exists, it inserts
        /// one built from the given values and returns its new identity.
        /// </summary>
        private static int EnsureRule(SqlConnection conn, SqlTransaction tx,
            string documentKey, int? companyId, int? firmId, string scopeKey,
            ref string template, DocumentNumberResetPolicy resetPolicy, ref int startNumber, ref int step)
        {
            // Önce eşleşen kural var mı diye bak (FirmId ve CompanyId).
            using (var q = new SqlCommand(@"
SELECT TOP 1 [ID],[Template],[StartNumber],[Step]
FROM [dbo].[Bravatix_DocumentNumberRules] WITH (UPDLOCK, HOLDLOCK)
WHERE [DocumentKey] = @DocumentKey
  AND [ScopeKey] = @ScopeKey
  AND (([CompanyId] IS NULL AND @CompanyId IS NULL) OR [CompanyId] = @CompanyId)
  AND (([FirmId] IS NULL AND @FirmId IS NULL) OR [FirmId] = @FirmId)
  AND [IsActive] = 1
ORDER BY [ID] DESC;", conn, tx))
            {
                // The (col IS NULL AND @p IS NULL) OR col = @p form lets a null parameter match
                // only rows whose column is null, since col = NULL never matches. ORDER BY ID DESC
                // picks the newest rule when several match.
                q.Parameters.AddWithValue("@DocumentKey", documentKey);
                q.Parameters.AddWithValue("@ScopeKey", scopeKey);
                q.Parameters.AddWithValue("@CompanyId", (object)companyId ?? DBNull.Value);
                q.Parameters.AddWithValue("@FirmId", (object)firmId ?? DBNull.Value);
                // Numaratör Ayarları'nda düzenlenen kural: şablonu, başlangıcı ve artışı geçerlidir.
                using (var r = q.ExecuteReader())
                {
                    if (r.Read())
                    {
                        // ResetPolicy is not read back, so the period key still follows the
                        // request's policy even when the stored rule has another.
                        template = r.GetString(1);
                        startNumber = r.GetInt32(2);
                        step = r.GetInt32(3);
                        return r.GetInt32(0);
                    }
                }
            }

            using (var i = new SqlCommand(@"
INSERT INTO [dbo].[Bravatix_DocumentNumberRules]
    ([DocumentKey],[CompanyId],[FirmId],[ScopeKey],[Template],[ResetPolicy],[StartNumber],[Step],[IsActive],[CreateDate],[UpdateDate])
VALUES
    (@DocumentKey,@CompanyId,@FirmId,@ScopeKey,@Template,@ResetPolicy,@StartNumber,@Step,1,GETDATE(),GETDATE());
SELECT CAST(SCOPE_IDENTITY() AS int);", conn, tx))
            {
                // The insert runs in the same transaction that holds the range lock from the
                // select, so a concurrent caller waits and then finds this rule.
                i.Parameters.AddWithValue("@DocumentKey", documentKey);
                i.Parameters.AddWithValue("@CompanyId", (object)companyId ?? DBNull.Value);
                i.Parameters.AddWithValue("@FirmId", (object)firmId ?? DBNull.Value);
                i.Parameters.AddWithValue("@ScopeKey", scopeKey);
                i.Parameters.AddWithValue("@Template", template);
                i.Parameters.AddWithValue("@ResetPolicy", (int)resetPolicy);
                i.Parameters.AddWithValue("@StartNumber", startNumber);
                i.Parameters.AddWithValue("@Step", step);
                // SCOPE_IDENTITY() is cast to int in SQL, which is what makes the direct (int)
                // unboxing valid.
                return (int)i.ExecuteScalar();
            }
        }

        private static int NextCounter(SqlConnection conn, SqlTransaction tx, int ruleId, string periodKey, int startNumber, int step)
        {
            using (var cmd = new SqlCommand(@"
DECLARE @Next int;

UPDATE [dbo].[Bravatix_DocumentNumberCounters] WITH (UPDLOCK, HOLDLOCK)
SET @Next = [LastNumber] = [LastNumber] + @Step,
    [UpdateDate] = GETDATE()
WHERE [RuleId] = @RuleId AND [PeriodKey] = @PeriodKey;

IF @@ROWCOUNT = 0
BEGIN
    SET @Next = @StartNumber;
    INSERT INTO [dbo].[Bravatix_DocumentNumberCounters]([RuleId],[PeriodKey],[LastNumber],[UpdateDate])
    VALUES(@RuleId,@PeriodKey,@Next,GETDATE());
END

SELECT @Next;", conn, tx))
            {
                cmd.Parameters.AddWithValue("@RuleId", ruleId);
                cmd.Parameters.AddWithValue("@PeriodKey", periodKey);
                cmd.Parameters.AddWithValue("@StartNumber", startNumber);
                cmd.Parameters.AddWithValue("@Step", step);
                // The batch ends with SELECT @Next, so the scalar is the number just issued.
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// Each statement is guarded by an existence check, so a repeat run changes nothing. It
        /// creates the rules table if missing, and adds FirmId and CompanyId to an older rules
        /// table that lacks them. It then adds two lookup indexes and creates the counters table.
        /// That table's unique (RuleId, PeriodKey) index makes a second counter for the same rule
        /// and period fail instead of duplicating.
        /// </summary>
        public static void EnsureSchema(SqlConnection conn)
        {
            using (var cmd = new SqlCommand(@"
IF OBJECT_ID(N'[dbo].[Bravatix_DocumentNumberRules]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_DocumentNumberRules](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_DocumentNumberRules] PRIMARY KEY,
        [DocumentKey] [nvarchar](64) NOT NULL,
        [CompanyId] [int] NULL,
        [FirmId] [int] NULL,
        [ScopeKey] [nvarchar](128) NOT NULL,
        [Template] [nvarchar](256) NOT NULL,
        [ResetPolicy] [int] NOT NULL,
        [StartNumber] [int] NOT NULL,
        [Step] [int] NOT NULL,
        [IsActive] [bit] NOT NULL CONSTRAINT [DF_Bravatix_DocumentNumberRules_IsActive] DEFAULT(1),
        [CreateDate] [datetime] NOT NULL CONSTRAINT [DF_Bravatix_DocumentNumberRules_CreateDate] DEFAULT(GETDATE()),
        [UpdateDate] [datetime] NOT NULL CONSTRAINT [DF_Bravatix_DocumentNumberRules_UpdateDate] DEFAULT(GETDATE())
    );
END

IF OBJECT_ID(N'[dbo].[Bravatix_DocumentNumberRules]', N'U') IS NOT NULL
BEGIN
    IF COL_LENGTH('dbo.Bravatix_DocumentNumberRules', 'FirmId') IS NULL
    BEGIN
        ALTER TABLE [dbo].[Bravatix_DocumentNumberRules] ADD [FirmId] [int] NULL;
    END

    IF COL_LENGTH('dbo.Bravatix_DocumentNumberRules', 'CompanyId') IS NULL
    BEGIN
        ALTER TABLE [dbo].[Bravatix_DocumentNumberRules] ADD [CompanyId] [int] NULL;
    END

    IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_Bravatix_DocumentNumberRules_CompanyId' AND object_id = OBJECT_ID(N'[dbo].[Bravatix_DocumentNumberRules]'))
    BEGIN
        CREATE INDEX [IX_Bravatix_DocumentNumberRules_CompanyId]
            ON [dbo].[Bravatix_DocumentNumberRules]([CompanyId], [DocumentKey], [FirmId], [ScopeKey]);
    END

    IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_Bravatix_DocumentNumberRules_DocumentKey_FirmId_ScopeKey' AND object_id = OBJECT_ID(N'[dbo].[Bravatix_DocumentNumberRules]'))
    BEGIN
        CREATE INDEX [IX_Bravatix_DocumentNumberRules_DocumentKey_FirmId_ScopeKey]
            ON [dbo].[Bravatix_DocumentNumberRules]([DocumentKey], [FirmId], [ScopeKey]);
    END
END

IF OBJECT_ID(N'[dbo].[Bravatix_DocumentNumberCounters]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_DocumentNumberCounters](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_DocumentNumberCounters] PRIMARY KEY,
        [RuleId] [int] NOT NULL,
        [PeriodKey] [nvarchar](16) NOT NULL,
        [LastNumber] [int] NOT NULL,
        [UpdateDate] [datetime] NOT NULL CONSTRAINT [DF_Bravatix_DocumentNumberCounters_UpdateDate] DEFAULT(GETDATE()),
        CONSTRAINT [FK_Bravatix_DocumentNumberCounters_RuleId] FOREIGN KEY ([RuleId]) REFERENCES [dbo].[Bravatix_DocumentNumberRules]([ID])
    );

    CREATE UNIQUE INDEX [UX_Bravatix_DocumentNumberCounters_RuleId_PeriodKey]
        ON [dbo].[Bravatix_DocumentNumberCounters]([RuleId], [PeriodKey]);
END
", conn))
            {
                // Text is already the default; the whole script runs as one batch outside any
                // transaction.
                cmd.CommandType = CommandType.Text;
                cmd.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// Replaces the date tokens {YYYY}, {YY}, {MM} and {DD} and each {SEQ:n} token in a template;
    /// tokens are matched case-sensitively.
    /// </summary>
    internal static class TemplateEngine
    {
        /// <summary>
        /// Captures the digit count n from {SEQ:n}; a token without digits stays as literal text.
        /// </summary>
        private static readonly Regex SeqRegex = new Regex(@"\{SEQ:(\d+)\}", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        public static string Render(string template, DateTime date, int sequence)
        {
            if (string.IsNullOrWhiteSpace(template)) throw new ArgumentException("Template boş olamaz.", nameof(template));

            var rendered = template;
            // Invariant culture keeps Gregorian years and ASCII digits whatever the thread culture
            // is.
            rendered = rendered.Replace("{YYYY}", date.ToString("yyyy", System.Globalization.CultureInfo.InvariantCulture));
            rendered = rendered.Replace("{YY}", date.ToString("yy", System.Globalization.CultureInfo.InvariantCulture));
            rendered = rendered.Replace("{MM}", date.ToString("MM", System.Globalization.CultureInfo.InvariantCulture));
            rendered = rendered.Replace("{DD}", date.ToString("dd", System.Globalization.CultureInfo.InvariantCulture));

            // Each {SEQ:n} zero-pads the sequence to at least n digits: {SEQ:6} with 42 gives
            // 000042, while 1234567 stays 1234567. A template with no {SEQ:n} renders the same
            // text for every sequence.
            rendered = SeqRegex.Replace(rendered, m =>
            {
                var width = int.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
                // {SEQ:0} is treated as width 1, so sequence 7 still prints as 7.
                if (width <= 0) width = 1;
                return sequence.ToString("D" + width, System.Globalization.CultureInfo.InvariantCulture);
            });

            return rendered;
        }
    }
}
