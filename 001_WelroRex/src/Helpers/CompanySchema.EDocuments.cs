/*
 * Creates or upgrades SQL Server tables for service cards, product price lists, e-document
 * integration and provider settings. Each method runs one T-SQL batch that checks the catalog
 * views (OBJECT_ID, COL_LENGTH, sys.columns, sys.indexes, sys.foreign_keys) before every CREATE or
 * ALTER, so running the batch again skips whatever already exists. The public overloads take a
 * connection string, open and dispose their own SqlConnection, and pass it to the internal
 * overload of the same name. The internal overloads expect an already open connection that the
 * caller owns. They never close it and open no transaction of their own.
 */
using System.Data;
using System.Data.SqlClient;

namespace WelroRex.Helpers
{
    /// <summary>
    /// Gerekli ek tablo/sütunları idempotent biçimde sağlar.
    /// </summary>
    internal static partial class CompanySchema
    {
        /// <summary>
        /// Runs on a connection the caller has already opened. Statements that touch the UnitId or
        /// Unit columns go through EXEC because SQL Server compiles the whole batch first, and a
        /// direct reference to a column that does not exist yet fails at compile time. EXEC defers
        /// that check until the statement actually runs.
        /// </summary>
        internal static void EnsureServiceCards(SqlConnection conn)
        {
            // Order matters: UnitId is added before the backfill that writes it. The backfill
            // copies unit IDs from the old text column Unit by matching Bravatix_Units.Name, and
            // only for rows where UnitId is still NULL and Unit is set. For example, a row with
            // Unit 'Adet' gets the ID of the unit named 'Adet', and rows with no matching name
            // stay NULL. The unique index on Code makes a second service with the same code fail.
            // The foreign key is added only when Bravatix_Units exists, so a later run adds it
            // once that table appears.
            var sql = @"
IF OBJECT_ID(N'[dbo].[Bravatix_Services]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_Services](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_Services] PRIMARY KEY,
        [Code] [nvarchar](50) NOT NULL,
        [Name] [nvarchar](200) NOT NULL,
        [UnitId] [int] NULL,
        [Price] [decimal](18,2) NULL,
        [Status] [bit] NOT NULL CONSTRAINT [DF_Bravatix_Services_Status] DEFAULT(1)
    );
END

IF COL_LENGTH('dbo.Bravatix_Services', 'UnitId') IS NULL
    EXEC(N'ALTER TABLE [dbo].[Bravatix_Services] ADD [UnitId] INT NULL;');

IF COL_LENGTH('dbo.Bravatix_Services', 'Unit') IS NOT NULL
BEGIN
    EXEC(N'
        UPDATE s
        SET s.UnitId = u.ID
        FROM [dbo].[Bravatix_Services] s
        INNER JOIN [dbo].[Bravatix_Units] u ON u.Name = s.Unit
        WHERE s.UnitId IS NULL AND s.Unit IS NOT NULL;
    ');
END

IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'UX_Bravatix_Services_Code' AND object_id = OBJECT_ID(N'dbo.Bravatix_Services'))
BEGIN
    CREATE UNIQUE INDEX [UX_Bravatix_Services_Code] ON [dbo].[Bravatix_Services]([Code]);
END

IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_Bravatix_Services_UnitId' AND object_id = OBJECT_ID(N'dbo.Bravatix_Services'))
BEGIN
    CREATE INDEX [IX_Bravatix_Services_UnitId] ON [dbo].[Bravatix_Services]([UnitId]);
END

IF NOT EXISTS (SELECT 1 FROM sys.foreign_keys WHERE name = N'FK_Bravatix_Services_Bravatix_Units_UnitId')
BEGIN
    IF OBJECT_ID(N'[dbo].[Bravatix_Units]', N'U') IS NOT NULL
    BEGIN
        ALTER TABLE [dbo].[Bravatix_Services]
        ADD CONSTRAINT [FK_Bravatix_Services_Bravatix_Units_UnitId]
            FOREIGN KEY ([UnitId]) REFERENCES [dbo].[Bravatix_Units]([ID]);
    END
END

IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_Bravatix_Services_Status' AND object_id = OBJECT_ID(N'dbo.Bravatix_Services'))
BEGIN
    CREATE INDEX [IX_Bravatix_Services_Status] ON [dbo].[Bravatix_Services]([Status]);
END
";

            // CommandTimeout is not set, so the SqlCommand default of 30 seconds applies to the
            // whole batch, including any index builds.
            using (var cmd = new SqlCommand(sql, conn))
            {
                cmd.CommandType = CommandType.Text;
                // The batch returns no rows, so ExecuteNonQuery is enough. Any SQL error at or
                // above the reporting severity comes back as a SqlException, and statements that
                // already ran stay applied.
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Wrapper for callers that hold only a connection string. The using block disposes the
        /// connection even if the schema batch throws.
        /// </summary>
        public static void EnsureProductPriceLists(string connectionString)
        {
            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();
                // Calls the SqlConnection overload on the connection that was just opened.
                EnsureProductPriceLists(conn);
            }
        }

        /// <summary>
        /// Ensures a header table (Bravatix_ProductPriceLists) and a detail table
        /// (Bravatix_ProductPriceListDetails) linked by PriceListId. It also relaxes older
        /// nullability rules on existing tables.
        /// </summary>
        internal static void EnsureProductPriceLists(SqlConnection conn)
        {
            // If an existing header table has FirmId declared NOT NULL, it is changed to allow
            // NULL. A legacy ProductId column on the header, if present, is made nullable too.
            // Both ALTERs sit in TRY/CATCH blocks with empty handlers, so if the change is refused
            // the batch moves on and the column stays as it was. The detail table's foreign key to
            // the header is added without checking that the header exists, because the header is
            // created earlier in this same batch. VariantId is added directly, without EXEC,
            // because no later statement in the batch refers to it.
            var sql = @"
IF OBJECT_ID(N'[dbo].[Bravatix_ProductPriceLists]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_ProductPriceLists](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_ProductPriceLists] PRIMARY KEY,
        [PriceType] [nvarchar](20) NOT NULL,
        [StartDate] [datetime] NOT NULL,
        [EndDate] [datetime] NOT NULL,
        [FirmId] [int] NULL,
        [CreateDate] [datetime] NOT NULL CONSTRAINT [DF_Bravatix_ProductPriceLists_CreateDate] DEFAULT(GETDATE()),
        [UpdateDate] [datetime] NULL,
        [CreatedBy] [nvarchar](100) NULL
    );
END

IF EXISTS (
    SELECT 1
    FROM sys.columns
    WHERE object_id = OBJECT_ID(N'dbo.Bravatix_ProductPriceLists')
      AND name = N'FirmId'
      AND is_nullable = 0
)
BEGIN
    BEGIN TRY
        EXEC(N'ALTER TABLE [dbo].[Bravatix_ProductPriceLists] ALTER COLUMN [FirmId] INT NULL;');
    END TRY
    BEGIN CATCH
    END CATCH
END

IF COL_LENGTH('dbo.Bravatix_ProductPriceLists', 'ProductId') IS NOT NULL
BEGIN
    BEGIN TRY
        EXEC(N'ALTER TABLE [dbo].[Bravatix_ProductPriceLists] ALTER COLUMN [ProductId] INT NULL;');
    END TRY
    BEGIN CATCH
    END CATCH
END

IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_Bravatix_ProductPriceLists_FirmId' AND object_id = OBJECT_ID(N'dbo.Bravatix_ProductPriceLists'))
BEGIN
    CREATE INDEX [IX_Bravatix_ProductPriceLists_FirmId] ON [dbo].[Bravatix_ProductPriceLists]([FirmId]);
END

IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_Bravatix_ProductPriceLists_DateRange' AND object_id = OBJECT_ID(N'dbo.Bravatix_ProductPriceLists'))
BEGIN
    CREATE INDEX [IX_Bravatix_ProductPriceLists_DateRange] ON [dbo].[Bravatix_ProductPriceLists]([StartDate], [EndDate]);
END

IF OBJECT_ID(N'[dbo].[Bravatix_ProductPriceListDetails]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_ProductPriceListDetails](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_ProductPriceListDetails] PRIMARY KEY,
        [PriceListId] [int] NOT NULL,
        [ProductId] [int] NOT NULL,
        [Price] [decimal](18,4) NOT NULL
    );
END

IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_Bravatix_ProductPriceListDetails_PriceListId' AND object_id = OBJECT_ID(N'dbo.Bravatix_ProductPriceListDetails'))
BEGIN
    CREATE INDEX [IX_Bravatix_ProductPriceListDetails_PriceListId] ON [dbo].[Bravatix_ProductPriceListDetails]([PriceListId]);
END

IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_Bravatix_ProductPriceListDetails_ProductId' AND object_id = OBJECT_ID(N'dbo.Bravatix_ProductPriceListDetails'))
BEGIN
    CREATE INDEX [IX_Bravatix_ProductPriceListDetails_ProductId] ON [dbo].[Bravatix_ProductPriceListDetails]([ProductId]);
END

IF NOT EXISTS (SELECT 1 FROM sys.foreign_keys WHERE name = N'FK_Bravatix_ProductPriceListDetails_Bravatix_ProductPriceLists_PriceListId')
BEGIN
    ALTER TABLE [dbo].[Bravatix_ProductPriceListDetails]
    ADD CONSTRAINT [FK_Bravatix_ProductPriceListDetails_Bravatix_ProductPriceLists_PriceListId]
        FOREIGN KEY ([PriceListId]) REFERENCES [dbo].[Bravatix_ProductPriceLists]([ID]);
END

IF COL_LENGTH(N'dbo.Bravatix_ProductPriceListDetails', N'VariantId') IS NULL
    ALTER TABLE [dbo].[Bravatix_ProductPriceListDetails] ADD [VariantId] INT NULL;
";

            // Same execution pattern as the other methods: one text command on the caller's
            // connection, default timeout, no result set.
            using (var cmd = new SqlCommand(sql, conn))
            {
                cmd.CommandType = CommandType.Text;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Opens a dedicated connection for the e-document schema and disposes it when the
        /// SqlConnection overload returns or throws.
        /// </summary>
        public static void EnsureEDocumentIntegrationTables(string connectionString)
        {
            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();
                // Only this call needs the open connection. Nothing else runs on it before it is
                // disposed.
                EnsureEDocumentIntegrationTables(conn);
            }
        }

        /// <summary>
        /// Ensures four tables: outbox, inbox, status history and alias cache. It then adds the
        /// reply and matching columns to the inbox.
        /// </summary>
        internal static void EnsureEDocumentIntegrationTables(SqlConnection conn)
        {
            // Outbox rows start as Direction 'OUT', Status 'PENDING' and RetryCount 0 unless the
            // insert says otherwise. The (Status, NextRetryDate) index covers lookups on that
            // pair. The outbox (DocumentType, DocumentUuid) index is not unique, so the same
            // document may be stored more than once. The inbox index on the same pair is unique,
            // so inserting a second inbox row with an equal type and UUID fails. Status history
            // allows many rows per document. The alias cache allows only one row per (Vkn,
            // DocumentType, AliasType, Alias). The seven reply columns are added together and
            // guarded only by the presence of ProfileId: if ProfileId already exists, the other
            // six are not checked. MatchedInvoiceId has its own check.
            var sql = @"
IF OBJECT_ID(N'[dbo].[Bravatix_EDocumentOutboxes]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_EDocumentOutboxes](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_EDocumentOutboxes] PRIMARY KEY,
        [DocumentType] [nvarchar](32) NOT NULL,
        [SourceDocumentId] [int] NULL,
        [DocumentUuid] [nvarchar](64) NULL,
        [DocumentId] [nvarchar](64) NULL,
        [Direction] [nvarchar](8) NOT NULL CONSTRAINT [DF_Bravatix_EDocumentOutbox_Direction] DEFAULT(N'OUT'),
        [Status] [nvarchar](32) NOT NULL CONSTRAINT [DF_Bravatix_EDocumentOutbox_Status] DEFAULT(N'PENDING'),
        [RetryCount] [int] NOT NULL CONSTRAINT [DF_Bravatix_EDocumentOutbox_RetryCount] DEFAULT(0),
        [NextRetryDate] [datetime] NULL,
        [LastAttemptDate] [datetime] NULL,
        [LastError] [nvarchar](max) NULL,
        [ClientTxnId] [nvarchar](128) NULL,
        [IntTxnId] [nvarchar](128) NULL,
        [CreateDate] [datetime] NOT NULL CONSTRAINT [DF_Bravatix_EDocumentOutbox_CreateDate] DEFAULT(GETDATE()),
        [UpdateDate] [datetime] NULL
    );
END

IF COL_LENGTH(N'dbo.Bravatix_EDocumentOutboxes', N'ErrorCode') IS NULL
    ALTER TABLE [dbo].[Bravatix_EDocumentOutboxes] ADD [ErrorCode] [nvarchar](32) NULL;

IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_Bravatix_EDocumentOutbox_Status_NextRetryDate' AND object_id = OBJECT_ID(N'dbo.Bravatix_EDocumentOutboxes'))
BEGIN
    CREATE INDEX [IX_Bravatix_EDocumentOutbox_Status_NextRetryDate] ON [dbo].[Bravatix_EDocumentOutboxes]([Status], [NextRetryDate]);
END

IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_Bravatix_EDocumentOutbox_DocumentType_DocumentUuid' AND object_id = OBJECT_ID(N'dbo.Bravatix_EDocumentOutboxes'))
BEGIN
    CREATE INDEX [IX_Bravatix_EDocumentOutbox_DocumentType_DocumentUuid] ON [dbo].[Bravatix_EDocumentOutboxes]([DocumentType], [DocumentUuid]);
END

IF OBJECT_ID(N'[dbo].[Bravatix_EDocumentInboxes]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_EDocumentInboxes](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_EDocumentInboxes] PRIMARY KEY,
        [DocumentType] [nvarchar](32) NOT NULL,
        [DocumentUuid] [nvarchar](64) NOT NULL,
        [DocumentId] [nvarchar](64) NULL,
        [Direction] [nvarchar](8) NOT NULL CONSTRAINT [DF_Bravatix_EDocumentInbox_Direction] DEFAULT(N'IN'),
        [SenderVkn] [nvarchar](32) NULL,
        [ReceiverVkn] [nvarchar](32) NULL,
        [IssueDate] [datetime] NULL,
        [HeaderJson] [nvarchar](max) NULL,
        [ContentPath] [nvarchar](500) NULL,
        [ReadMarkStatus] [nvarchar](32) NOT NULL CONSTRAINT [DF_Bravatix_EDocumentInbox_ReadMarkStatus] DEFAULT(N'PENDING'),
        [LastError] [nvarchar](max) NULL,
        [CreateDate] [datetime] NOT NULL CONSTRAINT [DF_Bravatix_EDocumentInbox_CreateDate] DEFAULT(GETDATE()),
        [UpdateDate] [datetime] NULL
    );
END

IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'UX_Bravatix_EDocumentInbox_DocumentType_DocumentUuid' AND object_id = OBJECT_ID(N'dbo.Bravatix_EDocumentInboxes'))
BEGIN
    CREATE UNIQUE INDEX [UX_Bravatix_EDocumentInbox_DocumentType_DocumentUuid] ON [dbo].[Bravatix_EDocumentInboxes]([DocumentType], [DocumentUuid]);
END

IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_Bravatix_EDocumentInbox_ReadMarkStatus' AND object_id = OBJECT_ID(N'dbo.Bravatix_EDocumentInboxes'))
BEGIN
    CREATE INDEX [IX_Bravatix_EDocumentInbox_ReadMarkStatus] ON [dbo].[Bravatix_EDocumentInboxes]([ReadMarkStatus]);
END

IF OBJECT_ID(N'[dbo].[Bravatix_EDocumentStatusHistory]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_EDocumentStatusHistory](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_EDocumentStatusHistory] PRIMARY KEY,
        [DocumentType] [nvarchar](32) NOT NULL,
        [DocumentUuid] [nvarchar](64) NULL,
        [DocumentId] [nvarchar](64) NULL,
        [Direction] [nvarchar](8) NULL,
        [StatusCode] [nvarchar](64) NULL,
        [StatusDescription] [nvarchar](500) NULL,
        [GibStatusCode] [nvarchar](64) NULL,
        [GibStatusDescription] [nvarchar](500) NULL,
        [IntTxnId] [nvarchar](128) NULL,
        [StatusDate] [datetime] NOT NULL CONSTRAINT [DF_Bravatix_EDocumentStatusHistory_StatusDate] DEFAULT(GETDATE()),
        [CreateDate] [datetime] NOT NULL CONSTRAINT [DF_Bravatix_EDocumentStatusHistory_CreateDate] DEFAULT(GETDATE())
    );
END

IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_Bravatix_EDocumentStatusHistory_DocumentType_DocumentUuid' AND object_id = OBJECT_ID(N'dbo.Bravatix_EDocumentStatusHistory'))
BEGIN
    CREATE INDEX [IX_Bravatix_EDocumentStatusHistory_DocumentType_DocumentUuid] ON [dbo].[Bravatix_EDocumentStatusHistory]([DocumentType], [DocumentUuid]);
END

IF OBJECT_ID(N'[dbo].[Bravatix_EDocumentAliasCaches]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_EDocumentAliasCaches](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_EDocumentAliasCaches] PRIMARY KEY,
        [Vkn] [nvarchar](32) NOT NULL,
        [DocumentType] [nvarchar](32) NOT NULL,
        [AliasType] [nvarchar](8) NOT NULL,
        [Alias] [nvarchar](256) NOT NULL,
        [Title] [nvarchar](500) NULL,
        [Unit] [nvarchar](32) NULL,
        [RegisterTime] [datetime] NULL,
        [IsActive] [bit] NOT NULL CONSTRAINT [DF_Bravatix_EDocumentAliasCache_IsActive] DEFAULT(1),
        [LastSyncDate] [datetime] NOT NULL CONSTRAINT [DF_Bravatix_EDocumentAliasCache_LastSyncDate] DEFAULT(GETDATE())
    );
END

IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'UX_Bravatix_EDocumentAliasCache_Key' AND object_id = OBJECT_ID(N'dbo.Bravatix_EDocumentAliasCaches'))
BEGIN
    CREATE UNIQUE INDEX [UX_Bravatix_EDocumentAliasCache_Key] ON [dbo].[Bravatix_EDocumentAliasCaches]([Vkn], [DocumentType], [AliasType], [Alias]);
END

-- Inbox tablosuna uygulama yanıtı (kabul/red) kolonları ekle
IF NOT EXISTS (SELECT 1 FROM sys.columns WHERE object_id = OBJECT_ID(N'dbo.Bravatix_EDocumentInboxes') AND name = N'ProfileId')
BEGIN
    ALTER TABLE [dbo].[Bravatix_EDocumentInboxes] ADD
        [ProfileId] [nvarchar](32) NULL,
        [ResponseStatus] [nvarchar](16) NULL,
        [ResponseDate] [datetime] NULL,
        [ResponseDeadline] [datetime] NULL,
        [SenderTitle] [nvarchar](500) NULL,
        [TotalAmount] [decimal](18,2) NULL,
        [CurrencyCode] [nvarchar](8) NULL;
END

IF NOT EXISTS (SELECT 1 FROM sys.columns WHERE object_id = OBJECT_ID(N'dbo.Bravatix_EDocumentInboxes') AND name = N'MatchedInvoiceId')
BEGIN
    ALTER TABLE [dbo].[Bravatix_EDocumentInboxes] ADD [MatchedInvoiceId] [int] NULL;
END
";

            // The whole multi-table script runs as one command. A failure partway leaves the
            // earlier tables in place, and a rerun continues from there thanks to the existence
            // checks.
            using (var cmd = new SqlCommand(sql, conn))
            {
                cmd.CommandType = CommandType.Text;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Wrapper that opens and disposes its own connection for the provider settings schema.
        /// </summary>
        public static void EnsureEDocumentProviderSettings(string connectionString)
        {
            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();
                EnsureEDocumentProviderSettings(conn);
            }
        }

        /// <summary>
        /// Ensures the per-company provider settings table and seeds one default row for the
        /// company with the lowest ID.
        /// </summary>
        internal static void EnsureEDocumentProviderSettings(SqlConnection conn)
        {
            // The unique index on CompanyId allows at most one settings row per company. The
            // foreign key to Bravatix_Companies is added only if that table exists. The seed picks
            // the lowest company ID with TOP(1) ... ORDER BY ID. If the table has no rows,
            // @DefaultCompanyId stays NULL and nothing is inserted. If a settings row already
            // exists for that company, it is left untouched. ProviderType is added last as NOT
            // NULL with a default, so SQL Server fills that default into rows that already exist.
            // For example, on a first run the seeded row is inserted before the column exists and
            // then receives the default when the column is added. On later runs the INSERT does
            // not name ProviderType, so the default applies again.
            var sql = @"
IF OBJECT_ID(N'[dbo].[Bravatix_EDocumentProviderSettings]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_EDocumentProviderSettings](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_EDocumentProviderSettings] PRIMARY KEY,
        [CompanyId] [int] NOT NULL,
        [IsActive] [bit] NOT NULL CONSTRAINT [DF_Bravatix_EDocumentProviderSettings_IsActive] DEFAULT(1),
        [EnvironmentType] [nvarchar](16) NOT NULL,
        [ServiceUrl] [nvarchar](500) NOT NULL,
        [UserName] [nvarchar](128) NOT NULL,
        [Password] [nvarchar](256) NOT NULL,
        [SenderIdentifier] [nvarchar](32) NOT NULL,
        [SenderPkAlias] [nvarchar](256) NULL,
        [SenderGbAlias] [nvarchar](256) NULL,
        [UpdateDate] [datetime] NOT NULL CONSTRAINT [DF_Bravatix_EDocumentProviderSettings_UpdateDate] DEFAULT(GETDATE())
    );
END

IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'UX_Bravatix_EDocumentProviderSettings_CompanyId' AND object_id = OBJECT_ID(N'dbo.Bravatix_EDocumentProviderSettings'))
BEGIN
    CREATE UNIQUE INDEX [UX_Bravatix_EDocumentProviderSettings_CompanyId] ON [dbo].[Bravatix_EDocumentProviderSettings]([CompanyId]);
END

IF NOT EXISTS (SELECT 1 FROM sys.foreign_keys WHERE name = N'FK_Bravatix_EDocumentProviderSettings_Bravatix_Companies_CompanyId')
BEGIN
    IF OBJECT_ID(N'[dbo].[Bravatix_Companies]', N'U') IS NOT NULL
    BEGIN
        ALTER TABLE [dbo].[Bravatix_EDocumentProviderSettings]
        ADD CONSTRAINT [FK_Bravatix_EDocumentProviderSettings_Bravatix_Companies_CompanyId]
            FOREIGN KEY ([CompanyId]) REFERENCES [dbo].[Bravatix_Companies]([ID]);
    END
END

DECLARE @DefaultCompanyId INT;
SELECT TOP(1) @DefaultCompanyId = [ID] FROM [dbo].[Bravatix_Companies] ORDER BY [ID];

IF @DefaultCompanyId IS NOT NULL
   AND NOT EXISTS (
       SELECT 1
       FROM [dbo].[Bravatix_EDocumentProviderSettings]
       WHERE [CompanyId] = @DefaultCompanyId
   )
BEGIN
    INSERT INTO [dbo].[Bravatix_EDocumentProviderSettings]
    (
        [CompanyId],
        [IsActive],
        [EnvironmentType],
        [ServiceUrl],
        [UserName],
        [Password],
        [SenderIdentifier],
        [SenderPkAlias],
        [SenderGbAlias],
        [UpdateDate]
    )
    VALUES
    (
        @DefaultCompanyId,
        1,
        N'TEST',
        N'https://apitest.izibiz.com.tr',
        N'YOUR_USERNAME',
        N'YOUR_PASSWORD',
        N'1111111111',
        NULL,
        NULL,
        GETDATE()
    );
END

-- ProviderType kolonu ekle (çoklu entegratör desteği)
IF NOT EXISTS (SELECT 1 FROM sys.columns WHERE object_id = OBJECT_ID(N'dbo.Bravatix_EDocumentProviderSettings') AND name = N'ProviderType')
BEGIN
    ALTER TABLE [dbo].[Bravatix_EDocumentProviderSettings] ADD [ProviderType] [nvarchar](32) NOT NULL CONSTRAINT [DF_Bravatix_EDocumentProviderSettings_ProviderType] DEFAULT(N'IZIBIZ');
END
";

            // Executes the settings batch on the caller's open connection. No result is read back.
            using (var cmd = new SqlCommand(sql, conn))
            {
                cmd.CommandType = CommandType.Text;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Opens a connection from the string and delegates to the overload that takes an open
        /// SqlConnection. The using block closes the connection even when that call throws.
        /// </summary>
        public static void EnsureRolesAndPermissions(string connectionString)
        {
            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();
                EnsureRolesAndPermissions(conn);
            }
        }
    }
}
