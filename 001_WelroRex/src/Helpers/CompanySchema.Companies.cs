/*
 * Brings a SQL Server database's dbo schema into shape at startup. Legacy tables are renamed to
 * Bravatix_-prefixed names, the document numbering rules and counters are merged, two empty legacy
 * tables are dropped, and the company and per-company settings tables are created and seeded. Each
 * public method takes a connection string, opens its own connection and passes it to an internal
 * overload. That overload runs one T-SQL batch on an already open connection, so callers holding a
 * connection can run several steps on it. The statements are guarded by existence checks, so a
 * rerun changes nothing already in place.
 */
using System.Data;
using System.Data.SqlClient;

namespace WelroRex.Helpers
{
    /// <summary>
    /// WelroRex M3: Çoklu şirket (company/tenant) şeması.
    ///
    ///   - Bravatix_Companies tablosu oluşturulur (yoksa),
    ///   - Varsayılan şirket kaydı (DEFAULT) garanti edilir.
    /// </summary>
    internal static partial class CompanySchema
    {
        /// <summary>
        /// Kullanıcı tarafından oluşturulan tablolara Bravatix_ ön eki ekler.
        /// Eski adlı tablolar varsa otomatik yeniden adlandırır.
        /// Idempotent: her uygulama başlangıcında güvenle çalışır.
        /// </summary>
        public static void EnsureBravatixTableNames(string connectionString)
        {
            // The connection lives only for this call; the using block closes and disposes it on
            // exit, including when the batch throws.
            using (var conn = new SqlConnection(connectionString))
            {
                // The internal overload expects an open connection, so it is opened before
                // delegating.
                conn.Open();
                // All rename work happens in the overload below, on this single connection.
                EnsureBravatixTableNames(conn);
            }
        }

        /// <summary>
        /// Runs the rename batch on a connection the caller has already opened and still owns; it
        /// is neither opened nor closed here, so it can be shared with the other internal
        /// overloads.
        /// </summary>
        internal static void EnsureBravatixTableNames(SqlConnection conn)
        {
            // Each rename fires only when the old name exists as a user table (type 'U') and the
            // target name is free. A rerun, or a database already on the new names, therefore
            // skips it, and when both names exist both tables stay unchanged. Statements run top
            // to bottom: Kasa is handled before Bravatix_Kasa, so when both exist Kasa becomes
            // Bravatix_CashBoxes and Bravatix_Kasa stays. The two legacy tables near the end are
            // dropped only when they hold no rows.
            var sql = @"
IF OBJECT_ID(N'[dbo].[firms]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_Firms]', N'U') IS NULL EXEC sp_rename N'dbo.firms', N'Bravatix_Firms';
IF OBJECT_ID(N'[dbo].[Companies]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_Companies]', N'U') IS NULL EXEC sp_rename N'dbo.Companies', N'Bravatix_Companies';
IF OBJECT_ID(N'[dbo].[categories]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_Categories]', N'U') IS NULL EXEC sp_rename N'dbo.categories', N'Bravatix_Categories';
IF OBJECT_ID(N'[dbo].[products]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_Products]', N'U') IS NULL EXEC sp_rename N'dbo.products', N'Bravatix_Products';
IF OBJECT_ID(N'[dbo].[services]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_Services]', N'U') IS NULL EXEC sp_rename N'dbo.services', N'Bravatix_Services';
IF OBJECT_ID(N'[dbo].[Offers]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_Offers]', N'U') IS NULL EXEC sp_rename N'dbo.Offers', N'Bravatix_Offers';
IF OBJECT_ID(N'[dbo].[OfferDetails]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_OfferDetails]', N'U') IS NULL EXEC sp_rename N'dbo.OfferDetails', N'Bravatix_OfferDetails';
IF OBJECT_ID(N'[dbo].[mailSettings]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_MailSettings]', N'U') IS NULL EXEC sp_rename N'dbo.mailSettings', N'Bravatix_MailSettings';
IF OBJECT_ID(N'[dbo].[whatsappSettings]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_WhatsAppSettings]', N'U') IS NULL EXEC sp_rename N'dbo.whatsappSettings', N'Bravatix_WhatsAppSettings';
IF OBJECT_ID(N'[dbo].[manuelOffers]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_ManualOffers]', N'U') IS NULL EXEC sp_rename N'dbo.manuelOffers', N'Bravatix_ManualOffers';
IF OBJECT_ID(N'[dbo].[manuelOfferDetails]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_ManualOfferDetails]', N'U') IS NULL EXEC sp_rename N'dbo.manuelOfferDetails', N'Bravatix_ManualOfferDetails';
IF OBJECT_ID(N'[dbo].[FirmProducts]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_FirmProducts]', N'U') IS NULL EXEC sp_rename N'dbo.FirmProducts', N'Bravatix_FirmProducts';
IF OBJECT_ID(N'[dbo].[warehouses]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_Warehouses]', N'U') IS NULL EXEC sp_rename N'dbo.warehouses', N'Bravatix_Warehouses';
IF OBJECT_ID(N'[dbo].[banks]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_Banks]', N'U') IS NULL EXEC sp_rename N'dbo.banks', N'Bravatix_Banks';
IF OBJECT_ID(N'[dbo].[Kasa]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_CashBoxes]', N'U') IS NULL EXEC sp_rename N'dbo.Kasa', N'Bravatix_CashBoxes';
IF OBJECT_ID(N'[dbo].[kasaMovements]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_CashBoxMovements]', N'U') IS NULL EXEC sp_rename N'dbo.kasaMovements', N'Bravatix_CashBoxMovements';
IF OBJECT_ID(N'[dbo].[cheques]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_Cheques]', N'U') IS NULL EXEC sp_rename N'dbo.cheques', N'Bravatix_Cheques';
IF OBJECT_ID(N'[dbo].[FixedDefinitions]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_FixedDefinitions]', N'U') IS NULL EXEC sp_rename N'dbo.FixedDefinitions', N'Bravatix_FixedDefinitions';
IF OBJECT_ID(N'[dbo].[invoices]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_Invoices]', N'U') IS NULL EXEC sp_rename N'dbo.invoices', N'Bravatix_Invoices';
IF OBJECT_ID(N'[dbo].[invoiceDetails]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_InvoiceDetails]', N'U') IS NULL EXEC sp_rename N'dbo.invoiceDetails', N'Bravatix_InvoiceDetails';
IF OBJECT_ID(N'[dbo].[invoiceLineDiscounts]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_InvoiceLineDiscounts]', N'U') IS NULL EXEC sp_rename N'dbo.invoiceLineDiscounts', N'Bravatix_InvoiceLineDiscounts';
IF OBJECT_ID(N'[dbo].[invoiceLineExpenses]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_InvoiceLineExpenses]', N'U') IS NULL EXEC sp_rename N'dbo.invoiceLineExpenses', N'Bravatix_InvoiceLineExpenses';
IF OBJECT_ID(N'[dbo].[invoiceGeneralDiscounts]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_InvoiceGeneralDiscounts]', N'U') IS NULL EXEC sp_rename N'dbo.invoiceGeneralDiscounts', N'Bravatix_InvoiceGeneralDiscounts';
IF OBJECT_ID(N'[dbo].[invoiceGeneralExpenses]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_InvoiceGeneralExpenses]', N'U') IS NULL EXEC sp_rename N'dbo.invoiceGeneralExpenses', N'Bravatix_InvoiceGeneralExpenses';
IF OBJECT_ID(N'[dbo].[units]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_Units]', N'U') IS NULL EXEC sp_rename N'dbo.units', N'Bravatix_Units';
IF OBJECT_ID(N'[dbo].[unitConversions]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_UnitConversions]', N'U') IS NULL EXEC sp_rename N'dbo.unitConversions', N'Bravatix_UnitConversions';
IF OBJECT_ID(N'[dbo].[productUnits]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_ProductUnits]', N'U') IS NULL EXEC sp_rename N'dbo.productUnits', N'Bravatix_ProductUnits';
IF OBJECT_ID(N'[dbo].[productUnitConversions]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_ProductUnitConversions]', N'U') IS NULL EXEC sp_rename N'dbo.productUnitConversions', N'Bravatix_ProductUnitConversions';
IF OBJECT_ID(N'[dbo].[productBarcodes]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_ProductBarcodes]', N'U') IS NULL EXEC sp_rename N'dbo.productBarcodes', N'Bravatix_ProductBarcodes';
IF OBJECT_ID(N'[dbo].[retail_prices]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_RetailPrices]', N'U') IS NULL EXEC sp_rename N'dbo.retail_prices', N'Bravatix_RetailPrices';
IF OBJECT_ID(N'[dbo].[productPriceLists]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_ProductPriceLists]', N'U') IS NULL EXEC sp_rename N'dbo.productPriceLists', N'Bravatix_ProductPriceLists';
IF OBJECT_ID(N'[dbo].[productPriceListDetails]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_ProductPriceListDetails]', N'U') IS NULL EXEC sp_rename N'dbo.productPriceListDetails', N'Bravatix_ProductPriceListDetails';
IF OBJECT_ID(N'[dbo].[report_templates]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_ReportTemplates]', N'U') IS NULL EXEC sp_rename N'dbo.report_templates', N'Bravatix_ReportTemplates';
IF OBJECT_ID(N'[dbo].[Parameters]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_Parameters]', N'U') IS NULL EXEC sp_rename N'dbo.Parameters', N'Bravatix_Parameters';
IF OBJECT_ID(N'[dbo].[quotes]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_Quotes]', N'U') IS NULL EXEC sp_rename N'dbo.quotes', N'Bravatix_Quotes';
IF OBJECT_ID(N'[dbo].[quoteDetails]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_QuoteDetails]', N'U') IS NULL EXEC sp_rename N'dbo.quoteDetails', N'Bravatix_QuoteDetails';
IF OBJECT_ID(N'[dbo].[quoteGeneralDiscounts]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_QuoteGeneralDiscounts]', N'U') IS NULL EXEC sp_rename N'dbo.quoteGeneralDiscounts', N'Bravatix_QuoteGeneralDiscounts';
IF OBJECT_ID(N'[dbo].[quoteGeneralExpenses]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_QuoteGeneralExpenses]', N'U') IS NULL EXEC sp_rename N'dbo.quoteGeneralExpenses', N'Bravatix_QuoteGeneralExpenses';
IF OBJECT_ID(N'[dbo].[orders]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_Orders]', N'U') IS NULL EXEC sp_rename N'dbo.orders', N'Bravatix_Orders';
IF OBJECT_ID(N'[dbo].[orderDetails]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_OrderDetails]', N'U') IS NULL EXEC sp_rename N'dbo.orderDetails', N'Bravatix_OrderDetails';
IF OBJECT_ID(N'[dbo].[orderGeneralDiscounts]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_OrderGeneralDiscounts]', N'U') IS NULL EXEC sp_rename N'dbo.orderGeneralDiscounts', N'Bravatix_OrderGeneralDiscounts';
IF OBJECT_ID(N'[dbo].[orderGeneralExpenses]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_OrderGeneralExpenses]', N'U') IS NULL EXEC sp_rename N'dbo.orderGeneralExpenses', N'Bravatix_OrderGeneralExpenses';
IF OBJECT_ID(N'[dbo].[waybills]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_Waybills]', N'U') IS NULL EXEC sp_rename N'dbo.waybills', N'Bravatix_Waybills';
IF OBJECT_ID(N'[dbo].[waybillDetails]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_WaybillDetails]', N'U') IS NULL EXEC sp_rename N'dbo.waybillDetails', N'Bravatix_WaybillDetails';
IF OBJECT_ID(N'[dbo].[waybillGeneralDiscounts]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_WaybillGeneralDiscounts]', N'U') IS NULL EXEC sp_rename N'dbo.waybillGeneralDiscounts', N'Bravatix_WaybillGeneralDiscounts';
IF OBJECT_ID(N'[dbo].[waybillGeneralExpenses]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_WaybillGeneralExpenses]', N'U') IS NULL EXEC sp_rename N'dbo.waybillGeneralExpenses', N'Bravatix_WaybillGeneralExpenses';
IF OBJECT_ID(N'[dbo].[documentSequences]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_DocumentSequences]', N'U') IS NULL EXEC sp_rename N'dbo.documentSequences', N'Bravatix_DocumentSequences';
-- documentNumberRules: Eğer hem eski hem Bravatix_ varsa, verileri birleştir ve eski tabloyu kaldır
IF OBJECT_ID(N'[dbo].[documentNumberRules]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_DocumentNumberRules]', N'U') IS NOT NULL
BEGIN
    -- 1. Eksik kuralları Bravatix_ tablosuna taşı
    INSERT INTO [dbo].[Bravatix_DocumentNumberRules]([DocumentKey],[FirmId],[ScopeKey],[Template],[ResetPolicy],[StartNumber],[Step],[IsActive],[CreateDate],[UpdateDate])
    SELECT o.[DocumentKey],o.[FirmId],o.[ScopeKey],o.[Template],o.[ResetPolicy],o.[StartNumber],o.[Step],o.[IsActive],o.[CreateDate],o.[UpdateDate]
    FROM [dbo].[documentNumberRules] o
    WHERE NOT EXISTS (
        SELECT 1 FROM [dbo].[Bravatix_DocumentNumberRules] n
        WHERE n.[DocumentKey] = o.[DocumentKey] AND n.[ScopeKey] = o.[ScopeKey]
              AND ISNULL(n.[FirmId],0) = ISNULL(o.[FirmId],0)
    );
    -- 2. Sayaçları taşı: FK kaldır, RuleId güncelle, yeniden adlandır
    IF OBJECT_ID(N'[dbo].[documentNumberCounters]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_DocumentNumberCounters]', N'U') IS NULL
    BEGIN
        IF EXISTS (SELECT 1 FROM sys.foreign_keys WHERE name = N'FK_documentNumberCounters_RuleId')
            ALTER TABLE [dbo].[documentNumberCounters] DROP CONSTRAINT [FK_documentNumberCounters_RuleId];
        UPDATE c SET c.[RuleId] = n.[ID]
        FROM [dbo].[documentNumberCounters] c
        INNER JOIN [dbo].[documentNumberRules] o ON c.[RuleId] = o.[ID]
        INNER JOIN [dbo].[Bravatix_DocumentNumberRules] n ON n.[DocumentKey] = o.[DocumentKey] AND n.[ScopeKey] = o.[ScopeKey] AND ISNULL(n.[FirmId],0) = ISNULL(o.[FirmId],0);
        EXEC sp_rename N'dbo.documentNumberCounters', N'Bravatix_DocumentNumberCounters';
        ALTER TABLE [dbo].[Bravatix_DocumentNumberCounters] ADD CONSTRAINT [FK_Bravatix_DocumentNumberCounters_RuleId]
            FOREIGN KEY ([RuleId]) REFERENCES [dbo].[Bravatix_DocumentNumberRules]([ID]);
    END
    IF OBJECT_ID(N'[dbo].[documentNumberCounters]', N'U') IS NULL
        DROP TABLE [dbo].[documentNumberRules];
END
-- Fallback: sadece eski tablo varsa basit rename
IF OBJECT_ID(N'[dbo].[documentNumberRules]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_DocumentNumberRules]', N'U') IS NULL EXEC sp_rename N'dbo.documentNumberRules', N'Bravatix_DocumentNumberRules';
IF OBJECT_ID(N'[dbo].[documentNumberCounters]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_DocumentNumberCounters]', N'U') IS NULL EXEC sp_rename N'dbo.documentNumberCounters', N'Bravatix_DocumentNumberCounters';

-- Legacy boş tablolar (iç içe IF ile — tek satır AND, tablo yoksa derleme hatası verir)
IF OBJECT_ID(N'[dbo].[FirmSpecialCodes]', N'U') IS NOT NULL BEGIN IF NOT EXISTS (SELECT TOP 1 1 FROM [dbo].[FirmSpecialCodes]) DROP TABLE [dbo].[FirmSpecialCodes]; END
IF OBJECT_ID(N'[dbo].[PriceList]', N'U') IS NOT NULL BEGIN IF NOT EXISTS (SELECT TOP 1 1 FROM [dbo].[PriceList]) DROP TABLE [dbo].[PriceList]; END

-- ─── Tablo adı standardizasyonu (Türkçe→İngilizce, yazım düzeltme, tekil→çoğul) ───
IF OBJECT_ID(N'[dbo].[Bravatix_Kasa]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_CashBoxes]', N'U') IS NULL EXEC sp_rename N'dbo.Bravatix_Kasa', N'Bravatix_CashBoxes';
IF OBJECT_ID(N'[dbo].[Bravatix_KasaMovements]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_CashBoxMovements]', N'U') IS NULL EXEC sp_rename N'dbo.Bravatix_KasaMovements', N'Bravatix_CashBoxMovements';
IF OBJECT_ID(N'[dbo].[Bravatix_StokSayim]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_StockCounts]', N'U') IS NULL EXEC sp_rename N'dbo.Bravatix_StokSayim', N'Bravatix_StockCounts';
IF OBJECT_ID(N'[dbo].[Bravatix_StokSayimSatir]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_StockCountLines]', N'U') IS NULL EXEC sp_rename N'dbo.Bravatix_StokSayimSatir', N'Bravatix_StockCountLines';
IF OBJECT_ID(N'[dbo].[Bravatix_ManuelOffers]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_ManualOffers]', N'U') IS NULL EXEC sp_rename N'dbo.Bravatix_ManuelOffers', N'Bravatix_ManualOffers';
IF OBJECT_ID(N'[dbo].[Bravatix_ManuelOfferDetails]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_ManualOfferDetails]', N'U') IS NULL EXEC sp_rename N'dbo.Bravatix_ManuelOfferDetails', N'Bravatix_ManualOfferDetails';
IF OBJECT_ID(N'[dbo].[Bravatix_AuditLog]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_AuditLogs]', N'U') IS NULL EXEC sp_rename N'dbo.Bravatix_AuditLog', N'Bravatix_AuditLogs';
IF OBJECT_ID(N'[dbo].[Bravatix_EDocumentOutbox]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_EDocumentOutboxes]', N'U') IS NULL EXEC sp_rename N'dbo.Bravatix_EDocumentOutbox', N'Bravatix_EDocumentOutboxes';
IF OBJECT_ID(N'[dbo].[Bravatix_EDocumentInbox]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_EDocumentInboxes]', N'U') IS NULL EXEC sp_rename N'dbo.Bravatix_EDocumentInbox', N'Bravatix_EDocumentInboxes';
IF OBJECT_ID(N'[dbo].[Bravatix_EDocumentAliasCache]', N'U') IS NOT NULL AND OBJECT_ID(N'[dbo].[Bravatix_EDocumentAliasCaches]', N'U') IS NULL EXEC sp_rename N'dbo.Bravatix_EDocumentAliasCache', N'Bravatix_EDocumentAliasCaches';
";
            // The numbering block merges only when both rule tables exist. Old rules with no match
            // on DocumentKey, ScopeKey and FirmId (NULL read as 0) are copied over. Then, if the
            // old counter table exists and the new one does not, each counter's RuleId is
            // repointed to the matching new rule before the table is renamed and its foreign key
            // recreated. For example, old rule 5 matching new rule 12 turns RuleId 5 into 12. The
            // old rules table is dropped only once no unprefixed counter table remains.
            using (var cmd = new SqlCommand(sql, conn))
            {
                // The old counter foreign key is dropped before the RuleId update because the
                // repointed IDs come from the new rules table and need not exist in the old one.
                // When the old counters cannot be moved because Bravatix_DocumentNumberCounters
                // already exists, the old rules table is kept, and the fallback rename also skips
                // it since the new rules table exists.
                cmd.CommandType = CommandType.Text;
                // The whole string, with all its IF statements, runs as one batch; the returned
                // row count is ignored and any SQL error surfaces here as a SqlException.
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Bravatix_Companies tablosunu oluşturur ve boşsa varsayılan kaydı ekler.
        /// Idempotent: aynı uygulama başlangıcında birden fazla kez çağrılabilir.
        /// </summary>
        public static void EnsureCompanies(string connectionString)
        {
            // If this runs before EnsureBravatixTableNames on a database that still has a legacy
            // Companies table, a new empty Bravatix_Companies is created. The later rename then
            // skips Companies because the target name is taken, so the legacy rows stay behind.
            using (var conn = new SqlConnection(connectionString))
            {
                // Opened here because the overload it calls works only on an open connection; the
                // using block closes it afterwards.
                conn.Open();
                // Table creation and seeding run in the overload below on this connection.
                EnsureCompanies(conn);
            }
        }

        /// <summary>
        /// Runs on an open connection owned by the caller. The company table must exist before the
        /// settings table because of the settings foreign key to Bravatix_Companies.ID. The DEFAULT
        /// row is inserted before the settings back-fill, so it gets its settings row in the same
        /// call.
        /// </summary>
        internal static void EnsureCompanies(SqlConnection conn)
        {
            // The DEFAULT company is inserted only when the table holds no rows at all, so a table
            // with other companies but no DEFAULT row stays as it is. The closing INSERT gives
            // each company without settings a row with both flags off. For companies 1, 2 and 3
            // where only 1 has settings, rows for 2 and 3 are added, and the UNIQUE constraint on
            // CompanyId keeps one row per company.
            var sql = @"
IF OBJECT_ID(N'[dbo].[Bravatix_Companies]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_Companies](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Companies] PRIMARY KEY,
        [Code] [nvarchar](32) NOT NULL,
        [Name] [nvarchar](128) NOT NULL,
        [IsActive] [bit] NOT NULL CONSTRAINT [DF_Companies_IsActive] DEFAULT(1),
        [CreateDate] [datetime] NOT NULL CONSTRAINT [DF_Companies_CreateDate] DEFAULT(GETDATE()),
        [UpdateDate] [datetime] NULL
    );

    CREATE UNIQUE INDEX [UX_Bravatix_Companies_Code] ON [dbo].[Bravatix_Companies]([Code]);
END

IF NOT EXISTS (SELECT 1 FROM [dbo].[Bravatix_Companies])
BEGIN
    INSERT INTO [dbo].[Bravatix_Companies]([Code],[Name],[IsActive])
    VALUES(N'DEFAULT', N'DEFAULT', 1);
END

-- Bravatix_CompanySettings
IF OBJECT_ID(N'[dbo].[Bravatix_CompanySettings]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[Bravatix_CompanySettings](
        [ID] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Bravatix_CompanySettings] PRIMARY KEY,
        [CompanyId] [int] NOT NULL,
        [LocationTrackingEnabled] [bit] NOT NULL DEFAULT(0),
        [PickingOrderEnabled] [bit] NOT NULL DEFAULT(0),
        [CreatedDate] [datetime] NOT NULL DEFAULT(GETDATE()),
        [CreatedBy] [nvarchar](100) NULL,
        [ModifiedDate] [datetime] NULL,
        [ModifiedBy] [nvarchar](100) NULL,
        CONSTRAINT [FK_CompanySettings_Company] FOREIGN KEY ([CompanyId]) REFERENCES [dbo].[Bravatix_Companies]([ID]),
        CONSTRAINT [UQ_CompanySettings_Company] UNIQUE ([CompanyId])
    );
END

-- Her şirket için otomatik ayar kaydı oluştur (yoksa)
INSERT INTO [dbo].[Bravatix_CompanySettings]([CompanyId],[LocationTrackingEnabled],[PickingOrderEnabled])
SELECT c.ID, 0, 0
FROM [dbo].[Bravatix_Companies] c
WHERE NOT EXISTS (SELECT 1 FROM [dbo].[Bravatix_CompanySettings] cs WHERE cs.CompanyId = c.ID)
";
            // Sent as a single batch, so the CREATE TABLE statements and the inserts that depend
            // on them run in the order written.
            using (var cmd = new SqlCommand(sql, conn))
            {
                // The batch contains only fixed names and literals, so it runs as plain text with
                // no parameters bound.
                cmd.CommandType = CommandType.Text;
                // The affected-row count is ignored; a failure raises a SqlException, and the
                // using blocks still dispose the command and the connection.
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Follow-up/Proje/Görev tablolarina CompanyId sütunu ekler — eksiklik varsa.
        /// Bunlar uzun ömürlü tablolar olduğu için mevcut şirketler ayrı veri tutabilsin diye
        /// bir kez olarak şemaya giriyoruz. Activity tablosuna CompanyId eklemiyoruz çünkü kısa
        /// ömürlüdür ve requirement "Aktivite şirket filtrelenmez" yönünde.
        /// </summary>
        public static void EnsureOperationalDimensions(string connectionString)
        {
            // Opens a dedicated connection for the call and passes it to the overload that takes a
            // SqlConnection; the connection is disposed when the using block ends, whether or not
            // that overload throws.
            using (var conn = new SqlConnection(connectionString))
            {
                // Opened before delegating, in the same way as the other public entry points,
                // whose overloads take a connection that is already open.
                conn.Open();
                // The schema work runs in the SqlConnection overload, sharing this single
                // connection.
                EnsureOperationalDimensions(conn);
            }
        }
    }
}
