/*
 * Brings a SQL Server database up to the schema the rest of the program reads, using one guarded
 * T-SQL batch per concern, so each step can run again on an already-migrated database without
 * changing anything already present. Most concerns come as a pair. A public overload takes a
 * connection string, opens a connection it owns and disposes it. It hands that connection to an
 * internal overload, which works on a caller-owned open connection and never closes it. Each
 * internal overload sends its whole script as a single text command. EnsureFirmCardColumns also
 * runs EnsureCountriesAndFirmAddresses on the same connection.
 */
using System.Data;
using System.Data.SqlClient;

namespace WelroRex.Helpers
{
    /// <summary>
    /// Firma bağlamı için gereken şema değişikliklerini (yeni kolonlar/indeksler +
    /// IsPriceIncludingVat + DocumentNumber) idempotent şekilde uygular.
    /// </summary>
    internal static partial class CompanySchema
    {
        /// <summary>
        /// Adds company and warehouse dimensions to the warehouse, order, waybill and invoice
        /// tables. It also backfills missing company ids and adds indexes, the invoice VAT flag and
        /// document-number columns. Tables that do not exist are skipped, not created. The
        /// connection must already be open, and it is left open for the caller.
        /// </summary>
        internal static void EnsureOperationalDimensions(SqlConnection conn)
        {
            // Each ALTER, UPDATE and CREATE INDEX is wrapped in EXEC or sp_executesql so it is
            // compiled only when it runs. A plain UPDATE naming CompanyId would be compiled with
            // the batch, before the ALTER adds the column, and fail. The default company is the
            // lowest ID in Bravatix_Companies. With companies 3 and 7, every row whose CompanyId
            // is NULL becomes 3, and rows already set to 7 are untouched. With no companies,
            // @DefaultCompanyId stays NULL, the backfill is skipped and the NULLs remain.
            // Bravatix_Companies is read without an existence check, so it must exist.
            const string sql = @"
DECLARE @DefaultCompanyId INT;
SELECT TOP(1) @DefaultCompanyId = [ID] FROM [dbo].[Bravatix_Companies] ORDER BY [ID];

IF OBJECT_ID(N'[dbo].[Bravatix_Warehouses]', N'U') IS NOT NULL
BEGIN
    IF COL_LENGTH('dbo.Bravatix_Warehouses', 'CompanyId') IS NULL
        EXEC(N'ALTER TABLE [dbo].[Bravatix_Warehouses] ADD [CompanyId] INT NULL;');

    IF @DefaultCompanyId IS NOT NULL AND COL_LENGTH('dbo.Bravatix_Warehouses', 'CompanyId') IS NOT NULL
        EXEC sp_executesql N'UPDATE [dbo].[Bravatix_Warehouses] SET [CompanyId] = @p WHERE [CompanyId] IS NULL;', N'@p INT', @p = @DefaultCompanyId;

    IF COL_LENGTH('dbo.Bravatix_Warehouses', 'CompanyId') IS NOT NULL
       AND NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_Bravatix_Warehouses_CompanyId' AND object_id = OBJECT_ID(N'dbo.Bravatix_Warehouses'))
        EXEC(N'CREATE INDEX [IX_Bravatix_Warehouses_CompanyId] ON [dbo].[Bravatix_Warehouses]([CompanyId]);');

    IF COL_LENGTH('dbo.Bravatix_Warehouses', 'CompanyId') IS NOT NULL
       AND NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_Bravatix_Warehouses_CompanyId_Code' AND object_id = OBJECT_ID(N'dbo.Bravatix_Warehouses'))
        EXEC(N'CREATE INDEX [IX_Bravatix_Warehouses_CompanyId_Code] ON [dbo].[Bravatix_Warehouses]([CompanyId], [Code]);');
END

IF OBJECT_ID(N'[dbo].[Bravatix_Orders]', N'U') IS NOT NULL
BEGIN
    IF COL_LENGTH('dbo.Bravatix_Orders', 'CompanyId') IS NULL
        EXEC(N'ALTER TABLE [dbo].[Bravatix_Orders] ADD [CompanyId] INT NULL;');

    IF COL_LENGTH('dbo.Bravatix_Orders', 'WarehouseId') IS NULL
        EXEC(N'ALTER TABLE [dbo].[Bravatix_Orders] ADD [WarehouseId] INT NULL;');

    IF @DefaultCompanyId IS NOT NULL AND COL_LENGTH('dbo.Bravatix_Orders', 'CompanyId') IS NOT NULL
        EXEC sp_executesql N'UPDATE [dbo].[Bravatix_Orders] SET [CompanyId] = @p WHERE [CompanyId] IS NULL;', N'@p INT', @p = @DefaultCompanyId;

    IF COL_LENGTH('dbo.Bravatix_Orders', 'CompanyId') IS NOT NULL
       AND NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_Bravatix_Orders_CompanyId' AND object_id = OBJECT_ID(N'dbo.Bravatix_Orders'))
        EXEC(N'CREATE INDEX [IX_Bravatix_Orders_CompanyId] ON [dbo].[Bravatix_Orders]([CompanyId]);');

    IF COL_LENGTH('dbo.Bravatix_Orders', 'WarehouseId') IS NOT NULL
       AND NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_Bravatix_Orders_WarehouseId' AND object_id = OBJECT_ID(N'dbo.Bravatix_Orders'))
        EXEC(N'CREATE INDEX [IX_Bravatix_Orders_WarehouseId] ON [dbo].[Bravatix_Orders]([WarehouseId]);');
END

IF OBJECT_ID(N'[dbo].[Bravatix_Waybills]', N'U') IS NOT NULL
BEGIN
    IF COL_LENGTH('dbo.Bravatix_Waybills', 'CompanyId') IS NULL
        EXEC(N'ALTER TABLE [dbo].[Bravatix_Waybills] ADD [CompanyId] INT NULL;');

    IF COL_LENGTH('dbo.Bravatix_Waybills', 'WarehouseId') IS NULL
        EXEC(N'ALTER TABLE [dbo].[Bravatix_Waybills] ADD [WarehouseId] INT NULL;');

    IF @DefaultCompanyId IS NOT NULL AND COL_LENGTH('dbo.Bravatix_Waybills', 'CompanyId') IS NOT NULL
        EXEC sp_executesql N'UPDATE [dbo].[Bravatix_Waybills] SET [CompanyId] = @p WHERE [CompanyId] IS NULL;', N'@p INT', @p = @DefaultCompanyId;

    IF COL_LENGTH('dbo.Bravatix_Waybills', 'CompanyId') IS NOT NULL
       AND NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_Bravatix_Waybills_CompanyId' AND object_id = OBJECT_ID(N'dbo.Bravatix_Waybills'))
        EXEC(N'CREATE INDEX [IX_Bravatix_Waybills_CompanyId] ON [dbo].[Bravatix_Waybills]([CompanyId]);');

    IF COL_LENGTH('dbo.Bravatix_Waybills', 'WarehouseId') IS NOT NULL
       AND NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_Bravatix_Waybills_WarehouseId' AND object_id = OBJECT_ID(N'dbo.Bravatix_Waybills'))
        EXEC(N'CREATE INDEX [IX_Bravatix_Waybills_WarehouseId] ON [dbo].[Bravatix_Waybills]([WarehouseId]);');
END

IF OBJECT_ID(N'[dbo].[Bravatix_Invoices]', N'U') IS NOT NULL
BEGIN
    IF COL_LENGTH('dbo.Bravatix_Invoices', 'CompanyId') IS NULL
        EXEC(N'ALTER TABLE [dbo].[Bravatix_Invoices] ADD [CompanyId] INT NULL;');

    IF COL_LENGTH('dbo.Bravatix_Invoices', 'WarehouseId') IS NULL
        EXEC(N'ALTER TABLE [dbo].[Bravatix_Invoices] ADD [WarehouseId] INT NULL;');

    IF @DefaultCompanyId IS NOT NULL AND COL_LENGTH('dbo.Bravatix_Invoices', 'CompanyId') IS NOT NULL
        EXEC sp_executesql N'UPDATE [dbo].[Bravatix_Invoices] SET [CompanyId] = @p WHERE [CompanyId] IS NULL;', N'@p INT', @p = @DefaultCompanyId;

    IF COL_LENGTH('dbo.Bravatix_Invoices', 'CompanyId') IS NOT NULL
       AND NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_Bravatix_Invoices_CompanyId' AND object_id = OBJECT_ID(N'dbo.Bravatix_Invoices'))
        EXEC(N'CREATE INDEX [IX_Bravatix_Invoices_CompanyId] ON [dbo].[Bravatix_Invoices]([CompanyId]);');

    IF COL_LENGTH('dbo.Bravatix_Invoices', 'WarehouseId') IS NOT NULL
       AND NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_Bravatix_Invoices_WarehouseId' AND object_id = OBJECT_ID(N'dbo.Bravatix_Invoices'))
        EXEC(N'CREATE INDEX [IX_Bravatix_Invoices_WarehouseId] ON [dbo].[Bravatix_Invoices]([WarehouseId]);');

    IF COL_LENGTH('dbo.Bravatix_Invoices', 'IsPriceIncludingVat') IS NULL
        EXEC(N'ALTER TABLE [dbo].[Bravatix_Invoices] ADD [IsPriceIncludingVat] BIT NOT NULL DEFAULT(0);');

    IF COL_LENGTH('dbo.Bravatix_Invoices', 'DocumentNumber') IS NULL
        EXEC(N'ALTER TABLE [dbo].[Bravatix_Invoices] ADD [DocumentNumber] NVARCHAR(100) NULL;');
END

IF OBJECT_ID(N'[dbo].[Bravatix_Orders]', N'U') IS NOT NULL
BEGIN
    IF COL_LENGTH('dbo.Bravatix_Orders', 'DocumentNumber') IS NULL
        EXEC(N'ALTER TABLE [dbo].[Bravatix_Orders] ADD [DocumentNumber] NVARCHAR(100) NULL;');
END

IF OBJECT_ID(N'[dbo].[Bravatix_Waybills]', N'U') IS NOT NULL
BEGIN
    IF COL_LENGTH('dbo.Bravatix_Waybills', 'DocumentNumber') IS NULL
        EXEC(N'ALTER TABLE [dbo].[Bravatix_Waybills] ADD [DocumentNumber] NVARCHAR(100) NULL;');
END
";

            // Disposing the command does not touch the connection, which belongs to the caller and
            // stays open.
            using (var cmd = new SqlCommand(sql, conn))
            {
                // Text is already the SqlCommand default; setting it marks the string as a T-SQL
                // batch rather than a procedure name.
                cmd.CommandType = CommandType.Text;
                // Runs the whole script in one round trip; the affected-row count is not used. A
                // failing statement surfaces as a SqlException to the caller. Because every step
                // first checks for what exists, calling again skips whatever is already in place.
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Entry point for callers holding only a connection string. The connection is opened here
        /// and closed when the using block ends, even if the schema step throws.
        /// </summary>
        public static void EnsureDefaultReportTemplates(string connectionString)
        {
            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();
                // Delegates to the connection overload so both entry points share one script.
                EnsureDefaultReportTemplates(conn);
            }
        }

        /// <summary>
        /// Only creates the report template table when it is missing and inserts no template rows.
        /// An existing table is left as it is, with no columns added or altered.
        /// </summary>
        internal static void EnsureDefaultReportTemplates(SqlConnection conn)
        {
            // ReportLayout is nullable varbinary(max), so a template row can exist before a layout
            // is stored. New rows default to IsDefault 0 and IsActive 1, and CreatedDate is
            // stamped from the server clock by GETDATE().
            const string sql = @"
IF OBJECT_ID(N'[dbo].[Bravatix_ReportTemplates]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_ReportTemplates](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_ReportTemplates] PRIMARY KEY,
        [Name] [nvarchar](200) NOT NULL,
        [Description] [nvarchar](500) NULL,
        [ReportLayout] [varbinary](max) NULL,
        [Type] [nvarchar](50) NOT NULL,
        [IsDefault] [bit] NOT NULL CONSTRAINT [DF_Bravatix_ReportTemplates_IsDefault] DEFAULT(0),
        [IsActive] [bit] NOT NULL CONSTRAINT [DF_Bravatix_ReportTemplates_IsActive] DEFAULT(1),
        [CreatedDate] [datetime] NOT NULL CONSTRAINT [DF_Bravatix_ReportTemplates_CreatedDate] DEFAULT(GETDATE()),
        [ModifiedDate] [datetime] NULL
    );
END
";
            using (var cmd = new SqlCommand(sql, conn))
            {
                cmd.CommandType = CommandType.Text;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Opens and disposes its own connection, then runs the same step as the connection
        /// overload, including the country and firm-address tables.
        /// </summary>
        public static void EnsureFirmCardColumns(string connectionString)
        {
            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();
                EnsureFirmCardColumns(conn);
            }
        }

        /// <summary>
        /// Adds the firm-card columns to Bravatix_Firms one at a time, then ensures the country and
        /// address tables. A missing firm table ends only the SQL batch. The C# call below still
        /// runs, so those tables are created even where Bravatix_Firms is absent.
        /// </summary>
        internal static void EnsureFirmCardColumns(SqlConnection conn)
        {
            // Each column has its own COL_LENGTH guard, so a database that already has some of
            // these columns gains only the rest. The two BIT flags are NOT NULL with named default
            // constraints, which makes SQL Server fill existing firm rows with 0 when a flag is
            // added. Every other column is nullable, so existing rows read NULL. RETURN skips the
            // rest of the batch when the firm table does not exist.
            const string sql = @"
IF OBJECT_ID(N'[dbo].[Bravatix_Firms]', N'U') IS NULL
    RETURN;

IF COL_LENGTH('dbo.Bravatix_Firms', 'Code') IS NULL EXEC(N'ALTER TABLE [dbo].[Bravatix_Firms] ADD [Code] NVARCHAR(50) NULL;');
IF COL_LENGTH('dbo.Bravatix_Firms', 'ShortName') IS NULL EXEC(N'ALTER TABLE [dbo].[Bravatix_Firms] ADD [ShortName] NVARCHAR(200) NULL;');
IF COL_LENGTH('dbo.Bravatix_Firms', 'AuthorizedPerson') IS NULL EXEC(N'ALTER TABLE [dbo].[Bravatix_Firms] ADD [AuthorizedPerson] NVARCHAR(150) NULL;');
IF COL_LENGTH('dbo.Bravatix_Firms', 'AuthorizedTitle') IS NULL EXEC(N'ALTER TABLE [dbo].[Bravatix_Firms] ADD [AuthorizedTitle] NVARCHAR(150) NULL;');
IF COL_LENGTH('dbo.Bravatix_Firms', 'WebAddress') IS NULL EXEC(N'ALTER TABLE [dbo].[Bravatix_Firms] ADD [WebAddress] NVARCHAR(200) NULL;');
IF COL_LENGTH('dbo.Bravatix_Firms', 'Phone1') IS NULL EXEC(N'ALTER TABLE [dbo].[Bravatix_Firms] ADD [Phone1] NVARCHAR(50) NULL;');
IF COL_LENGTH('dbo.Bravatix_Firms', 'Phone2') IS NULL EXEC(N'ALTER TABLE [dbo].[Bravatix_Firms] ADD [Phone2] NVARCHAR(50) NULL;');
IF COL_LENGTH('dbo.Bravatix_Firms', 'Fax') IS NULL EXEC(N'ALTER TABLE [dbo].[Bravatix_Firms] ADD [Fax] NVARCHAR(50) NULL;');
IF COL_LENGTH('dbo.Bravatix_Firms', 'TaxOffice') IS NULL EXEC(N'ALTER TABLE [dbo].[Bravatix_Firms] ADD [TaxOffice] NVARCHAR(100) NULL;');
IF COL_LENGTH('dbo.Bravatix_Firms', 'TaxNumber') IS NULL EXEC(N'ALTER TABLE [dbo].[Bravatix_Firms] ADD [TaxNumber] NVARCHAR(50) NULL;');
IF COL_LENGTH('dbo.Bravatix_Firms', 'Tckn') IS NULL EXEC(N'ALTER TABLE [dbo].[Bravatix_Firms] ADD [Tckn] NVARCHAR(50) NULL;');
IF COL_LENGTH('dbo.Bravatix_Firms', 'TradeRegistryNo') IS NULL EXEC(N'ALTER TABLE [dbo].[Bravatix_Firms] ADD [TradeRegistryNo] NVARCHAR(50) NULL;');
IF COL_LENGTH('dbo.Bravatix_Firms', 'MersisNo') IS NULL EXEC(N'ALTER TABLE [dbo].[Bravatix_Firms] ADD [MersisNo] NVARCHAR(50) NULL;');
-- Adres alanlari Bravatix_FirmAddresses tablosuna tasindi (F11 migrasyonu)
IF COL_LENGTH('dbo.Bravatix_Firms', 'CurrencyCode') IS NULL EXEC(N'ALTER TABLE [dbo].[Bravatix_Firms] ADD [CurrencyCode] NVARCHAR(10) NULL;');
IF COL_LENGTH('dbo.Bravatix_Firms', 'PaymentTermDays') IS NULL EXEC(N'ALTER TABLE [dbo].[Bravatix_Firms] ADD [PaymentTermDays] INT NULL;');
IF COL_LENGTH('dbo.Bravatix_Firms', 'RiskLimit') IS NULL EXEC(N'ALTER TABLE [dbo].[Bravatix_Firms] ADD [RiskLimit] DECIMAL(18,2) NULL;');
IF COL_LENGTH('dbo.Bravatix_Firms', 'IsEFaturaUser') IS NULL EXEC(N'ALTER TABLE [dbo].[Bravatix_Firms] ADD [IsEFaturaUser] BIT NOT NULL CONSTRAINT [DF_Bravatix_Firms_IsEFaturaUser] DEFAULT(0);');
IF COL_LENGTH('dbo.Bravatix_Firms', 'IsEArsivUser') IS NULL EXEC(N'ALTER TABLE [dbo].[Bravatix_Firms] ADD [IsEArsivUser] BIT NOT NULL CONSTRAINT [DF_Bravatix_Firms_IsEArsivUser] DEFAULT(0);');
IF COL_LENGTH('dbo.Bravatix_Firms', 'EDocumentSenderIdentifier') IS NULL EXEC(N'ALTER TABLE [dbo].[Bravatix_Firms] ADD [EDocumentSenderIdentifier] NVARCHAR(32) NULL;');
IF COL_LENGTH('dbo.Bravatix_Firms', 'EDocumentSenderAlias') IS NULL EXEC(N'ALTER TABLE [dbo].[Bravatix_Firms] ADD [EDocumentSenderAlias] NVARCHAR(256) NULL;');
IF COL_LENGTH('dbo.Bravatix_Firms', 'EDocumentReceiverIdentifier') IS NULL EXEC(N'ALTER TABLE [dbo].[Bravatix_Firms] ADD [EDocumentReceiverIdentifier] NVARCHAR(32) NULL;');
IF COL_LENGTH('dbo.Bravatix_Firms', 'EDocumentReceiverAlias') IS NULL EXEC(N'ALTER TABLE [dbo].[Bravatix_Firms] ADD [EDocumentReceiverAlias] NVARCHAR(256) NULL;');
IF COL_LENGTH('dbo.Bravatix_Firms', 'Description') IS NULL EXEC(N'ALTER TABLE [dbo].[Bravatix_Firms] ADD [Description] NVARCHAR(500) NULL;');
IF COL_LENGTH('dbo.Bravatix_Firms', 'CompanyId') IS NULL EXEC(N'ALTER TABLE [dbo].[Bravatix_Firms] ADD [CompanyId] INT NULL;');

-- Eski adres sutunlari artik kullanilmiyor (FirmAddresses tablosuna tasindi)
-- Sutunlar DB'de kalabilir, EF entity'de olmadigi icin sorun yaratmaz
";
            // The command is disposed before the next step builds its own command on the same open
            // connection.
            using (var cmd = new SqlCommand(sql, conn))
            {
                cmd.CommandType = CommandType.Text;
                cmd.ExecuteNonQuery();
            }

            // Runs after the column script so one firm-card call leaves the firm columns, the
            // address table and the country list in place together.
            EnsureCountriesAndFirmAddresses(conn);
        }

        /// <summary>
        /// Creates and seeds the country lookup, then creates the firm address table and its FirmId
        /// index, each only when missing. Works on the caller's open connection.
        /// </summary>
        internal static void EnsureCountriesAndFirmAddresses(SqlConnection conn)
        {
            // The seed is guarded only by the presence of 'TR'. Once that row exists, the whole
            // list is skipped and rows removed later are not re-added. All 37 rows go in one
            // INSERT. If 'TR' is absent but any other listed code already exists, the primary key
            // rejects that statement, none of its rows are added, and ExecuteNonQuery raises the
            // error. FirmAddresses declares no foreign key on FirmId or CountryCode. New address
            // rows default to AddressType 1, IsDefault 0 and Status 1.
            const string sql = @"
-- Ulke tanim tablosu
IF OBJECT_ID(N'[dbo].[Bravatix_Countries]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_Countries] (
        [Code]      NVARCHAR(2)   NOT NULL,
        [Name]      NVARCHAR(100) NOT NULL,
        [NameEn]    NVARCHAR(100) NOT NULL,
        [PhoneCode] NVARCHAR(10)  NULL,
        [Alpha3]    NVARCHAR(3)   NULL,
        [IsEU]      BIT           NOT NULL DEFAULT 0,
        CONSTRAINT [PK_Bravatix_Countries] PRIMARY KEY CLUSTERED ([Code])
    );
END

-- Seed: Turkiye + AB 27 uye + diger onemli ulkeler
IF NOT EXISTS (SELECT 1 FROM [dbo].[Bravatix_Countries] WHERE [Code] = 'TR')
BEGIN
    INSERT INTO [dbo].[Bravatix_Countries] ([Code],[Name],[NameEn],[PhoneCode],[Alpha3],[IsEU]) VALUES
    ('TR', N'Türkiye',          N'Turkey',          '+90',  'TUR', 0),
    ('AT', N'Avusturya',        N'Austria',         '+43',  'AUT', 1),
    ('BE', N'Belçika',          N'Belgium',         '+32',  'BEL', 1),
    ('BG', N'Bulgaristan',      N'Bulgaria',        '+359', 'BGR', 1),
    ('HR', N'Hırvatistan',      N'Croatia',         '+385', 'HRV', 1),
    ('CY', N'Kıbrıs',          N'Cyprus',          '+357', 'CYP', 1),
    ('CZ', N'Çekya',            N'Czech Republic',  '+420', 'CZE', 1),
    ('DK', N'Danimarka',        N'Denmark',         '+45',  'DNK', 1),
    ('EE', N'Estonya',          N'Estonia',         '+372', 'EST', 1),
    ('FI', N'Finlandiya',       N'Finland',         '+358', 'FIN', 1),
    ('FR', N'Fransa',           N'France',          '+33',  'FRA', 1),
    ('DE', N'Almanya',          N'Germany',         '+49',  'DEU', 1),
    ('GR', N'Yunanistan',       N'Greece',          '+30',  'GRC', 1),
    ('HU', N'Macaristan',       N'Hungary',         '+36',  'HUN', 1),
    ('IE', N'İrlanda',          N'Ireland',         '+353', 'IRL', 1),
    ('IT', N'İtalya',           N'Italy',           '+39',  'ITA', 1),
    ('LV', N'Letonya',          N'Latvia',          '+371', 'LVA', 1),
    ('LT', N'Litvanya',         N'Lithuania',       '+370', 'LTU', 1),
    ('LU', N'Lüksemburg',       N'Luxembourg',      '+352', 'LUX', 1),
    ('MT', N'Malta',            N'Malta',           '+356', 'MLT', 1),
    ('NL', N'Hollanda',         N'Netherlands',     '+31',  'NLD', 1),
    ('PL', N'Polonya',          N'Poland',          '+48',  'POL', 1),
    ('PT', N'Portekiz',         N'Portugal',        '+351', 'PRT', 1),
    ('RO', N'Romanya',          N'Romania',         '+40',  'ROU', 1),
    ('SK', N'Slovakya',         N'Slovakia',        '+421', 'SVK', 1),
    ('SI', N'Slovenya',         N'Slovenia',        '+386', 'SVN', 1),
    ('ES', N'İspanya',          N'Spain',           '+34',  'ESP', 1),
    ('SE', N'İsveç',            N'Sweden',          '+46',  'SWE', 1),
    ('NO', N'Norveç',           N'Norway',          '+47',  'NOR', 0),
    ('CH', N'İsviçre',          N'Switzerland',     '+41',  'CHE', 0),
    ('GB', N'Birleşik Krallık', N'United Kingdom',  '+44',  'GBR', 0),
    ('US', N'Amerika Birleşik Devletleri', N'United States', '+1', 'USA', 0),
    ('RU', N'Rusya',            N'Russia',          '+7',   'RUS', 0),
    ('CN', N'Çin',              N'China',           '+86',  'CHN', 0),
    ('JP', N'Japonya',          N'Japan',           '+81',  'JPN', 0),
    ('AZ', N'Azerbaycan',       N'Azerbaijan',      '+994', 'AZE', 0),
    ('GE', N'Gürcistan',        N'Georgia',         '+995', 'GEO', 0);
END

-- Firma adres tablosu
IF OBJECT_ID(N'[dbo].[Bravatix_FirmAddresses]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_FirmAddresses] (
        [ID]               INT            IDENTITY(1,1) NOT NULL,
        [FirmId]           INT            NOT NULL,
        [AddressType]      INT            NOT NULL DEFAULT 1,
        [Title]            NVARCHAR(150)  NULL,
        [StreetName]       NVARCHAR(250)  NULL,
        [BuildingNumber]   NVARCHAR(20)   NULL,
        [AddressLine]      NVARCHAR(250)  NULL,
        [District]         NVARCHAR(100)  NULL,
        [CityName]         NVARCHAR(100)  NULL,
        [PostalCode]       NVARCHAR(20)   NULL,
        [CountrySubentity] NVARCHAR(100)  NULL,
        [CountryCode]      NVARCHAR(2)    NULL,
        [IsDefault]        BIT            NOT NULL DEFAULT 0,
        [Status]           BIT            NOT NULL DEFAULT 1,
        [CompanyId]        INT            NULL,
        CONSTRAINT [PK_Bravatix_FirmAddresses] PRIMARY KEY CLUSTERED ([ID])
    );
END

IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = 'IX_FirmAddresses_FirmId' AND object_id = OBJECT_ID('Bravatix_FirmAddresses'))
    CREATE NONCLUSTERED INDEX IX_FirmAddresses_FirmId ON Bravatix_FirmAddresses(FirmId);
";
            // Disposes only the command; the caller keeps the open connection for further steps.
            using (var cmd = new SqlCommand(sql, conn))
            {
                cmd.CommandType = CommandType.Text;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Opens a connection it owns, runs the user-table step on it and disposes it afterwards.
        /// </summary>
        public static void EnsureUsers(string connectionString)
        {
            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();
                EnsureUsers(conn);
            }
        }

        /// <summary>
        /// Creates the user table with a unique username index when missing, then adds the Language
        /// column where it is absent. No user rows are inserted here.
        /// </summary>
        internal static void EnsureUsers(SqlConnection conn)
        {
            // The unique index sits inside the CREATE block, so it is made only together with a
            // new table; an existing user table is not given it. Adding Language as NOT NULL with
            // a named default fills every existing user with 'tr'. New users get 'tr' unless the
            // insert supplies a value. The sys.columns lookup runs at execution time, so it also
            // sees a table created earlier in the same batch.
            const string sql = @"
IF OBJECT_ID(N'[dbo].[Bravatix_Users]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_Users](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_Users] PRIMARY KEY,
        [Username] [nvarchar](64) NOT NULL,
        [Password] [nvarchar](256) NOT NULL,
        [FullName] [nvarchar](128) NULL,
        [IsActive] [bit] NOT NULL CONSTRAINT [DF_Bravatix_Users_IsActive] DEFAULT(1),
        [CreateDate] [datetime] NOT NULL CONSTRAINT [DF_Bravatix_Users_CreateDate] DEFAULT(GETDATE()),
        [UpdateDate] [datetime] NULL
    );

    CREATE UNIQUE INDEX [UX_Bravatix_Users_Username] ON [dbo].[Bravatix_Users]([Username]);
END

-- Kullanıcı oluşturma artık FirstRunSetupForm tarafından yapılıyor

IF NOT EXISTS (SELECT 1 FROM sys.columns WHERE object_id = OBJECT_ID(N'[dbo].[Bravatix_Users]') AND name = N'Language')
BEGIN
    ALTER TABLE [dbo].[Bravatix_Users] ADD [Language] NVARCHAR(5) NOT NULL CONSTRAINT [DF_Bravatix_Users_Language] DEFAULT(N'tr');
END
";

            // Disposes only the command; the connection stays with the caller.
            using (var cmd = new SqlCommand(sql, conn))
            {
                cmd.CommandType = CommandType.Text;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// For callers with only a connection string: opens its own connection and closes it when
        /// the step finishes or throws.
        /// </summary>
        public static void EnsureKasaMovements(string connectionString)
        {
            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();
                EnsureKasaMovements(conn);
            }
        }

        /// <summary>
        /// Creates the cash box movement table and its KasaId and MovementDate indexes when
        /// missing. Also adds SlipNumber to tables created without it.
        /// </summary>
        internal static void EnsureKasaMovements(SqlConnection conn)
        {
            // SlipNumber appears both in the CREATE and in a separately guarded ALTER. For a table
            // just created, the ALTER is skipped. An older table without the column gains it as
            // nullable, so its existing rows read NULL. KasaId and MovementDate are required and
            // each has its own index, while FirmId and CreatedBy may stay NULL. Amount is
            // decimal(18,2), so stored amounts keep two decimal places.
            const string sql = @"
IF OBJECT_ID(N'[dbo].[Bravatix_CashBoxMovements]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_CashBoxMovements](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_CashBoxMovements] PRIMARY KEY,
        [SlipNumber] [nvarchar](50) NULL,
        [KasaId] [int] NOT NULL,
        [MovementDate] [datetime] NOT NULL,
        [MovementType] [int] NOT NULL,
        [Amount] [decimal](18,2) NOT NULL,
        [Description] [nvarchar](500) NULL,
        [FirmId] [int] NULL,
        [CreateDate] [datetime] NOT NULL CONSTRAINT [DF_Bravatix_CashBoxMovements_CreateDate] DEFAULT(GETDATE()),
        [CreatedBy] [nvarchar](100) NULL
    );
END

IF NOT EXISTS (SELECT 1 FROM sys.columns WHERE object_id = OBJECT_ID(N'dbo.Bravatix_CashBoxMovements') AND name = N'SlipNumber')
BEGIN
    ALTER TABLE [dbo].[Bravatix_CashBoxMovements] ADD [SlipNumber] [nvarchar](50) NULL;
END

IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_Bravatix_CashBoxMovements_KasaId' AND object_id = OBJECT_ID(N'dbo.Bravatix_CashBoxMovements'))
BEGIN
    CREATE INDEX [IX_Bravatix_CashBoxMovements_KasaId] ON [dbo].[Bravatix_CashBoxMovements]([KasaId]);
END

IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_Bravatix_CashBoxMovements_MovementDate' AND object_id = OBJECT_ID(N'dbo.Bravatix_CashBoxMovements'))
BEGIN
    CREATE INDEX [IX_Bravatix_CashBoxMovements_MovementDate] ON [dbo].[Bravatix_CashBoxMovements]([MovementDate]);
END
";
            // Disposes the command after the batch; the connection remains open for the caller.
            using (var cmd = new SqlCommand(sql, conn))
            {
                cmd.CommandType = CommandType.Text;
                cmd.ExecuteNonQuery();
            }
        }

        // ================================================================
        // SERVİS KARTLARI
        // ================================================================

        public static void EnsureServiceCards(string connectionString)
        {
            // Same wrapper pattern as the other public overloads, with the SqlConnection type
            // written out in full. The connection is opened here and disposed when the block ends.
            using (var conn = new System.Data.SqlClient.SqlConnection(connectionString))
            {
                conn.Open();
                // Hands the open connection to the connection overload, which performs the schema
                // work for service cards.
                EnsureServiceCards(conn);
            }
        }
    }
}
