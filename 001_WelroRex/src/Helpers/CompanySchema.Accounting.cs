/*
 * Builds SQL Server schema objects for a company database. These are a view that derives each
 * firm's balance from invoices, cheques, cash-box movements and account slip lines; a sessions
 * table; and the accounting tables with their permission rows. Each Ensure method has a
 * connection-string overload that opens a connection and hands it to the SqlConnection overload.
 * That overload runs batches guarded by OBJECT_ID, COL_LENGTH or NOT EXISTS checks, so repeated
 * calls leave existing objects as they are. Inside EnsureAccountingTables the batches run in
 * dependency order, and seeding the chart of accounts comes last.
 */
using System.Data.SqlClient;

namespace WelroRex.Helpers
{
    internal static partial class CompanySchema
    {
        /// <summary>
        /// Defines vw_CariHesapList with one row per firm, where BalanceAmount adds the invoice,
        /// cheque, cash-box and slip balances, each ISNULL'd to 0 so a firm with no activity shows
        /// 0. A cheque whose status name contains any of the listed status substrings counts 0.
        /// Otherwise a type containing 'gelen' subtracts the amount and 'verilen' or 'giden' adds
        /// it. Cash movement type 1 subtracts and type 2 adds; slip lines add debit minus credit.
        /// BalanceDisplay is '0,00' for zero, else the absolute value in tr-TR N2 plus B when
        /// positive or A when negative, e.g. -1234.5 gives '1.234,50 (A)'.
        /// </summary>
        private static void CreateView_CariHesapList(SqlConnection conn)
        {
            // Line types 3 and 4 are adjustments on the nearest earlier line of type 1 or 2
            // (ParentAmount, 0 if there is none). Quantity is a percent of that amount and
            // UnitPrice a fixed sum, each clamped at 0. Example: a parent of 10 × 50 = 500 and an
            // adjustment with Quantity 10 and UnitPrice 5 give 500 × 10 / 100 + 5 = 55. An invoice
            // adds subtotal, VAT and expenses, subtracts discounts, then is multiplied by +1 for
            // types 1 and 2, −1 for 11 and 12, and 0 for any other type. The listed Turkish
            // letters are folded to ASCII before LOWER so the ASCII LIKE patterns match.
            DropAndCreateView(conn, "vw_CariHesapList", @"
CREATE VIEW dbo.vw_CariHesapList AS
WITH
InvLines AS (
    SELECT InvoiceId,
        SUM(Quantity * UnitPrice)                   AS SubTotal,
        SUM(Quantity * UnitPrice * VatRate / 100.0) AS VatTotal
    FROM Bravatix_InvoiceDetails
    WHERE ItemType IN (1, 2)
    GROUP BY InvoiceId
),
LineAdjBase AS (
    SELECT adj.InvoiceId, adj.ItemType, adj.Quantity, adj.UnitPrice,
        ISNULL((
            SELECT TOP 1 p.Quantity * p.UnitPrice
            FROM Bravatix_InvoiceDetails p
            WHERE p.InvoiceId = adj.InvoiceId
              AND p.LineNr < adj.LineNr
              AND p.ItemType IN (1, 2)
            ORDER BY p.LineNr DESC
        ), 0) AS ParentAmount
    FROM Bravatix_InvoiceDetails adj
    WHERE adj.ItemType IN (3, 4)
),
LineAdj AS (
    SELECT InvoiceId,
        SUM(CASE WHEN ItemType = 3 THEN
            ParentAmount * (CASE WHEN Quantity  < 0 THEN 0 ELSE Quantity  END) / 100.0
            + (CASE WHEN UnitPrice < 0 THEN 0 ELSE UnitPrice END)
        ELSE 0 END) AS LineDiscountTotal,
        SUM(CASE WHEN ItemType = 4 THEN
            ParentAmount * (CASE WHEN Quantity  < 0 THEN 0 ELSE Quantity  END) / 100.0
            + (CASE WHEN UnitPrice < 0 THEN 0 ELSE UnitPrice END)
        ELSE 0 END) AS LineExpenseTotal
    FROM LineAdjBase
    GROUP BY InvoiceId
),
GenExp AS (
    SELECT InvoiceId, SUM(ISNULL(ExpenseAmount, 0)) AS Total
    FROM Bravatix_InvoiceGeneralExpenses
    GROUP BY InvoiceId
),
GenDisc AS (
    SELECT InvoiceId, SUM(ISNULL(DiscountAmount, 0)) AS Total
    FROM Bravatix_InvoiceGeneralDiscounts
    GROUP BY InvoiceId
),
InvBalance AS (
    SELECT i.FirmId,
        SUM(
            (ISNULL(l.SubTotal, 0) + ISNULL(l.VatTotal, 0)
             + ISNULL(ge.Total, 0) + ISNULL(la.LineExpenseTotal, 0)
             - ISNULL(gd.Total, 0) - ISNULL(la.LineDiscountTotal, 0))
            * CASE i.InvoiceType WHEN 1 THEN 1 WHEN 2 THEN 1 WHEN 11 THEN -1 WHEN 12 THEN -1 ELSE 0 END
        ) AS Balance
    FROM Bravatix_Invoices i
    LEFT JOIN InvLines  l  ON l.InvoiceId  = i.ID
    LEFT JOIN LineAdj   la ON la.InvoiceId = i.ID
    LEFT JOIN GenExp    ge ON ge.InvoiceId = i.ID
    LEFT JOIN GenDisc   gd ON gd.InvoiceId = i.ID
    WHERE i.FirmId IS NOT NULL
    GROUP BY i.FirmId
),
ChequeNorm AS (
    SELECT c.FirmId, c.Amount,
        LOWER(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(
            ISNULL(ct.Name,''), N'ı','i'), N'İ','i'), N'ğ','g'), N'ü','u'), N'ş','s'), N'ö','o'), N'ç','c')) AS TypeNorm,
        LOWER(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(
            ISNULL(cs.Name,''), N'ı','i'), N'İ','i'), N'ğ','g'), N'ü','u'), N'ş','s'), N'ö','o'), N'ç','c')) AS StatusNorm
    FROM Bravatix_Cheques c
    LEFT JOIN Bravatix_FixedDefinitions ct ON ct.Id = c.ChequeType
    LEFT JOIN Bravatix_FixedDefinitions cs ON cs.Id = c.Status
    WHERE c.FirmId IS NOT NULL
),
ChequeBalance AS (
    SELECT FirmId,
        SUM(CASE
            WHEN StatusNorm LIKE '%iade%' OR StatusNorm LIKE '%karsiliksiz%'
              OR StatusNorm LIKE '%iptal%' OR StatusNorm LIKE '%protesto%'
              OR StatusNorm LIKE '%zayi%' THEN 0
            WHEN TypeNorm LIKE '%gelen%' THEN -Amount
            WHEN TypeNorm LIKE '%verilen%' OR TypeNorm LIKE '%giden%' THEN Amount
            ELSE 0
        END) AS Balance
    FROM ChequeNorm
    GROUP BY FirmId
),
KasaBalance AS (
    SELECT FirmId,
        SUM(CASE MovementType WHEN 1 THEN -Amount WHEN 2 THEN Amount ELSE 0 END) AS Balance
    FROM Bravatix_CashBoxMovements
    WHERE FirmId IS NOT NULL
    GROUP BY FirmId
),
SlipBalance AS (
    SELECT FirmId,
        SUM(DebitAmount - CreditAmount) AS Balance
    FROM Bravatix_AccountSlipLines
    GROUP BY FirmId
)
SELECT
    f.ID,
    f.CompanyId,
    f.Code,
    f.Definition,
    f.ContactPerson,
    f.GSM,
    f.Email,
    f.Status,
    bal.TotalBalance                                                        AS BalanceAmount,
    CASE
        WHEN bal.TotalBalance = 0 THEN N'0,00'
        ELSE FORMAT(ABS(bal.TotalBalance), 'N2', 'tr-TR')
             + N' (' + CASE WHEN bal.TotalBalance > 0 THEN N'B' ELSE N'A' END + N')'
    END                                                                     AS BalanceDisplay
FROM Bravatix_Firms f
LEFT JOIN InvBalance    ib ON ib.FirmId = f.ID
LEFT JOIN ChequeBalance cb ON cb.FirmId = f.ID
LEFT JOIN KasaBalance   kb ON kb.FirmId = f.ID
LEFT JOIN SlipBalance   sb ON sb.FirmId = f.ID
CROSS APPLY (SELECT ISNULL(ib.Balance,0)+ISNULL(cb.Balance,0)+ISNULL(kb.Balance,0)+ISNULL(sb.Balance,0) AS TotalBalance) AS bal");
        }

        /// <summary>
        /// Opens a connection just for this call and disposes it on return; a caller that already
        /// holds an open connection can use the other overload instead.
        /// </summary>
        public static void EnsureSessions(string connectionString)
        {
            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();
                EnsureSessions(conn);
            }
        }

        /// <summary>
        /// Expects an open connection. Creates Bravatix_Sessions and its (IsActive, LastHeartbeat)
        /// index only when the table is missing; an existing table keeps its columns and is not
        /// altered. LoginTime and LastHeartbeat default to GETDATE() and IsActive to 1 when an
        /// insert omits them.
        /// </summary>
        internal static void EnsureSessions(SqlConnection conn)
        {
            using (var cmd = new SqlCommand(@"
IF OBJECT_ID(N'[dbo].[Bravatix_Sessions]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_Sessions](
        [ID]            [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_Sessions] PRIMARY KEY,
        [UserLogin]     [nvarchar](64) NOT NULL,
        [MachineId]     [nvarchar](64) NULL,
        [LoginTime]     [datetime] NOT NULL CONSTRAINT [DF_Bravatix_Sessions_LoginTime] DEFAULT(GETDATE()),
        [LastHeartbeat] [datetime] NOT NULL CONSTRAINT [DF_Bravatix_Sessions_LastHeartbeat] DEFAULT(GETDATE()),
        [IsActive]      [bit] NOT NULL CONSTRAINT [DF_Bravatix_Sessions_IsActive] DEFAULT(1),
        [CompanyId]     [int] NOT NULL
    );
    CREATE INDEX [IX_Sessions_Active] ON [dbo].[Bravatix_Sessions]([IsActive], [LastHeartbeat]);
END", conn))
                cmd.ExecuteNonQuery();
        }

        // ============================================
        // Muhasebe tabloları (Hesap Planı, Yevmiye Fişi)
        // ============================================

        public static void EnsureAccountingTables(string connectionString)
        {
            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();
                EnsureAccountingTables(conn);
            }
        }

        /// <summary>
        /// Expects an open connection. The tables are created in order: chart of accounts, journal
        /// entries, then journal lines, because the lines' foreign keys reference both earlier
        /// tables. Account-code columns on existing tables, permission rows and the seed follow.
        /// Every batch checks for existence first, so running this again on an up-to-date database
        /// changes nothing. The column batch needs Bravatix_Firms, Bravatix_Products,
        /// Bravatix_CashBoxes and Bravatix_Banks to exist, and the permission batches need
        /// Bravatix_Permissions, Bravatix_Roles and Bravatix_RolePermissions.
        /// </summary>
        internal static void EnsureAccountingTables(SqlConnection conn)
        {
            // Account codes are unique per company through the (CompanyId, Code) unique index, so
            // the same code may appear under different companies. ParentId is indexed but carries
            // no foreign key in this table.
            using (var cmd = new SqlCommand(@"
IF OBJECT_ID(N'[dbo].[Bravatix_ChartOfAccounts]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_ChartOfAccounts](
        [ID]           [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_ChartOfAccounts] PRIMARY KEY,
        [Code]         [nvarchar](20) NOT NULL,
        [Name]         [nvarchar](256) NOT NULL,
        [ParentId]     [int] NULL,
        [AccountType]  [int] NOT NULL,
        [AccountGroup] [int] NOT NULL,
        [Level]        [int] NOT NULL CONSTRAINT [DF_ChartOfAccounts_Level] DEFAULT(1),
        [Nature]       [int] NOT NULL CONSTRAINT [DF_ChartOfAccounts_Nature] DEFAULT(1),
        [IsPostable]   [bit] NOT NULL CONSTRAINT [DF_ChartOfAccounts_IsPostable] DEFAULT(0),
        [CompanyId]    [int] NOT NULL,
        [Status]       [bit] NOT NULL CONSTRAINT [DF_ChartOfAccounts_Status] DEFAULT(1),
        [CreateDate]   [datetime] NOT NULL CONSTRAINT [DF_ChartOfAccounts_CreateDate] DEFAULT(GETDATE()),
        [UpdateDate]   [datetime] NULL
    );
    CREATE UNIQUE INDEX [UX_Bravatix_ChartOfAccounts_CompanyCode] ON [dbo].[Bravatix_ChartOfAccounts]([CompanyId], [Code]);
    CREATE INDEX [IX_Bravatix_ChartOfAccounts_ParentId] ON [dbo].[Bravatix_ChartOfAccounts]([ParentId]);
    CREATE INDEX [IX_Bravatix_ChartOfAccounts_CompanyId] ON [dbo].[Bravatix_ChartOfAccounts]([CompanyId]);
END", conn))
                cmd.ExecuteNonQuery();

            // Journal headers keep TotalDebit and TotalCredit as decimal(18,2) defaulting to 0.
            // SourceType and SourceId are indexed together. The (CompanyId, EntryNumber) index is
            // not unique, so the database does not reject repeated entry numbers.
            using (var cmd = new SqlCommand(@"
IF OBJECT_ID(N'[dbo].[Bravatix_JournalEntries]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_JournalEntries](
        [ID]           [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_JournalEntries] PRIMARY KEY,
        [EntryNumber]  [nvarchar](50) NOT NULL,
        [EntryDate]    [datetime] NOT NULL,
        [EntryType]    [int] NOT NULL CONSTRAINT [DF_JournalEntries_EntryType] DEFAULT(1),
        [Description]  [nvarchar](500) NULL,
        [SourceType]   [int] NOT NULL CONSTRAINT [DF_JournalEntries_SourceType] DEFAULT(0),
        [SourceId]     [int] NULL,
        [TotalDebit]   [decimal](18,2) NOT NULL CONSTRAINT [DF_JournalEntries_TotalDebit] DEFAULT(0),
        [TotalCredit]  [decimal](18,2) NOT NULL CONSTRAINT [DF_JournalEntries_TotalCredit] DEFAULT(0),
        [IsApproved]   [bit] NOT NULL CONSTRAINT [DF_JournalEntries_IsApproved] DEFAULT(0),
        [CompanyId]    [int] NOT NULL,
        [Status]       [bit] NOT NULL CONSTRAINT [DF_JournalEntries_Status] DEFAULT(1),
        [CreateDate]   [datetime] NOT NULL CONSTRAINT [DF_JournalEntries_CreateDate] DEFAULT(GETDATE()),
        [CreatedBy]    [nvarchar](100) NULL,
        [UpdateDate]   [datetime] NULL,
        [UpdatedBy]    [nvarchar](100) NULL
    );
    CREATE INDEX [IX_Bravatix_JournalEntries_CompanyDate] ON [dbo].[Bravatix_JournalEntries]([CompanyId], [EntryDate]);
    CREATE INDEX [IX_Bravatix_JournalEntries_Source] ON [dbo].[Bravatix_JournalEntries]([SourceType], [SourceId]);
    CREATE INDEX [IX_Bravatix_JournalEntries_Number] ON [dbo].[Bravatix_JournalEntries]([CompanyId], [EntryNumber]);
END", conn))
                cmd.ExecuteNonQuery();

            // Deleting a journal entry cascades to its lines. An account that any line references
            // cannot be deleted, because that foreign key has no cascade. This batch has to run
            // after the two before it, or its foreign key references fail.
            using (var cmd = new SqlCommand(@"
IF OBJECT_ID(N'[dbo].[Bravatix_JournalEntryLines]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_JournalEntryLines](
        [ID]           [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_JournalEntryLines] PRIMARY KEY,
        [EntryId]      [int] NOT NULL,
        [AccountId]    [int] NOT NULL,
        [DebitAmount]  [decimal](18,2) NOT NULL CONSTRAINT [DF_JournalEntryLines_Debit] DEFAULT(0),
        [CreditAmount] [decimal](18,2) NOT NULL CONSTRAINT [DF_JournalEntryLines_Credit] DEFAULT(0),
        [Description]  [nvarchar](500) NULL,
        [FirmId]       [int] NULL,
        [WarehouseId]  [int] NULL,
        CONSTRAINT [FK_JournalEntryLines_Entry] FOREIGN KEY ([EntryId]) REFERENCES [dbo].[Bravatix_JournalEntries]([ID]) ON DELETE CASCADE,
        CONSTRAINT [FK_JournalEntryLines_Account] FOREIGN KEY ([AccountId]) REFERENCES [dbo].[Bravatix_ChartOfAccounts]([ID])
    );
    CREATE INDEX [IX_Bravatix_JournalEntryLines_EntryId] ON [dbo].[Bravatix_JournalEntryLines]([EntryId]);
    CREATE INDEX [IX_Bravatix_JournalEntryLines_AccountId] ON [dbo].[Bravatix_JournalEntryLines]([AccountId]);
END", conn))
                cmd.ExecuteNonQuery();

            // Mevcut tablolara muhasebe hesap kodu sütunları ekle
            using (var cmd = new SqlCommand(@"
IF COL_LENGTH(N'dbo.Bravatix_Firms', N'AccountCode') IS NULL
    ALTER TABLE [dbo].[Bravatix_Firms] ADD [AccountCode] [nvarchar](20) NULL;

IF COL_LENGTH(N'dbo.Bravatix_Products', N'SalesAccountCode') IS NULL
    ALTER TABLE [dbo].[Bravatix_Products] ADD [SalesAccountCode] [nvarchar](20) NULL;

IF COL_LENGTH(N'dbo.Bravatix_Products', N'PurchaseAccountCode') IS NULL
    ALTER TABLE [dbo].[Bravatix_Products] ADD [PurchaseAccountCode] [nvarchar](20) NULL;

IF COL_LENGTH(N'dbo.Bravatix_Products', N'InventoryAccountCode') IS NULL
    ALTER TABLE [dbo].[Bravatix_Products] ADD [InventoryAccountCode] [nvarchar](20) NULL;

IF COL_LENGTH(N'dbo.Bravatix_CashBoxes', N'AccountCode') IS NULL
    ALTER TABLE [dbo].[Bravatix_CashBoxes] ADD [AccountCode] [nvarchar](20) NULL;

IF COL_LENGTH(N'dbo.Bravatix_Banks', N'AccountCode') IS NULL
    ALTER TABLE [dbo].[Bravatix_Banks] ADD [AccountCode] [nvarchar](20) NULL;
", conn))
                cmd.ExecuteNonQuery();

            // Yeni muhasebe izinleri
            using (var cmd = new SqlCommand(@"
IF NOT EXISTS (SELECT 1 FROM [dbo].[Bravatix_Permissions] WHERE [PermKey] = N'ChartOfAccounts.Select')
BEGIN
    INSERT INTO [dbo].[Bravatix_Permissions]([PermKey],[Description]) VALUES
        (N'ChartOfAccounts.Select', N'Hesap Planı — Görüntüleme'),
        (N'ChartOfAccounts.Insert', N'Hesap Planı — Yeni hesap'),
        (N'ChartOfAccounts.Update', N'Hesap Planı — Düzenleme'),
        (N'ChartOfAccounts.Delete', N'Hesap Planı — Silme'),
        (N'JournalEntries.Select', N'Muhasebe Fişi — Görüntüleme'),
        (N'JournalEntries.Insert', N'Muhasebe Fişi — Yeni fiş'),
        (N'JournalEntries.Update', N'Muhasebe Fişi — Düzenleme'),
        (N'JournalEntries.Delete', N'Muhasebe Fişi — Silme'),
        (N'AccountingReports.Select', N'Muhasebe Raporları — Görüntüleme');

    INSERT INTO [dbo].[Bravatix_RolePermissions]([RoleID],[PermissionID])
    SELECT r.ID, p.ID
    FROM [dbo].[Bravatix_Roles] r
    CROSS JOIN [dbo].[Bravatix_Permissions] p
    WHERE r.Name = N'Admin'
      AND (p.PermKey LIKE N'ChartOfAccounts.%' OR p.PermKey LIKE N'JournalEntries.%' OR p.PermKey LIKE N'AccountingReports.%')
      AND NOT EXISTS (
        SELECT 1 FROM [dbo].[Bravatix_RolePermissions] rp
        WHERE rp.RoleID = r.ID AND rp.PermissionID = p.ID
      );
END", conn))
                cmd.ExecuteNonQuery();

            // Like the batch before it, only the presence of KasapDefinitions.Select is checked,
            // so when that key exists the other three keys are not inserted by this batch either.
            // The grant step gives every role named Admin each matching permission, and its NOT
            // EXISTS check keeps a role-permission pair that is already present from being
            // inserted twice.
            using (var cmd = new SqlCommand(@"
IF NOT EXISTS (SELECT 1 FROM [dbo].[Bravatix_Permissions] WHERE [PermKey] = N'KasapDefinitions.Select')
BEGIN
    INSERT INTO [dbo].[Bravatix_Permissions]([PermKey],[Description]) VALUES
        (N'KasapDefinitions.Select', N'Kasap İşlemleri — Görüntüleme'),
        (N'KasapDefinitions.Insert', N'Kasap İşlemleri — Yeni kayıt'),
        (N'KasapDefinitions.Update', N'Kasap İşlemleri — Düzenleme'),
        (N'KasapDefinitions.Delete', N'Kasap İşlemleri — Silme');

    INSERT INTO [dbo].[Bravatix_RolePermissions]([RoleID],[PermissionID])
    SELECT r.ID, p.ID
    FROM [dbo].[Bravatix_Roles] r
    CROSS JOIN [dbo].[Bravatix_Permissions] p
    WHERE r.Name = N'Admin'
      AND p.PermKey LIKE N'KasapDefinitions.%'
      AND NOT EXISTS (
        SELECT 1 FROM [dbo].[Bravatix_RolePermissions] rp
        WHERE rp.RoleID = r.ID AND rp.PermissionID = p.ID
      );
END", conn))
                cmd.ExecuteNonQuery();

            // Temel hesap planı seed
            SeedChartOfAccounts(conn);
        }
    }
}
