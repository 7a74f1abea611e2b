/*
 * Brings a SQL Server database up to the schema and seed data the application expects, by running
 * T-SQL batches on an open connection. EnsureAll opens one connection and runs every Ensure step
 * on it in a fixed order. Later steps rely on earlier ones: the default warehouse needs a company
 * row, the consignment tables have foreign keys to firms, invoices and products, and the CompanyId
 * columns are added to tables created earlier. The batches shown here check OBJECT_ID, COL_LENGTH
 * or existing rows first, so running them again leaves existing objects and rows alone, while the
 * consignment views are dropped and recreated on every run. The overloads that take a connection
 * string open a private connection to run a single step.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using WelroRex.Core.Numbering;

namespace WelroRex.Helpers
{
    internal static partial class CompanySchema
    {
        /// <summary>
        /// Seeds defaults group by group. Each FixedDefinitions group is checked only by its Type,
        /// so if one currency row is deleted but others of Type 3 remain, nothing is re-inserted;
        /// only when no Type 3 row is left does the whole set come back. Each group marks exactly
        /// one row with IsDefault = 1. The warehouse and the cash box are inserted only when their
        /// tables are completely empty.
        /// </summary>
        internal static void EnsureDefaultData(SqlConnection conn)
        {
            // The script runs as one batch, so @DefCompanyId is declared inside the IF block and
            // lives until the batch ends. It takes the lowest company ID; with no company rows it
            // stays NULL, which is why EnsureAll runs EnsureCompanies before this step. The cash
            // box currency 'TRY' is the same code as the default Type 3 currency row.
            using (var cmd = new SqlCommand(@"
-- ═══════════════════════════════════════════════════════════════════════════════
-- VARSAYILAN SABİT TANIMLAR (FixedDefinitions)
-- ═══════════════════════════════════════════════════════════════════════════════

-- Type 3: Para Birimleri
IF NOT EXISTS (SELECT 1 FROM [dbo].[Bravatix_FixedDefinitions] WHERE [Type] = 3)
BEGIN
    INSERT INTO [dbo].[Bravatix_FixedDefinitions]([Code],[Name],[Type],[IsActive],[IsDefault])
    VALUES
        (N'TRY', N'Türk Lirası',     3, 1, 1),
        (N'USD', N'ABD Doları',       3, 1, 0),
        (N'EUR', N'Euro',             3, 1, 0),
        (N'GBP', N'İngiliz Sterlini', 3, 1, 0),
        (N'CHF', N'İsviçre Frangı',   3, 1, 0);
END

-- Type 4: Ödeme Türleri
IF NOT EXISTS (SELECT 1 FROM [dbo].[Bravatix_FixedDefinitions] WHERE [Type] = 4)
BEGIN
    INSERT INTO [dbo].[Bravatix_FixedDefinitions]([Code],[Name],[Type],[IsActive],[IsDefault])
    VALUES
        (N'NAKIT',   N'Nakit',             4, 1, 1),
        (N'CEK',     N'Çek',              4, 1, 0),
        (N'HAVALE',  N'Banka Havale/EFT', 4, 1, 0),
        (N'KREDI',   N'Kredi Kartı',      4, 1, 0),
        (N'VADELI',  N'Vadeli',            4, 1, 0);
END

-- Type 1: Çek Tipleri
IF NOT EXISTS (SELECT 1 FROM [dbo].[Bravatix_FixedDefinitions] WHERE [Type] = 1)
BEGIN
    INSERT INTO [dbo].[Bravatix_FixedDefinitions]([Code],[Name],[Type],[IsActive],[IsDefault])
    VALUES
        (N'MUSTERI_CEK',   N'Müşteri Çeki',   1, 1, 1),
        (N'FIRMA_CEK',     N'Firma Çeki',     1, 1, 0),
        (N'MUSTERI_SENET', N'Müşteri Senedi', 1, 1, 0),
        (N'FIRMA_SENET',   N'Firma Senedi',   1, 1, 0);
END

-- Type 2: Çek/Senet Durumları
IF NOT EXISTS (SELECT 1 FROM [dbo].[Bravatix_FixedDefinitions] WHERE [Type] = 2)
BEGIN
    INSERT INTO [dbo].[Bravatix_FixedDefinitions]([Code],[Name],[Type],[IsActive],[IsDefault])
    VALUES
        (N'PORTFOYDE',    N'Portföyde',       2, 1, 1),
        (N'TAHSILE',      N'Tahsile Verilen', 2, 1, 0),
        (N'TAHSIL',       N'Tahsil Edilen',   2, 1, 0),
        (N'CIRO',         N'Ciro Edilen',     2, 1, 0),
        (N'IADE',         N'İade Edilen',     2, 1, 0),
        (N'KARSILIKS',    N'Karşılıksız',     2, 1, 0),
        (N'PROTESTO',     N'Protesto',        2, 1, 0),
        (N'ODENDI',       N'Ödendi',          2, 1, 0);
END

-- ═══════════════════════════════════════════════════════════════════════════════
-- VARSAYILAN DEPO
-- ═══════════════════════════════════════════════════════════════════════════════
IF NOT EXISTS (SELECT 1 FROM [dbo].[Bravatix_Warehouses])
BEGIN
    DECLARE @DefCompanyId INT;
    SELECT TOP(1) @DefCompanyId = [ID] FROM [dbo].[Bravatix_Companies] ORDER BY [ID];

    INSERT INTO [dbo].[Bravatix_Warehouses]([CompanyId],[Code],[Name],[IsActive],[IsStore],[CreatedDate])
    VALUES(@DefCompanyId, N'MERKEZ', N'Merkez Depo', 1, 0, GETDATE());
END

-- ═══════════════════════════════════════════════════════════════════════════════
-- VARSAYILAN KASA
-- ═══════════════════════════════════════════════════════════════════════════════
IF NOT EXISTS (SELECT 1 FROM [dbo].[Bravatix_CashBoxes])
BEGIN
    INSERT INTO [dbo].[Bravatix_CashBoxes]([KasaName],[KasaCode],[Currency],[Status])
    VALUES(N'Merkez Kasa', N'MERKEZ', N'TRY', 1);
END
", conn))
            {
                cmd.CommandType = CommandType.Text;
                // Every IF block goes to the server in one round trip. No explicit transaction is
                // opened, so in SQL Server's default autocommit mode each INSERT commits on its
                // own. If a later block fails, the groups before it stay inserted, and the
                // SqlException reaches the caller.
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The steps share the one open connection and run strictly in this order. An exception in
        /// any step skips every step after it. The using block still closes the connection, so
        /// calling EnsureAll again resumes safely through the guarded batches.
        /// </summary>
        public static void EnsureAll(string connectionString)
        {
            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();
                // Runs before every step that names Bravatix_ tables.
                EnsureBravatixTableNames(conn);
                EnsureCoreTables(conn);
                // The numbering schema is set up on this same connection, before the companies,
                // users and seed data steps.
                SqlServerDocumentNumberator.EnsureSchema(conn);
                EnsureCompanies(conn);
                EnsureUsers(conn);
                EnsureRolesAndPermissions(conn);
                EnsureBranchTables(conn);
                // Must stay after EnsureCompanies, because the default warehouse takes its
                // CompanyId from the lowest existing company ID.
                EnsureDefaultData(conn);
                EnsureAuditLog(conn);
                EnsureKasaMovements(conn);
                EnsureOperationalDimensions(conn);
                EnsureServiceCards(conn);
                EnsureProductPriceLists(conn);
                EnsureFirmCardColumns(conn);
                EnsureEDocumentIntegrationTables(conn);
                EnsureEDocumentProviderSettings(conn);
                EnsureDefaultReportTemplates(conn);
                EnsureProductStockFields(conn);
                EnsurePOSFavorites(conn);
                EnsureReportPermissions(conn);
                EnsureReportDefinitions(conn);
                EnsureViews(conn);
                EnsureSessions(conn);
                EnsureAccountingTables(conn);
                EnsureRepresentativeTables(conn);
                EnsureFeedbackAndJira(conn);
                // CREATE TABLE with a FOREIGN KEY fails when the referenced table is missing. This
                // step must therefore stay after the steps that create Bravatix_Firms,
                // Bravatix_Invoices and Bravatix_Products.
                EnsureConsignmentTables(conn);
                EnsureEuTaxTables(conn);
                EnsureVariantTemplateTables(conn);
                EnsureProductVariantTables(conn);
				EnsureMarketplaceTables(conn);
                // Kept near the end because its ALTER TABLE statements target tables built by
                // earlier steps. COL_LENGTH also returns NULL when the table itself is missing, so
                // running this first would send ALTER TABLE at a table that does not exist and
                // fail the batch.
                EnsureCardCompanyIdColumns(conn);
                EnsureCurrencyExchangeRateTables(conn);
            }
        }

        /// <summary>
        /// Adds a nullable CompanyId to each listed table that lacks it. Rows that already exist
        /// keep NULL, except in Units, where every row gets 1, and in CashBoxes, where every row
        /// gets the lowest company ID. Categories also gets ParentId, with a self-referencing
        /// foreign key and an index. The UPDATEs go through EXEC because SQL Server compiles the
        /// whole batch first, and at that point the column added in the same batch does not exist
        /// yet. Dynamic SQL is compiled only when it runs, after the ALTER.
        /// </summary>
        internal static void EnsureCardCompanyIdColumns(SqlConnection conn)
        {
            using (var cmd = new SqlCommand(@"
IF COL_LENGTH(N'dbo.Bravatix_Services', N'CompanyId') IS NULL
    ALTER TABLE [dbo].[Bravatix_Services] ADD [CompanyId] INT NULL;

IF COL_LENGTH(N'dbo.Bravatix_Categories', N'CompanyId') IS NULL
    ALTER TABLE [dbo].[Bravatix_Categories] ADD [CompanyId] INT NULL;

IF COL_LENGTH(N'dbo.Bravatix_Categories', N'ParentId') IS NULL
BEGIN
    ALTER TABLE [dbo].[Bravatix_Categories] ADD [ParentId] INT NULL;
    ALTER TABLE [dbo].[Bravatix_Categories] ADD CONSTRAINT [FK_Bravatix_Categories_ParentCategory] FOREIGN KEY ([ParentId]) REFERENCES [dbo].[Bravatix_Categories]([ID]);
    CREATE NONCLUSTERED INDEX [IX_Bravatix_Categories_ParentId] ON [dbo].[Bravatix_Categories]([ParentId]);
END

IF COL_LENGTH(N'dbo.Bravatix_Units', N'CompanyId') IS NULL
BEGIN
    ALTER TABLE [dbo].[Bravatix_Units] ADD [CompanyId] INT NULL;
    EXEC(N'UPDATE [dbo].[Bravatix_Units] SET [CompanyId] = 1');
    CREATE NONCLUSTERED INDEX [IX_Bravatix_Units_CompanyId] ON [dbo].[Bravatix_Units]([CompanyId]);
END

IF COL_LENGTH(N'dbo.Bravatix_Banks', N'CompanyId') IS NULL
    ALTER TABLE [dbo].[Bravatix_Banks] ADD [CompanyId] INT NULL;

IF COL_LENGTH(N'dbo.Bravatix_CashBoxes', N'CompanyId') IS NULL
BEGIN
    ALTER TABLE [dbo].[Bravatix_CashBoxes] ADD [CompanyId] INT NULL;
    EXEC(N'UPDATE [dbo].[Bravatix_CashBoxes] SET [CompanyId] = (SELECT TOP(1) [ID] FROM [dbo].[Bravatix_Companies] ORDER BY [ID])');
END

IF COL_LENGTH(N'dbo.Bravatix_DocumentSequences', N'CompanyId') IS NULL
    ALTER TABLE [dbo].[Bravatix_DocumentSequences] ADD [CompanyId] INT NULL;

IF COL_LENGTH(N'dbo.Bravatix_EDocumentInboxes', N'CompanyId') IS NULL
    ALTER TABLE [dbo].[Bravatix_EDocumentInboxes] ADD [CompanyId] INT NULL;

IF COL_LENGTH(N'dbo.Bravatix_EDocumentOutboxes', N'CompanyId') IS NULL
    ALTER TABLE [dbo].[Bravatix_EDocumentOutboxes] ADD [CompanyId] INT NULL;

IF COL_LENGTH(N'dbo.Bravatix_Cheques', N'CompanyId') IS NULL
    ALTER TABLE [dbo].[Bravatix_Cheques] ADD [CompanyId] INT NULL;

-- F7: Bagimsiz sorgulanan tablolar
IF COL_LENGTH(N'dbo.Bravatix_Offers', N'CompanyId') IS NULL
    ALTER TABLE [dbo].[Bravatix_Offers] ADD [CompanyId] INT NULL;

IF COL_LENGTH(N'dbo.Bravatix_Quotes', N'CompanyId') IS NULL
    ALTER TABLE [dbo].[Bravatix_Quotes] ADD [CompanyId] INT NULL;

IF COL_LENGTH(N'dbo.Bravatix_ManualOffers', N'CompanyId') IS NULL
    ALTER TABLE [dbo].[Bravatix_ManualOffers] ADD [CompanyId] INT NULL;

IF COL_LENGTH(N'dbo.Bravatix_StockCounts', N'CompanyId') IS NULL
    ALTER TABLE [dbo].[Bravatix_StockCounts] ADD [CompanyId] INT NULL;

IF COL_LENGTH(N'dbo.Bravatix_CashBoxMovements', N'CompanyId') IS NULL
    ALTER TABLE [dbo].[Bravatix_CashBoxMovements] ADD [CompanyId] INT NULL;

IF COL_LENGTH(N'dbo.Bravatix_Notifications', N'CompanyId') IS NULL
    ALTER TABLE [dbo].[Bravatix_Notifications] ADD [CompanyId] INT NULL;

IF COL_LENGTH(N'dbo.Bravatix_NotificationRules', N'CompanyId') IS NULL
    ALTER TABLE [dbo].[Bravatix_NotificationRules] ADD [CompanyId] INT NULL;

IF COL_LENGTH(N'dbo.Bravatix_ApprovalRules', N'CompanyId') IS NULL
    ALTER TABLE [dbo].[Bravatix_ApprovalRules] ADD [CompanyId] INT NULL;

IF COL_LENGTH(N'dbo.Bravatix_ApprovalRequests', N'CompanyId') IS NULL
    ALTER TABLE [dbo].[Bravatix_ApprovalRequests] ADD [CompanyId] INT NULL;

IF COL_LENGTH(N'dbo.Bravatix_MailSettings', N'CompanyId') IS NULL
    ALTER TABLE [dbo].[Bravatix_MailSettings] ADD [CompanyId] INT NULL;

IF COL_LENGTH(N'dbo.Bravatix_WhatsAppSettings', N'CompanyId') IS NULL
    ALTER TABLE [dbo].[Bravatix_WhatsAppSettings] ADD [CompanyId] INT NULL;

IF COL_LENGTH(N'dbo.Bravatix_ReportDefinitions', N'CompanyId') IS NULL
    ALTER TABLE [dbo].[Bravatix_ReportDefinitions] ADD [CompanyId] INT NULL;

IF COL_LENGTH(N'dbo.Bravatix_ReportTemplates', N'CompanyId') IS NULL
    ALTER TABLE [dbo].[Bravatix_ReportTemplates] ADD [CompanyId] INT NULL;

IF COL_LENGTH(N'dbo.Bravatix_EDocumentAliasCaches', N'CompanyId') IS NULL
    ALTER TABLE [dbo].[Bravatix_EDocumentAliasCaches] ADD [CompanyId] INT NULL;

IF COL_LENGTH(N'dbo.Bravatix_UserDefinedInfos', N'CompanyId') IS NULL
    ALTER TABLE [dbo].[Bravatix_UserDefinedInfos] ADD [CompanyId] INT NULL;

IF COL_LENGTH(N'dbo.Bravatix_ProductAttributes', N'CompanyId') IS NULL
    ALTER TABLE [dbo].[Bravatix_ProductAttributes] ADD [CompanyId] INT NULL;

IF COL_LENGTH(N'dbo.Bravatix_ProductVariantGroups', N'CompanyId') IS NULL
    ALTER TABLE [dbo].[Bravatix_ProductVariantGroups] ADD [CompanyId] INT NULL;

IF COL_LENGTH(N'dbo.Bravatix_CustomerTaxCategories', N'CompanyId') IS NULL
    ALTER TABLE [dbo].[Bravatix_CustomerTaxCategories] ADD [CompanyId] INT NULL;

IF COL_LENGTH(N'dbo.Bravatix_ViesValidationLogs', N'CompanyId') IS NULL
    ALTER TABLE [dbo].[Bravatix_ViesValidationLogs] ADD [CompanyId] INT NULL;

IF COL_LENGTH(N'dbo.Bravatix_DocumentNumberRules', N'CompanyId') IS NULL
    ALTER TABLE [dbo].[Bravatix_DocumentNumberRules] ADD [CompanyId] INT NULL;
", conn))
            {
                cmd.CommandType = CommandType.Text;
                // Like the seed batch, all the ALTERs travel in one round trip. Each change
                // commits as it runs, so a failure partway keeps the columns added before it.
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Geri uyum: sadece konsinye tablolarını garanti altına alır.
        /// Uygulama başlangıcı artık EnsureAll() üzerinden EnsureConsignmentTables’ı da çağırıyor.
        /// </summary>
        public static void EnsureConsignmentTables(string connectionString)
        {
            // The private connection is opened and then disposed after the single step, even if
            // that step throws.
            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();
                EnsureConsignmentTables(conn);
            }
        }

        /// <summary>
        /// Creates the four consignment tables in dependency order: receipts, receipt lines,
        /// deliveries, then delivery lines. Deleting a receipt cascades to its lines, and deleting
        /// a delivery cascades to its lines. Deliveries and delivery lines point at receipts and
        /// receipt lines without cascade, so a receipt with recorded deliveries can be deleted only
        /// after those deliveries are removed.
        /// </summary>
        internal static void EnsureConsignmentTables(SqlConnection conn)
        {
            // New receipts default to Status 0 and to the server time for CreateDate. CompanyId is
            // nullable, so a receipt may have no company.
            using (var cmd = new SqlCommand(@"
IF OBJECT_ID(N'[dbo].[Bravatix_ConsignmentReceipts]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_ConsignmentReceipts](
        [ID]            [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_ConsignmentReceipts] PRIMARY KEY,
        [SlipNo]        [nvarchar](30) NOT NULL,
        [ReceiptDate]   [datetime] NOT NULL,
        [DueDate]       [date] NULL,
        [FirmId]        [int] NOT NULL,
        [InvoiceId]     [int] NULL,
        [Status]        [int] NOT NULL CONSTRAINT [DF_ConsignmentReceipts_Status] DEFAULT(0),
        [Notes]         [nvarchar](500) NULL,
        [CompanyId]     [int] NULL,
        [CreateDate]    [datetime] NOT NULL CONSTRAINT [DF_ConsignmentReceipts_CreateDate] DEFAULT(GETDATE()),
        [CreatedBy]     [nvarchar](100) NOT NULL,
        [UpdateDate]    [datetime] NULL,
        [UpdatedBy]     [nvarchar](100) NULL,
        CONSTRAINT [FK_ConsignmentReceipts_Firm]    FOREIGN KEY ([FirmId])    REFERENCES [dbo].[Bravatix_Firms]([ID]),
        CONSTRAINT [FK_ConsignmentReceipts_Invoice] FOREIGN KEY ([InvoiceId]) REFERENCES [dbo].[Bravatix_Invoices]([ID])
    );
    CREATE INDEX [IX_ConsignmentReceipts_FirmId]    ON [dbo].[Bravatix_ConsignmentReceipts]([FirmId]);
    CREATE INDEX [IX_ConsignmentReceipts_InvoiceId] ON [dbo].[Bravatix_ConsignmentReceipts]([InvoiceId]);
    CREATE INDEX [IX_ConsignmentReceipts_CompanyId] ON [dbo].[Bravatix_ConsignmentReceipts]([CompanyId]);
END", conn)) { cmd.ExecuteNonQuery(); }

            // The CREATE above is skipped whenever the table already exists, so this covers a
            // receipts table that exists without CompanyId. The ALTER runs through EXEC, as in
            // EnsureCardCompanyIdColumns.
            using (var cmd = new SqlCommand(@"IF COL_LENGTH('dbo.Bravatix_ConsignmentReceipts', 'CompanyId') IS NULL
    EXEC(N'ALTER TABLE [dbo].[Bravatix_ConsignmentReceipts] ADD [CompanyId] INT NULL;');", conn))
            { cmd.ExecuteNonQuery(); }

            // ReceivedQty keeps three decimals, so 12.5 is stored as 12.500. UnitId is optional
            // and has no foreign key here.
            using (var cmd = new SqlCommand(@"
IF OBJECT_ID(N'[dbo].[Bravatix_ConsignmentReceiptLines]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_ConsignmentReceiptLines](
        [ID]                    [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_ConsignmentReceiptLines] PRIMARY KEY,
        [ConsignmentReceiptId]  [int] NOT NULL,
        [ProductId]             [int] NOT NULL,
        [ReceivedQty]           [decimal](18,3) NOT NULL,
        [UnitId]                [int] NULL,
        [Notes]                 [nvarchar](200) NULL,
        CONSTRAINT [FK_ConsignmentReceiptLines_Receipt] FOREIGN KEY ([ConsignmentReceiptId]) REFERENCES [dbo].[Bravatix_ConsignmentReceipts]([ID]) ON DELETE CASCADE,
        CONSTRAINT [FK_ConsignmentReceiptLines_Product] FOREIGN KEY ([ProductId]) REFERENCES [dbo].[Bravatix_Products]([ID])
    );
    CREATE INDEX [IX_ConsignmentReceiptLines_ReceiptId] ON [dbo].[Bravatix_ConsignmentReceiptLines]([ConsignmentReceiptId]);
END", conn)) { cmd.ExecuteNonQuery(); }

            // Each delivery belongs to exactly one receipt. Its lines must point at lines of
            // receipts, and the delivery table does not check that those lines belong to this
            // delivery's own receipt.
            using (var cmd = new SqlCommand(@"
IF OBJECT_ID(N'[dbo].[Bravatix_ConsignmentDeliveries]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_ConsignmentDeliveries](
        [ID]                    [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_ConsignmentDeliveries] PRIMARY KEY,
        [SlipNo]                [nvarchar](30) NOT NULL,
        [DeliveryDate]          [datetime] NOT NULL,
        [ConsignmentReceiptId]  [int] NOT NULL,
        [ReceivedBy]            [nvarchar](200) NULL,
        [Notes]                 [nvarchar](500) NULL,
        [CompanyId]             [int] NULL,
        [CreateDate]            [datetime] NOT NULL CONSTRAINT [DF_ConsignmentDeliveries_CreateDate] DEFAULT(GETDATE()),
        [CreatedBy]             [nvarchar](100) NOT NULL,
        [UpdateDate]            [datetime] NULL,
        [UpdatedBy]             [nvarchar](100) NULL,
        CONSTRAINT [FK_ConsignmentDeliveries_Receipt] FOREIGN KEY ([ConsignmentReceiptId]) REFERENCES [dbo].[Bravatix_ConsignmentReceipts]([ID])
    );
    CREATE INDEX [IX_ConsignmentDeliveries_ReceiptId] ON [dbo].[Bravatix_ConsignmentDeliveries]([ConsignmentReceiptId]);
END", conn)) { cmd.ExecuteNonQuery(); }

            // Same check as for receipts, for a deliveries table that exists without CompanyId.
            using (var cmd = new SqlCommand(@"IF COL_LENGTH('dbo.Bravatix_ConsignmentDeliveries', 'CompanyId') IS NULL
    EXEC(N'ALTER TABLE [dbo].[Bravatix_ConsignmentDeliveries] ADD [CompanyId] INT NULL;');", conn))
            { cmd.ExecuteNonQuery(); }

            // A receipt line may appear in many delivery lines, so partial deliveries add up. The
            // views below sum DeliveredQty per receipt line to get the remaining quantity. No
            // constraint here stops the deliveries from exceeding ReceivedQty.
            using (var cmd = new SqlCommand(@"
IF OBJECT_ID(N'[dbo].[Bravatix_ConsignmentDeliveryLines]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_ConsignmentDeliveryLines](
        [ID]                       [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_ConsignmentDeliveryLines] PRIMARY KEY,
        [ConsignmentDeliveryId]    [int] NOT NULL,
        [ConsignmentReceiptLineId] [int] NOT NULL,
        [DeliveredQty]             [decimal](18,3) NOT NULL,
        CONSTRAINT [FK_ConsignmentDeliveryLines_Delivery]    FOREIGN KEY ([ConsignmentDeliveryId])    REFERENCES [dbo].[Bravatix_ConsignmentDeliveries]([ID]) ON DELETE CASCADE,
        CONSTRAINT [FK_ConsignmentDeliveryLines_ReceiptLine] FOREIGN KEY ([ConsignmentReceiptLineId]) REFERENCES [dbo].[Bravatix_ConsignmentReceiptLines]([ID])
    );
    CREATE INDEX [IX_ConsignmentDeliveryLines_DeliveryId] ON [dbo].[Bravatix_ConsignmentDeliveryLines]([ConsignmentDeliveryId]);
END", conn)) { cmd.ExecuteNonQuery(); }
            
            // The views run only after all four tables exist, because they select from them. They
            // are rebuilt on every run, so a changed view definition takes effect at the next
            // startup.
            CreateView_ConsignmentReceiptList(conn);
            CreateView_ConsignmentBalance(conn);
        }

        /// <summary>
        /// Gives one row per receipt, including receipts with no lines, thanks to the LEFT JOIN.
        /// Those rows get LineCount 0 and totals of 0 through ISNULL. Delivered amounts are first
        /// summed per receipt line in the subquery so each line joins at most once. For example, a
        /// line with ReceivedQty 10 and deliveries of 3 and 4 joined directly would appear twice
        /// and inflate TotalReceivedQty to 20. With the subquery it gives Received 10, Delivered 7
        /// and Remaining 3.
        /// </summary>
        private static void CreateView_ConsignmentReceiptList(SqlConnection conn)
        {
            DropAndCreateView(conn, "vw_ConsignmentReceiptList", @"
CREATE VIEW dbo.vw_ConsignmentReceiptList AS
SELECT
    cr.ID,
    cr.SlipNo,
    cr.ReceiptDate,
    cr.DueDate,
    cr.Status,
    cr.FirmId,
    f.Definition AS FirmName,
    cr.InvoiceId,
    cr.Notes,
    cr.CompanyId,
    cr.CreateDate,
    cr.CreatedBy,
    COUNT(crl.ID) AS LineCount,
    ISNULL(SUM(crl.ReceivedQty), 0) AS TotalReceivedQty,
    ISNULL(SUM(cdl_sum.DeliveredQty), 0) AS TotalDeliveredQty,
    ISNULL(SUM(crl.ReceivedQty), 0) - ISNULL(SUM(cdl_sum.DeliveredQty), 0) AS TotalRemainingQty
FROM Bravatix_ConsignmentReceipts cr
JOIN Bravatix_Firms f ON f.ID = cr.FirmId
LEFT JOIN Bravatix_ConsignmentReceiptLines crl ON crl.ConsignmentReceiptId = cr.ID
LEFT JOIN (
    SELECT cdl.ConsignmentReceiptLineId, SUM(cdl.DeliveredQty) AS DeliveredQty
    FROM Bravatix_ConsignmentDeliveryLines cdl
    GROUP BY cdl.ConsignmentReceiptLineId
) cdl_sum ON cdl_sum.ConsignmentReceiptLineId = crl.ID
GROUP BY
    cr.ID, cr.SlipNo, cr.ReceiptDate, cr.DueDate, cr.Status,
    cr.FirmId, f.Definition, cr.InvoiceId, cr.Notes, cr.CompanyId, cr.CreateDate, cr.CreatedBy
");
        }

        /// <summary>
        /// Gives one row per receipt line; receipts without lines drop out because of the inner
        /// join, and receipts with Status 3 are left out. Delivery lines are joined directly, but
        /// crl.ReceivedQty is in the GROUP BY rather than summed, so repeated delivery rows do not
        /// multiply it. For example, ReceivedQty 10 with deliveries of 3 and 4 gives DeliveredQty 7
        /// and RemainingQty 3; with no deliveries it gives 0 and 10.
        /// </summary>
        private static void CreateView_ConsignmentBalance(SqlConnection conn)
        {
            DropAndCreateView(conn, "vw_ConsignmentBalance", @"
CREATE VIEW dbo.vw_ConsignmentBalance AS
SELECT
    crl.ID AS ReceiptLineId,
    cr.ID AS ConsignmentReceiptId,
    cr.SlipNo AS ReceiptSlipNo,
    cr.ReceiptDate,
    cr.DueDate,
    cr.Status,
    cr.FirmId,
    f.Definition AS FirmName,
    cr.InvoiceId,
    cr.CompanyId,
    crl.ProductId,
    p.Name AS ProductName,
    crl.ReceivedQty,
    ISNULL(SUM(cdl.DeliveredQty), 0) AS DeliveredQty,
    crl.ReceivedQty - ISNULL(SUM(cdl.DeliveredQty), 0) AS RemainingQty
FROM Bravatix_ConsignmentReceipts cr
JOIN Bravatix_ConsignmentReceiptLines crl ON crl.ConsignmentReceiptId = cr.ID
JOIN Bravatix_Firms f ON f.ID = cr.FirmId
JOIN Bravatix_Products p ON p.ID = crl.ProductId
LEFT JOIN Bravatix_ConsignmentDeliveryLines cdl ON cdl.ConsignmentReceiptLineId = crl.ID
WHERE cr.Status <> 3
GROUP BY
    crl.ID, cr.ID, cr.SlipNo, cr.ReceiptDate, cr.DueDate, cr.Status,
    cr.FirmId, f.Definition, cr.InvoiceId, cr.CompanyId, crl.ProductId, p.Name, crl.ReceivedQty
");
        }

        /// <summary>
        /// Geri uyum: sadece EU vergi tablolarını garanti altına alır.
        /// Uygulama başlangıcı artık EnsureAll() içinde EnsureEuTaxTables’ı çağırıyor.
        /// </summary>
        public static void EnsureEuTaxTables(string connectionString)
        {
            // Opens and disposes its own connection so the EU tax step can run on its own, outside
            // EnsureAll.
            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();
                EnsureEuTaxTables(conn);
            }
        }
    }
}
