/*
 * Creates the representative and feedback tables and seeds default parameter and chart-of-account
 * rows, each as re-runnable T-SQL. Tables are created only when OBJECT_ID finds none, and inserts
 * skip codes already present. The string overload opens and disposes its own connection and
 * delegates to the SqlConnection overload. The SqlConnection overloads expect an open connection,
 * so several steps can share one.
 */
using System.Data.SqlClient;

namespace WelroRex.Helpers
{
    internal static partial class CompanySchema
    {
        public static void EnsureRepresentativeTables(string connectionString)
        {
            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();
                // The connection is already open here, which the SqlConnection overload relies on.
                EnsureRepresentativeTables(conn);
            }
        }

        /// <summary>
        /// Representatives are created before the link table because the link table's foreign key
        /// references them. Bravatix_Firms must already exist or the second CREATE fails. An
        /// existing table is left as it is, even if its columns differ.
        /// </summary>
        internal static void EnsureRepresentativeTables(SqlConnection conn)
        {
            using (var cmd = new SqlCommand(@"
IF OBJECT_ID(N'[dbo].[Bravatix_Representatives]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_Representatives](
        [ID]             [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_Representatives] PRIMARY KEY,
        [Code]           [nvarchar](50) NULL,
        [Name]           [nvarchar](200) NULL,
        [Phone]          [nvarchar](50) NULL,
        [GSM]            [nvarchar](50) NULL,
        [Email]          [nvarchar](200) NULL,
        [CommissionRate] [decimal](18,2) NULL,
        [Description]    [nvarchar](500) NULL,
        [Status]         [bit] NOT NULL CONSTRAINT [DF_Bravatix_Representatives_Status] DEFAULT(1),
        [CompanyId]      [int] NULL,
        [CreateDate]     [datetime] NOT NULL CONSTRAINT [DF_Bravatix_Representatives_CreateDate] DEFAULT(GETDATE()),
        [CreatedBy]      [nvarchar](100) NULL,
        [UpdateDate]     [datetime] NULL,
        [UpdatedBy]      [nvarchar](100) NULL
    );
    CREATE INDEX [IX_Bravatix_Representatives_CompanyId] ON [dbo].[Bravatix_Representatives]([CompanyId]);
END

IF OBJECT_ID(N'[dbo].[Bravatix_FirmRepresentatives]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_FirmRepresentatives](
        [ID]               [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_FirmRepresentatives] PRIMARY KEY,
        [FirmId]           [int] NOT NULL,
        [RepresentativeId] [int] NOT NULL,
        [IsPrimary]        [bit] NOT NULL CONSTRAINT [DF_Bravatix_FirmRepresentatives_IsPrimary] DEFAULT(0),
        CONSTRAINT [FK_FirmRepresentatives_Firm] FOREIGN KEY ([FirmId]) REFERENCES [dbo].[Bravatix_Firms]([ID]),
        CONSTRAINT [FK_FirmRepresentatives_Representative] FOREIGN KEY ([RepresentativeId]) REFERENCES [dbo].[Bravatix_Representatives]([ID])
    );
    CREATE INDEX [IX_Bravatix_FirmRepresentatives_FirmId] ON [dbo].[Bravatix_FirmRepresentatives]([FirmId]);
END", conn))
                cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Creates the feedback table if it is absent, then inserts four parameter rows with empty
        /// values into Bravatix_Parameters, which must already exist. Each row is inserted only
        /// when its Code is missing, so values already set survive a rerun.
        /// </summary>
        internal static void EnsureFeedbackAndJira(SqlConnection conn)
        {
            using (var cmd = new SqlCommand(@"
IF OBJECT_ID(N'[dbo].[Bravatix_Feedbacks]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_Feedbacks](
        [ID]           [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_Feedbacks] PRIMARY KEY,
        [FeedbackType] [int] NOT NULL,
        [Title]        [nvarchar](200) NOT NULL,
        [Description]  [nvarchar](max) NULL,
        [Screenshot]   [varbinary](max) NULL,
        [Status]       [int] NOT NULL CONSTRAINT [DF_Bravatix_Feedbacks_Status] DEFAULT(0),
        [AppVersion]   [nvarchar](50) NULL,
        [MachineId]    [nvarchar](50) NULL,
        [UserLogin]    [nvarchar](100) NULL,
        [CompanyName]  [nvarchar](200) NULL,
        [LicenseInfo]  [nvarchar](500) NULL,
        [JiraIssueKey] [nvarchar](50) NULL,
        [JiraIssueUrl] [nvarchar](500) NULL,
        [CreatedDate]  [datetime] NOT NULL CONSTRAINT [DF_Bravatix_Feedbacks_CreatedDate] DEFAULT(GETDATE()),
        [SentDate]     [datetime] NULL,
        [ErrorMessage] [nvarchar](1000) NULL,
        [IsDeleted]    [bit] NOT NULL CONSTRAINT [DF_Bravatix_Feedbacks_IsDeleted] DEFAULT(0)
    );
END

-- Jira bağlantı ayarları (boş değer = yapılandırılmamış)
INSERT INTO [dbo].[Bravatix_Parameters]([Code],[Name],[Value],[Description],[DataType],[Group],[IsActive],[CreatedDate])
SELECT v.Code, v.Name, N'', v.Description, 'string', 'Jira', 1, GETDATE()
FROM (VALUES
    (N'JIRA_URL',         N'Jira Adresi',       N'Örn. https://firma.atlassian.net'),
    (N'JIRA_EMAIL',       N'Jira Kullanıcısı',  N'Jira hesabının e-posta adresi'),
    (N'JIRA_API_TOKEN',   N'Jira API Anahtarı', N'Jira API token'),
    (N'JIRA_PROJECT_KEY', N'Jira Proje Kodu',   N'Geri bildirimlerin açılacağı proje')
) AS v(Code, Name, Description)
WHERE NOT EXISTS (SELECT 1 FROM [dbo].[Bravatix_Parameters] p WHERE p.[Code] = v.Code);", conn))
                cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Inserts twelve top-level accounts for every company through the CROSS JOIN, skipping any
        /// company that already has the code. Companies added later therefore get theirs on the
        /// next run. AccountGroup is the code's first digit, so 320 gives 3. Nature is 1 for
        /// account types 1 and 5 and 2 otherwise, so 610 (type 5) gets 1 while 600 (type 4) gets 2.
        /// </summary>
        private static void SeedChartOfAccounts(SqlConnection conn)
        {
            // Muhasebe entegrasyonunun ve yıl sonu kapanışının kullandığı ana hesaplar (Tekdüzen Hesap Planı), her şirket için
            using (var cmd = new SqlCommand(@"
INSERT INTO [dbo].[Bravatix_ChartOfAccounts]([Code],[Name],[ParentId],[AccountType],[AccountGroup],[Level],[Nature],[IsPostable],[CompanyId],[Status],[CreateDate])
SELECT v.Code, v.Name, NULL, v.AccountType, CAST(LEFT(v.Code, 1) AS int), 1,
       CASE WHEN v.AccountType IN (1, 5) THEN 1 ELSE 2 END, 1, c.[ID], 1, GETDATE()
FROM (VALUES
    (N'100', N'Kasa', 1),
    (N'101', N'Alınan Çekler', 1),
    (N'102', N'Bankalar', 1),
    (N'103', N'Verilen Çekler ve Ödeme Emirleri (-)', 1),
    (N'120', N'Alıcılar', 1),
    (N'153', N'Ticari Mallar', 1),
    (N'191', N'İndirilecek KDV', 1),
    (N'320', N'Satıcılar', 2),
    (N'391', N'Hesaplanan KDV', 2),
    (N'590', N'Dönem Net Kârı', 3),
    (N'600', N'Yurtiçi Satışlar', 4),
    (N'610', N'Satıştan İadeler (-)', 5)
) AS v(Code, Name, AccountType)
CROSS JOIN [dbo].[Bravatix_Companies] c
WHERE NOT EXISTS (SELECT 1 FROM [dbo].[Bravatix_ChartOfAccounts] a WHERE a.[CompanyId] = c.[ID] AND a.[Code] = v.Code);", conn))
                cmd.ExecuteNonQuery();
        }
    }
}
